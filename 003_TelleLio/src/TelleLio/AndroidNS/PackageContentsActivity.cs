/*
 * Shows a read-only summary of one package whose id comes in the launching Intent. OnCreate sets
 * the layout and wires the close button straight away. A pool thread fetches the package with its
 * children, recomputes its pricing and posts the view binding back to the UI thread. Every content
 * view is looked up and filled inside that posted callback, so these fields stay null until a load
 * succeeds. Membership packages can also show an icon, a price line, a plan-length line and a
 * renewal line; other package types show none of these.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using TelleLio.AndroidNS.backend;
using SharedCore.Helpers;
using AndroidX.Core.Content;


namespace TelleLio.AndroidNS
{
    [Activity(Label = "Package", Theme = "@style/MyAppTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = false)]
    public class PackageContentsActivity : BaseActivity
    {
        #region Private Variables
        private ImageView ivClose;
        private ThemeTextView tvPackageName;
        private ThemeTextView tvDescription;
        private ThemeTextView tvSubDescription;
        private ThemeTextView tvListDescription;
        private ThemeTextView tvExpirey;
        private ImageView ivPackageIcon;
        private ThemeTextView tvPlanPriceLabel;
        private ThemeTextView tvPlanLengthLabel;
        private ThemeTextView tvRenewalLabel;

        /// <summary>
        /// Read from the "packageId" extra; it is 0 when the extra is missing.
        /// </summary>
        private long mPackageId;
        #endregion

        #region Static Methods
        /// <summary>
        /// Only the id is passed, and the new activity loads the package itself.
        /// </summary>
        public static void OpenActivity(Context pCtx, long pPackageId)
        {
            Intent intent = new Intent(pCtx, typeof(PackageContentsActivity));

            intent.PutExtra("packageId", pPackageId);

            pCtx.StartActivity(intent);
        }
        #endregion

        #region Public Methods
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);

            this.SetContentView(Resource.Layout.activity_package_contents);

            mPackageId = this.Intent.GetLongExtra("packageId", 0);

            // The fetch runs off the UI thread. The try covers the fetch and the pricing step, but
            // the posted UI callback runs later on the UI thread, outside this handler.
            System.Threading.ThreadPool.QueueUserWorkItem(async state => {
              try
              {
                // The service is created and awaited first, then the package is fetched with its
                // children. A null result leaves the screen unfilled and raises no error.
                var package = await (await SharedCore.DataServices.Implementation.APPPackageService.NewService()).GetWithChildren(mPackageId, true);
                if(package != null)
                {
                    //redo pricing details to account for custom pricing
                    package.PricingDetails = package.GetPricing();
                    
                    RunOnUiThread(() =>
                    {

                        tvPackageName = FindViewById<ThemeTextView>(Resource.Id.textViewName);
                        tvPackageName.Type = LabelType.Title;
                        tvPackageName.Text = package.Name;

                        tvDescription = FindViewById<ThemeTextView>(Resource.Id.textView_description);
                        tvDescription.Type = LabelType.SubtitleText;
                        tvDescription.Text = package.LimitationDescription;

                        tvSubDescription = FindViewById<ThemeTextView>(Resource.Id.textView_subDescription);
                        tvSubDescription.Text = package.LimitationSubDescription;

                        tvListDescription = FindViewById<ThemeTextView>(Resource.Id.textView_listDescription);
                        tvListDescription.Text = package.ItemSummaryStr;

                        tvExpirey = FindViewById<ThemeTextView>(Resource.Id.textView_expirey);
                        tvExpirey.Type = LabelType.Text;
                        tvExpirey.Text = package.ExpiryLongDescription;

                        ivPackageIcon = FindViewById<ImageView>(Resource.Id.imageView_packageIcon);
                        // All views that are only for memberships start out Gone, so other package
                        // types never show them; the branch below turns on only what applies.
                        ivPackageIcon.Visibility = Android.Views.ViewStates.Gone;

                        tvPlanPriceLabel = FindViewById<ThemeTextView>(Resource.Id.textView_planPriceLine);
                        tvPlanPriceLabel.Type = LabelType.Text;
                        tvPlanPriceLabel.Visibility = Android.Views.ViewStates.Gone;

                        tvPlanLengthLabel = FindViewById<ThemeTextView>(Resource.Id.textView_planLengthLine);
                        tvPlanLengthLabel.Type = LabelType.Text;
                        tvPlanLengthLabel.SetTextColor(ContextCompat.GetColorStateList(this, Resource.Color.gray));
                        tvPlanLengthLabel.TextSize = 12;
                        tvPlanLengthLabel.Visibility = Android.Views.ViewStates.Gone;

                        tvRenewalLabel = FindViewById<ThemeTextView>(Resource.Id.textView_renewalLine);
                        tvRenewalLabel.Type = LabelType.Text;
                        tvRenewalLabel.SetTextColor(ContextCompat.GetColorStateList(this, Resource.Color.gray));
                        tvRenewalLabel.TextSize = 12;
                        tvRenewalLabel.Visibility = Android.Views.ViewStates.Gone;

                        if (package.PackageType == TelleLio.Models.Enums.Package.PackageTypes.Membership)
                        {
                            ivPackageIcon.Visibility = Android.Views.ViewStates.Visible;

                            tvPlanPriceLabel.Visibility = Android.Views.ViewStates.Visible;
                            tvPackageName.SetTextColor(ContextCompat.GetColorStateList(this, Resource.Color.blue));
                            // The price line is the currency-formatted price, a slash and the
                            // PaymentFrequency text.
                            tvPlanPriceLabel.Text = package.Price.GetCurrency() + " / " + package.PaymentFrequency;
                            tvPlanLengthLabel.Visibility = Android.Views.ViewStates.Gone;
                            tvRenewalLabel.Visibility = Android.Views.ViewStates.Gone;

                            // An ongoing payment takes priority over a plan length. With
                            // PlanLength 12 on a plan that is not ongoing, the line reads "12 ",
                            // then the frequency text, then " plan". With neither set, the line
                            // stays hidden.
                            if (package.IsOngoingPayment)
                            {
                                tvPlanLengthLabel.Visibility = Android.Views.ViewStates.Visible;
                                tvPlanLengthLabel.Text = "Ongoing Plan";
                            }
                            else if (package.PlanLength != null)
                            {
                                tvPlanLengthLabel.Visibility = Android.Views.ViewStates.Visible;
                                tvPlanLengthLabel.Text = $"{package.PlanLength.Value} {package.PaymentFrequency} plan";
                            }

                            // Renewal does not depend on which plan-length text was chosen, so
                            // both lines can show at once.
                            if (package.IsAutorenewed)
                            {
                                tvRenewalLabel.Visibility = Android.Views.ViewStates.Visible;
                                tvRenewalLabel.Text = "Automatically renews";
                            }
                        }                        
                    });
                }
              }
              catch (Exception ex)
              {
                  // On a load error, the views are left with their layout defaults.
                  System.Diagnostics.Debug.WriteLine(ex);
              }
            });

            // Wired synchronously rather than in the load callback, so the screen can be closed
            // while the fetch is still running.
            ivClose = FindViewById<ImageView>(Resource.Id.imageView_close);
            ivClose.Click += BtnClose_Click;
        }
        #endregion

        #region Private Methods
        private void BtnClose_Click(object sender, EventArgs e)
        {
            this.Finish();
        }
        #endregion
    }
}
