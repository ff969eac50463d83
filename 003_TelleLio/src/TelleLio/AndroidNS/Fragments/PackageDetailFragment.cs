/*
 * Shows one package in an Android fragment, either as an offer to buy or as the user's existing
 * purchase, and runs buying, payment choice, promo codes, attached forms and booking from that
 * package. OnViewCreated reads the package, and optionally a user package, from cached data and
 * builds the header and pricing list. GetPackage then loads the purchased record on a worker
 * thread, and SetDetails fills the views on the UI thread. A purchase runs through TapPurchase,
 * optional location and payment pickers whose results land in OnActivityResult, and then either
 * PayByPaypal followed by the PayPal delegate's Success, or PurchasePackage directly. mPackage,
 * mUserPackage, mSelectedPaymentMethod, mPurchasedLocationId and mAdapter are shared between these
 * steps, and background results reach the views through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.MauiFragments;
using BookItCore;
using SharedCore;
using SharedCore.Domain;
using SharedCore.Helper;
using Java.Interop;
using Newtonsoft.Json;
using SharedCore.CustomControls;
using SharedCore.DataServices.Implementation;
using SharedCore.WebServices;
using PayPalExpressCheckout;
using TelleLio.Models.Enums;
using TelleLio.Models.Enums.Package;
using TelleLio.Models.Models;
using SharedCore.Enums;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// Acts as the PayPal result delegate and as the pricing adapter's redeemable delegate. Only
    /// the promo-code members of the redeemable interface do any work; the rest throw
    /// NotSupportedException.
    /// </summary>
    public class PackageDetailFragment : AWFragment, IPayPalResultDelegate, IRedeemableAppointmentDelegate
    {
        #region Activity Results

        /// <summary>
        /// Request codes passed to StartActivityForResult and matched again in OnActivityResult.
        /// Each picker screen's result is routed by these values.
        /// </summary>
        private const int RESULT_SELECT_CLASS = 0;
        private const int RESULT_SELECT_LOCATION = 1;
        private const int RESULT_SELECT_PAYMENT = 2;

        #endregion

        #region UI Components

        /// <summary>
        /// Toolbar button that shows the "used / total" count for a purchased package and lists
        /// redeemed items when tapped.
        /// </summary>
        private Button btnNavCount;
        private ListView lvPricing;
        /// <summary>
        /// Action buttons start hidden. SetDetails decides which of them appear, and with which
        /// label and enabled state.
        /// </summary>
        private LoadingButton btnPurchase;
        private LoadingButton btnBookService;
        private LoadingButton btnBookClass;

        private ThemeTextView tvPackageName;
        private ImageView ivPhoto;
        private Button btnIncludedItems;

        private ThemeTextView tvPrice;
        private ThemeTextView tvLabelLocation;
        private ThemeTextView tvLocationName;
        private ThemeTextView tvLabelExpires;
        private ThemeTextView tvExpiryDate;
        private ThemeTextView tvDescription;
        private ThemeTextView tvSubDescription;
        private ThemeTextView tvBillingInfo;
        private ThemeTextView tvCurrentCycle;
        private ProgressDialog mProgressDialog;
        public ThemeTextView mLastRedeemedLabel;
        public ThemeTextView mNextPaymentLabel;
        public ThemeTextView mLastPaymentLabel;
        public ThemeTextView mPaymentErrorLabel;
        public ThemeTextView mPurchaseDateLabel;

        private LinearLayout mPlanRenewalLayout;
        private TextView mPlanRenewalLabel;
        private LinearLayout mPlanLengthLayout;
        private TextView mPlanLengthLabel;

        private ImageView mPackageIcon;

        private LinearLayout mStatusView;
        private ThemeTextView mStatusLabel;
        private RelativeLayout mllFormsContainer;
        private ViewGroup bookingFooter;

        #endregion

        #region Variables

        private APPUser mUser;
        /// <summary>
        /// Package being shown. TogglePromoCode and TryApplyPromoCode replace it with a fresh copy
        /// from the server, so other code must not keep an older reference to it.
        /// </summary>
        public APPPackage mPackage;
        /// <summary>
        /// The user's purchase of the package. It stays null while the package is only offered. It
        /// is filled from the cache, by GetPackage, or after a successful PurchasePackage.
        /// </summary>
        public APPUserPackages mUserPackage;
        private PricingAdapter mAdapter;
        /// <summary>
        /// Lines in the form "used/total name", or "used name" when MaxRedemptions is set, built in
        /// SetDetails and shown by the count button's alert.
        /// </summary>
        List<string> newItemSummary;

        /// <summary>
        /// Form URIs already placed in the forms container. SetFormsList skips these, so calling
        /// SetDetails again does not add the same form twice.
        /// </summary>
        private List<string> TempFormList = new List<string>();

        private bool IsUserPackage = false;

        /// <summary>
        /// Selects which branch of SetDetails runs. GetPackage sets it when a purchase id is given,
        /// and a successful purchase sets it as well.
        /// </summary>
        public bool mShowingPurchasedPackage = false;
        /// <summary>
        /// Id of the user's purchase to load. Zero means nothing is loaded and the cached data is
        /// shown as it is.
        /// </summary>
        private long mPurchasedPackageId = 0;
        /// <summary>
        /// Null until a default card, the PayPal placeholder or the payment picker supplies one.
        /// Type 2 sends the purchase through PayPal, and Type 1 sends CardId to BuyPackage as the
        /// card token.
        /// </summary>
        private APPPaymentMethod mSelectedPaymentMethod = null;
        /// <summary>
        /// Location the purchase is made for, and also the location passed to CheckPromoCode. It
        /// stays 0 until TapPurchase or the location picker sets it.
        /// </summary>
        private long mPurchasedLocationId = 0;
        /// <summary>
        /// Form URIs to fill in alongside the purchase. The forms footer is added only when this
        /// list is non-empty.
        /// </summary>
        private List<string> FormsList;
        /// <summary>
        /// Passed to BuyPackage as sessionGuid. The close button clears it before finishing the
        /// activity.
        /// </summary>
        private string sessionId;
        /// <summary>
        /// Host activity captured in OnCreate. Dialogs, inflation and every RunOnUiThread call use
        /// it, so it must be set before OnViewCreated runs.
        /// </summary>
        private Activity mActivity;

        /// <summary>
        /// Form fragments created by SetFormsList. After a purchase each one is found by matching
        /// its Id against a form's Index, and that form is then submitted.
        /// </summary>
        private List<MauiPageFragment> mFragmentList = new List<MauiPageFragment>();
        #endregion

        /// <summary>
        /// Android recreates fragments through a public no-argument constructor. In that case
        /// mPurchasedPackageId stays 0 and FormsList stays null.
        /// </summary>
        public PackageDetailFragment()
        {
            // empty
        }

        /// <summary>
        /// Stores the purchase id, the purchased flag, the form URIs and the session. The real
        /// package data comes later from the cache in OnViewCreated.
        /// </summary>
        public PackageDetailFragment(long pPurchasedPackageId, bool pShowingPurchasedPackage = false, IList<string> pFormsList = null, string psessionId = null)
        {
            mShowingPurchasedPackage = pShowingPurchasedPackage;
            mPurchasedPackageId = pPurchasedPackageId;
            if (pFormsList != null)
            {
                // ToList copies the URIs into a new list, so later changes to the caller's list do
                // not reach this fragment.
                FormsList = pFormsList.ToList();
            }

            this.sessionId = psessionId;
        }

        /// <summary>
        /// Wires up the toolbar, header and buttons. It loads anything further only if a package
        /// was left in the cache; with no cached package the header stays blank, the buttons stay
        /// hidden and GetPackage is never called.
        /// </summary>
        public override void OnViewCreated(View thisView, Bundle savedInstanceState)
        {
            base.OnViewCreated(thisView, savedInstanceState);

            var theme = BookItApp.Theme;

            var activity = (AndroidX.AppCompat.App.AppCompatActivity)Activity;
            var toolbar = thisView.FindViewById<AndroidX.AppCompat.Widget.Toolbar> (Resource.Id.toolbar);
            activity.SetSupportActionBar (toolbar);
            toolbar.Title = "";
   
            // theme header
            var tv = thisView.FindViewById<ThemeTextView> (Resource.Id.tvMainTitle);
            tv.Type = LabelType.Subtitle;
            tv.Text = BookItCore.AppLocalization.Labels.menu_package;
            // Applies the theme's nav bar colours to the toolbar, using mActivity, which OnCreate
            // must already have set.
            ThemeHelper.SetViewColors (mActivity, theme.NavBarColor, theme.NavBarTextColor, toolbar);

            var close = (View)thisView.FindViewById<ImageView>(Resource.Id.leftCustomAction);
            close.Clickable = true;
            close.Enabled = true;
            // Closing drops the session id and finishes the whole host activity, not only this
            // fragment.
            close.Click += ((object s, EventArgs e) => {
                sessionId = null;
                mActivity.Finish();
            });

            // button to toggle redeemed plans/packages if applicable
            btnNavCount = thisView.FindViewById<Button> (Resource.Id.toolbarButton);
            btnNavCount.Typeface = theme.SubtitleFont;
            // Stays hidden until SetDetails reaches the purchased branch and fills in the count.
            btnNavCount.Visibility = ViewStates.Gone;

            lvPricing = thisView.FindViewById<ListView>(Resource.Id.listview);
            lvPricing.ItemClick += ClickedPricingList;

            btnPurchase = thisView.FindViewById<LoadingButton> (Resource.Id.btnPurchase);
            btnBookService = thisView.FindViewById<LoadingButton> (Resource.Id.btnBookService);
            btnBookClass = thisView.FindViewById<LoadingButton>(Resource.Id.btnBookClass);

            var infoContainer = thisView.FindViewById<LinearLayout>(Resource.Id.llContainer);
            LayoutInflater layoutInflater = LayoutInflater.From(mActivity);
            // The header is inflated on its own because where it goes depends on the data. It
            // becomes a list header when there is no user package, and goes into the info
            // container otherwise.
            var headerContainer = (ViewGroup)layoutInflater.Inflate (Resource.Layout.header_packagedetail, null);
             // The footer holds the forms container. It is attached to the pricing list only when
             // forms exist, and it is removed again once every form is submitted.
             bookingFooter = (ViewGroup)layoutInflater.Inflate(Resource.Layout.footer_container_form, null);

            tvPackageName = headerContainer.FindViewById<ThemeTextView>(Resource.Id.tvPackageName);
            tvPackageName.Text = "";
            
            ivPhoto = headerContainer.FindViewById<ImageView>(Resource.Id.ivPhoto);
            
            btnIncludedItems = headerContainer.FindViewById<Button>(Resource.Id.btnIncludedItems);
            btnIncludedItems.Typeface = theme.SubtitleFont;

            
            tvPrice = headerContainer.FindViewById<ThemeTextView> (Resource.Id.tvPrice);
            tvPrice.Text = "";
            
            tvLabelLocation = headerContainer.FindViewById<ThemeTextView> (Resource.Id.tvLabelLocation);
            
            tvLocationName = headerContainer.FindViewById<ThemeTextView> (Resource.Id.tvLocationName);
            tvLocationName.Text = "";
            
            tvLabelExpires = headerContainer.FindViewById<ThemeTextView> (Resource.Id.tvLabelExpires);
            
            tvExpiryDate = headerContainer.FindViewById<ThemeTextView> (Resource.Id.tvExpiryDate);
            tvExpiryDate.Text = "";
            
            tvDescription = headerContainer.FindViewById<ThemeTextView> (Resource.Id.tvDescription);
            tvDescription.Text = "";
            
            tvSubDescription = headerContainer.FindViewById<ThemeTextView> (Resource.Id.tvSubDescription);
            tvSubDescription.Text = "";
            
            tvCurrentCycle = headerContainer.FindViewById<ThemeTextView>(Resource.Id.tvCurrentCycle);
            tvCurrentCycle.Text = "";

            tvBillingInfo = thisView.FindViewById<ThemeTextView>(Resource.Id.tvBillingInfo);
            tvBillingInfo.Text = "";


            mPlanRenewalLayout = headerContainer.FindViewById<LinearLayout>(Resource.Id.ll_RenewalPlan);
            mPlanRenewalLabel = headerContainer.FindViewById<TextView>(Resource.Id.tv_RenewalPlanLabel);
            mPlanRenewalLayout.Visibility = ViewStates.Gone;

            // SetFormsList adds one container per form in here, stacked on top of each other with
            // RelativeLayout rules.
            mllFormsContainer = bookingFooter.FindViewById<RelativeLayout>(Resource.Id.ll_container);

            mPlanLengthLayout = headerContainer.FindViewById<LinearLayout>(Resource.Id.ll_LengthPlan);
            mPlanLengthLabel = headerContainer.FindViewById<TextView>(Resource.Id.tv_LengthPlanLabel);
            mPlanLengthLayout.Visibility = ViewStates.Gone;

            mPackageIcon = headerContainer.FindViewById<ImageView>(Resource.Id.ImgPackage);

            mStatusView = headerContainer.FindViewById<LinearLayout>(Resource.Id.llStatus);
            mStatusLabel = headerContainer.FindViewById<ThemeTextView>(Resource.Id.tvStatus);

            mLastPaymentLabel = headerContainer.FindViewById<ThemeTextView>(Resource.Id.tvLastPayment);
            mNextPaymentLabel = headerContainer.FindViewById<ThemeTextView>(Resource.Id.tvNextPayment);
            mPaymentErrorLabel = headerContainer.FindViewById<ThemeTextView>(Resource.Id.tvPaymentError);
            mLastRedeemedLabel = headerContainer.FindViewById<ThemeTextView>(Resource.Id.tvLastRedeemed);
            mPurchaseDateLabel = headerContainer.FindViewById<ThemeTextView>(Resource.Id.tvPurchaseDate);
             
            // button setup 
            tvLabelExpires.Text = BookItCore.AppLocalization.Labels.common_expires;

            btnPurchase.IsPrimary = true;
            btnBookService.IsPrimary = true;
            btnBookClass.IsPrimary = true;

            btnPurchase.Text = BookItCore.AppLocalization.Labels.package_buy.ToLower ();
            btnBookService.Text = BookItCore.AppLocalization.Labels.appt_book.ToLower ();
            // Unlike the other two buttons, this label is a fixed English string and not a
            // localized one.
            btnBookClass.Text = "select class";

            btnPurchase.Click += TapPurchase;
            btnBookService.Click += BookAnAppointmentFromPackage;
            btnBookClass.Click += SelectFromClasses;

            btnIncludedItems.Click += ClickIncluded;

            // All three actions start hidden, so that nothing can be tapped before SetDetails has
            // read the package.
            btnPurchase.Visibility = ViewStates.Gone;
            btnBookService.Visibility = ViewStates.Gone;
            btnBookClass.Visibility = ViewStates.Gone;

            // get from bundle
            var pPackage = DataHelper.GetCachedData<APPPackage>("bundle_viewPackage", BookItApp.Auth.UserId).Data;
            // The cache entries are deleted after they are read. This cached hand-off is the only
            // source of mPackage, so a second fragment created later gets nothing unless the
            // entries are written again.
            if (pPackage != null) {
                mPackage = pPackage;
                DataHelper.DeleteCachedData ("bundle_viewPackage", BookItApp.Auth.UserId); // JIC
                var viewUserPackage = DataHelper.GetCachedData<APPUserPackages>("bundle_viewUserPackage", BookItApp.Auth.UserId);
                // The user package entry is optional. When it is missing, mUserPackage stays null
                // and the screen is set up for buying.
                if (viewUserPackage != null) {
                    mUserPackage = viewUserPackage.Data;
                    DataHelper.DeleteCachedData ("bundle_viewUserPackage", BookItApp.Auth.UserId); // JIC
                }

                // pricing detail
                if (mUserPackage == null)
                {
                    // allow promo entry if purchasing intro/affiliated package
                    bool allowPromoEntry = false;
                    // A promo code can be entered only for a package that is being bought and is
                    // not a membership. Passing this fragment as the delegate is what turns the
                    // promo callbacks on.
                    if (!mShowingPurchasedPackage && mPackage.PackageType != PackageTypes.Membership)
                    {
                        allowPromoEntry = true;
                    }

                    // In buy mode the header becomes the first row of the pricing list and the
                    // separate info container is hidden.
                    infoContainer.Visibility = ViewStates.Gone;
                    lvPricing.AddHeaderView(headerContainer);
                    // The boolean argument is true only when the package has a price and no
                    // purchase id was given. For example, a price of 0 or a purchase id of 5 both
                    // make it false.
                    mAdapter = new PricingAdapter(mActivity, new List<APPPricingDetails>() { mPackage.PricingDetails }, mPackage.Price > 0 && mPurchasedPackageId == 0, 0, null, allowPromoEntry ? this : null);
                    lvPricing.Adapter = mAdapter;

                    // Looks up the default card on a worker thread. The adapter is built again on
                    // the UI thread, this time with the boolean based on price alone, and a
                    // payment method is then preselected.
                    ThreadPool.QueueUserWorkItem(async state => {
                        APPPaymentMethod defaultCard = await (await APPPaymentMethodService.NewService()).TryGetDefaultCard(BookItApp.Auth);

                        mActivity.RunOnUiThread(() => {
                            mAdapter = new PricingAdapter(mActivity, new List<APPPricingDetails>() { mPackage.PricingDetails }, mPackage.Price > 0, 0, null, allowPromoEntry ? this : null);
                            lvPricing.Adapter = mAdapter;
                            mAdapter.NotifyDataSetChanged();

                            // Preselection order: the default card if card payments are on;
                            // otherwise, if PayPal is on, a PayPal placeholder of Type 2 with an
                            // empty CardId; otherwise nothing, which makes TapPurchase ask for a
                            // payment method.
                            if (defaultCard != null && BookItApp.CurrentCompany.IsCardPaymentEnabled)
                            {
                                SelectMethod(defaultCard);
                            }
                            else
                            {
                                if (BookItApp.CurrentCompany.IsPayPalEnabled)
                                {
                                    SelectMethod(new APPPaymentMethod()
                                        { Type = 2, CardId = "" });
                                }
                            }
                        });
                    });
                }
                else
                {
                    // In purchased mode there is no pricing list. The header sits inside the info
                    // container.
                    lvPricing.Visibility = ViewStates.Gone;
                    infoContainer.AddView(headerContainer);
                }

                // Forms are shown below the pricing rows only when URIs were given. With lvPricing
                // hidden in purchased mode, the footer is not visible there.
                if (FormsList != null && FormsList.Count > 0)
                {
                    lvPricing.AddFooterView(bookingFooter);
                }

                // With an id of 0 this only triggers SetDetails, still on a worker thread that
                // then posts back to the UI thread, using the cached data.
                GetPackage(mPurchasedPackageId);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflates without attaching to the container, since the fragment manager adds the
            // returned view itself.
            return inflater.Inflate(Resource.Layout.fragment_packageDetail, container, false);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Captured here because the later lifecycle steps and the background callbacks all
            // depend on mActivity.
            mActivity = this.Activity;
        }


        /// <summary>
        /// Records the chosen method and shows it in the pricing adapter. This needs mAdapter to
        /// exist, which OnViewCreated guarantees only in buy mode.
        /// </summary>
        public void SelectMethod(APPPaymentMethod pItem)
        {
            mSelectedPaymentMethod = pItem;
            mAdapter.SelectPaymentMethod(pItem);
            mAdapter.NotifyDataSetChanged();
        }

        private void ClickedPricingList(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Only a tap on the payment row opens the card picker, and only when card payments are
            // enabled. Taps on any other row are ignored.
            if (e.Id == PricingAdapter.mPaymentCellIdentifier && BookItApp.CurrentCompany.IsCardPaymentEnabled)
            {
                e.View.ShowSelectedView(false);
                ChoosePaymentCard();
            }
        }

        // getting a specific user's package
        public void GetPackage(long pPurchasedPackageId){
            var me = this;
            ThreadPool.QueueUserWorkItem(async state => {
                // A positive id reloads the purchase, with its child records, from the service,
                // and switches to purchased mode. Otherwise the cached user package and the
                // constructor's flag stay as they were.
                if (pPurchasedPackageId > 0){
                    me.mShowingPurchasedPackage = true;
                    me.mUserPackage = await (await APPUserPackagesService.NewService()).GetWithChildren(pPurchasedPackageId);
                }
                me.mActivity.RunOnUiThread(() => {
                    SetDetails();
                });

            });

        }

        /// <summary>
        /// Fills every header view from mPackage, and in purchased mode from mUserPackage as well.
        /// Each call first resets visibility, because it runs again after a purchase and has to
        /// override the earlier buy-mode state.
        /// </summary>
        public void SetDetails()
        {
            var theme = BookItApp.Theme;

            // hide all buttons in actions bar by default
            btnPurchase.Visibility = ViewStates.Gone;
            btnBookService.Visibility = ViewStates.Gone;
            btnBookClass.Visibility = ViewStates.Gone;

            // hide other items by default
            tvPrice.Visibility = ViewStates.Gone;
            mPlanRenewalLayout.Visibility = ViewStates.Gone;
            mPlanLengthLayout.Visibility = ViewStates.Gone;
            tvCurrentCycle.Visibility = ViewStates.Gone;

            //Price
            tvPrice.Text = StringFormatHelper.GetCurrency(mPackage.Price);

            mPackageIcon.Visibility = ViewStates.Gone;
            tvPackageName.SetTextColor(Android.Graphics.Color.Black);

            // Memberships get a coloured name and the package icon. All other types keep black
            // text with the icon hidden.
            if (mPackage.PackageType == PackageTypes.Membership)
            {
                tvPackageName.SetTextColor(Color.ParseColor("#1464f6"));
                mPackageIcon.Visibility = ViewStates.Visible;
            }

            //Billing Info

            tvBillingInfo.Text = "";
            tvBillingInfo.Visibility = ViewStates.Gone;


            // Buy mode: shows expiry, the buy button state, available locations and the membership
            // plan details.
            if (!mShowingPurchasedPackage)
            {
                // hide package used button
                btnNavCount.Visibility = ViewStates.Gone;

                // Expiry Date 
                tvExpiryDate.Text = mPackage.ExpiryDescription;

                // Display Purchase button
                var mPaymentsEnabled = false;
                // A missing current company counts as payments being disabled, which keeps the buy
                // button hidden.
                if (BookItApp.CurrentCompany!=null && BookItApp.CurrentCompany.IsPaymentEnabled)
                {
                    mPaymentsEnabled = true;
                }
                if (!mPaymentsEnabled)
                {
                    btnPurchase.Visibility = ViewStates.Gone;
                }
                else if (mPackage.SoldOut || mPackage.ClientLimitReached)
                {
                    // A sold-out package, or one where the client limit is reached, still shows
                    // the button, but disabled and with the sold-out label.
                    btnPurchase.Visibility = ViewStates.Visible;
                    btnPurchase.Text = BookItCore.AppLocalization.Labels.package_soldOut;
                    btnPurchase.DisableButton();
                }
                else
                {
                    btnPurchase.Visibility = ViewStates.Visible;
                    btnPurchase.Text = BookItCore.AppLocalization.Labels.package_buy;
                    btnPurchase.EnableButton();

                    // membership billing info
                    if (mPackage.PackageType == PackageTypes.Membership)
                    {
                        tvBillingInfo.Visibility = ViewStates.Visible;
                        DateTime? start = mPackage.PackageUsableStart;
                        // The usable start date is shown as month and day, so 5 March becomes
                        // "March 5". With no date the localized "tomorrow" label is used, and the
                        // value fills both slots of the billing message.
                        var timestampDescription = start.HasValue ? start.Value.ToString("MMMM d"): BookItCore.AppLocalization.Labels.common_tomorrow;
                        tvBillingInfo.Text = string.Format(BookItCore.AppLocalization.Messages.pkg_membership_billiing_info, timestampDescription, timestampDescription);
                        btnPurchase.Text = BookItCore.AppLocalization.Labels.package_subscribe_membership;
                    }
                    else
                    {
                        btnPurchase.Text = BookItCore.AppLocalization.Labels.package_buy;
                    }
                }

                // Available At
                tvLabelLocation.Text = BookItCore.AppLocalization.Labels.package_availableAt;
                // Location names are joined one per line. Two locations, A and B, read "A", a line
                // break, then "B".
                tvLocationName.Text = String.Join ("\n", mPackage.AvailableLocations.Select (x => x.LocationName).ToArray ());

                // Plan renewals
                if (mPackage.PackageType == PackageTypes.Membership)
                {
                    // An ongoing plan takes priority over a fixed length. A PlanLength of 12
                    // produces "12 ", then PaymentFrequency, then " plan". With neither set, the
                    // length row stays hidden.
                    if (mPackage.IsOngoingPayment)
                    {
                        mPlanLengthLayout.Visibility = ViewStates.Visible;
                        mPlanLengthLabel.Text = "Ongoing plan";
                    }
                    else if (mPackage.PlanLength.HasValue)
                    {
                        mPlanLengthLayout.Visibility = ViewStates.Visible;
                        mPlanLengthLabel.Text = $"{mPackage.PlanLength.Value} {mPackage.PaymentFrequency} plan";
                    }
                   
                    if (mPackage.IsAutorenewed)
                    {
                        mPlanRenewalLayout.Visibility = ViewStates.Visible;
                        mPlanRenewalLabel.Text = "Automatically Renews";
                    }
                }


            }
            else
            {
                // show existing appt booking info
                tvExpiryDate.Visibility = ViewStates.Visible;

                // Price
                tvPrice.Visibility = ViewStates.Visible;
                // Purchased mode: shows usage, status, booking buttons and, for memberships, the
                // payment cycle.
                tvPrice.Type = LabelType.SubtitleText;

                long totalClientUsed = 0;

                newItemSummary = new List<string>();
                // The booking buttons depend on what the package contains. A package holding both
                // services and classes shows both buttons, with the class button as the secondary
                // one.
                if (mPackage.IsServicesPackage){
                    btnBookService.Visibility = ViewStates.Visible;
                }

                if (mPackage.IsClassesPackage) {
                    btnBookClass.Visibility = ViewStates.Visible;

                    if (mPackage.IsServicesPackage) {
                        btnBookService.Text = BookItCore.AppLocalization.Labels.appt_edit_selectService.ToLower ();
                        btnBookClass.IsPrimary = false;
                    }
                }

                // Works out usage per item as TotalIncluded minus NumberAvailable. For 10 included
                // and 7 left, 3 are used, and the line reads "3/10 Massage", or "3 Massage" when
                // MaxRedemptions is above 0.
                foreach (var itm in mUserPackage.PackagedServiceQuantity)
                {
                    var clientUsed = itm.TotalIncluded - itm.NumberAvailable;
                    totalClientUsed += clientUsed;
                    if (mUserPackage.MaxRedemptions.GetValueOrDefault(0) > 0)
                    {
                        newItemSummary.Add(string.Format("{0} {1}", clientUsed, itm.ServiceName));
                    }
                    else
                    {
                        newItemSummary.Add(string.Format("{0}/{1} {2}", clientUsed, itm.TotalIncluded, itm.ServiceName));
                    }
                }

                // Location
                tvLocationName.Text = mUserPackage.LocationName;

                tvLabelLocation.Text = BookItCore.AppLocalization.Labels.common_location;

                // Expiry Date
                tvExpiryDate.Text = mUserPackage.ExpiryDescription;

                // Once the total used across all items reaches TotalRedemptions, both booking
                // buttons are hidden.
                if (totalClientUsed >= mUserPackage.TotalRedemptions)
                {
                    btnBookService.Visibility = ViewStates.Gone;
                    btnBookClass.Visibility = ViewStates.Gone;
                }

                // Package used
                string usedTextStr = mUserPackage.TotalItemsRedeemed.ToString();
                string totalTextStr = mUserPackage.TotalServicesIncluded.ToString();

                // Hour-limited packages count hours instead of items. HoursRedeemed of null counts
                // as 0, so 2 of 10 hours shows "2 / 10".
                if (mUserPackage.LimitHours != null)
                {
                    usedTextStr = (mUserPackage.HoursRedeemed != null ? mUserPackage.HoursRedeemed.Value : 0).ToString();
                    totalTextStr = mUserPackage.LimitHours.Value.ToString();
                }
                string usedText = string.Format("{0} / {1}", usedTextStr, totalTextStr);
                btnNavCount.Visibility = ViewStates.Visible;
                btnNavCount.Text = usedText;
                // Tapping the count opens an alert that lists the newItemSummary lines under the
                // redeemed label.
                btnNavCount.Click += ((object s, EventArgs e) => {
                    mActivity.Alert(BookItCore.AppLocalization.Labels.package_redeemed, string.Join ("\n", newItemSummary.ToArray ()));
                });

                // An expired package hides both booking buttons and turns the buy button into a
                // disabled "expired" label. The buy button's visibility is set further down.
                if (mUserPackage.IsExpired)
                {
                    btnBookService.DisableButton();
                    btnBookClass.DisableButton();
                    btnBookService.Visibility = ViewStates.Gone;
                    btnBookClass.Visibility = ViewStates.Gone;
                    btnPurchase.Text = BookItCore.AppLocalization.Labels.package_expired;
                    btnPurchase.DisableButton();
                }
                else
                {
                    // Booking also stays hidden when the status is not Active, or when a
                    // subscription exists whose current cycle is not Paid.
                    if (mUserPackage.Status != PackageStatusTypes.Active) {
                        btnBookService.Visibility = ViewStates.Gone;
                        btnBookClass.Visibility = ViewStates.Gone;
                    } else if (mUserPackage.SubscriptionDetail != null && mUserPackage.SubscriptionDetail.Status != PackageCycleTrackingStatus.Paid) {
                        btnBookService.Visibility = ViewStates.Gone;
                        btnBookClass.Visibility = ViewStates.Gone;
                    }
                }

                mLastRedeemedLabel.Visibility = ViewStates.Visible;
                mPurchaseDateLabel.Visibility = ViewStates.Visible;

                // Dates use the "MMMM d, yyyy" pattern, so 5 March 2024 is shown as "March 5,
                // 2024". With no redemption yet the label reads "N/A".
                mLastRedeemedLabel.Text = mUserPackage.LastRedeemedOn.HasValue ? "Last Redeemed: " + mUserPackage.LastRedeemedOn.Value.ToString("MMMM d, yyyy") : "Last Redeemed: N/A";
                mPurchaseDateLabel.Text = "Purchased: " + mUserPackage.PurchaseDate.ToString("MMMM d, yyyy");

                // Makes the disabled expired buy button visible, which it needs since buy mode's
                // button state does not apply here.
                if (mUserPackage.IsExpired)
                {
                    btnBookService.Text = BookItCore.AppLocalization.Labels.package_expired;
                    btnBookService.DisableButton();
                    btnBookService.Visibility = ViewStates.Gone;
                    btnBookClass.Text = BookItCore.AppLocalization.Labels.package_expired;
                    btnBookClass.DisableButton ();
                    btnBookClass.Visibility = ViewStates.Gone;
                    btnPurchase.Visibility = ViewStates.Visible;
                    btnPurchase.DisableButton();
                    btnPurchase.Text = BookItCore.AppLocalization.Labels.package_expired;
                }

                // The badge starts as ACTIVE and is overridden for Cancelled, Expired, Completed
                // and the literal status string "PastDue". Any other status keeps the ACTIVE look.
                mStatusView.Visibility = ViewStates.Visible;
                mStatusView.SetBackgroundDrawable(AndroidX.Core.Content.ContextCompat.GetDrawable(mActivity, Resource.Drawable.sshape_active));
                mStatusLabel.SetTextColor(Color.ParseColor("#4c7a34"));
                mStatusLabel.Text = "ACTIVE";
                if (mUserPackage.Status == PackageStatusTypes.Cancelled)
                {
                    mStatusView.SetBackgroundDrawable(AndroidX.Core.Content.ContextCompat.GetDrawable(mActivity, Resource.Drawable.sshape_cancel));
                    mStatusLabel.SetTextColor(Color.ParseColor("#ff3b30"));
                    mStatusLabel.Text = "CANCELLED";
                }
                else if (mUserPackage.Status == PackageStatusTypes.Expired)
                {
                    mStatusView.SetBackgroundDrawable(AndroidX.Core.Content.ContextCompat.GetDrawable(mActivity, Resource.Drawable.sshape_inactive));
                    mStatusLabel.SetTextColor(Color.ParseColor("#606060"));
                    mStatusLabel.Text = "EXPIRED";
                }
                else if (mUserPackage.Status == PackageStatusTypes.Completed)
                {
                    mStatusView.SetBackgroundDrawable(AndroidX.Core.Content.ContextCompat.GetDrawable(mActivity, Resource.Drawable.sshape_active));
                    mStatusLabel.SetTextColor(Color.ParseColor("#4c7a34"));
                    mStatusLabel.Text = "COMPLETED";
                }
                else if (mUserPackage.Status == "PastDue")
                {
                    mStatusView.SetBackgroundDrawable(AndroidX.Core.Content.ContextCompat.GetDrawable(mActivity, Resource.Drawable.sshape_error));
                    mStatusLabel.SetTextColor(Color.ParseColor("#ff3b30"));
                    mStatusLabel.Text = "PAST DUE";
                }

                // Price
                tvPrice.Visibility = ViewStates.Gone;
                // Price and the payment labels stay hidden unless the package is a membership with
                // subscription details.
                mNextPaymentLabel.Visibility = ViewStates.Gone;
                mLastPaymentLabel.Visibility = ViewStates.Gone;
                mPaymentErrorLabel.Visibility = ViewStates.Gone;

                if (mUserPackage.PackageType == PackageTypes.Membership && mUserPackage.SubscriptionDetail != null)
                {
                    tvPrice.Visibility = ViewStates.Visible;
                    // Shows the total, then " - Every ", then the frequency. A total of 25 with
                    // frequency Month gives the currency text for 25 followed by " - Every Month".
                    tvPrice.Text = StringFormatHelper.GetCurrency(mUserPackage.Total) + " - Every " + mUserPackage.SubscriptionDetail.Frequency;

                    tvCurrentCycle.Visibility = ViewStates.Visible;
                    // The current cycle runs from CurrentCycleStart to CurrentCycleEnd. The end is
                    // cast to DateTime, so this line expects it to have a value.
                    tvCurrentCycle.Text = "Current Cycle: " + StringFormatHelper.GetFullDate(mUserPackage.SubscriptionDetail.CurrentCycleStart) + " - " + StringFormatHelper.GetFullDate((DateTime)mUserPackage.SubscriptionDetail.CurrentCycleEnd);
                    mPurchaseDateLabel.Text = "Subscribed: " + mUserPackage.PurchaseDate.ToString("MMMM d, yyyy");
                    mNextPaymentLabel.Text = "Next Payment: N/A";
                    // The "N/A" text is set first, but the label is made visible only when a date
                    // exists, so with no date it stays hidden.
                    if (mUserPackage.SubscriptionDetail.NextPaymentDate != null)
                    {
                        mNextPaymentLabel.Visibility = ViewStates.Visible;
                        mNextPaymentLabel.Text = "Next Payment: " + StringFormatHelper.GetFullDate((DateTime)mUserPackage.SubscriptionDetail.NextPaymentDate);
                    }

                    mLastPaymentLabel.Text = "Last Payment: N/A";
                    if (mUserPackage.SubscriptionDetail.LastPaymentDate != null)
                    {
                        mLastPaymentLabel.Visibility = ViewStates.Visible;
                        mLastPaymentLabel.Text = "Last Payment: " + StringFormatHelper.GetFullDate((DateTime)mUserPackage.SubscriptionDetail.LastPaymentDate);
                    }

                    // The error label's text comes from the layout. It is only made visible here,
                    // when the last payment attempt failed.
                    if (mUserPackage.SubscriptionDetail.IsLastAttemptFailure)
                    {
                        mPaymentErrorLabel.Visibility = ViewStates.Visible;
                    }
                }
            }

            // The limitation text is shown only when it contains something other than whitespace.
            tvSubDescription.Visibility = ViewStates.Gone;
            if (!string.IsNullOrWhiteSpace(mPackage.LimitationSubDescription)) {
                tvSubDescription.Visibility = ViewStates.Visible;
                tvSubDescription.Text = mPackage.LimitationSubDescription;
            }

            btnIncludedItems.SetTextColor(theme.ActionColor);
            btnIncludedItems.PaintFlags = PaintFlags.UnderlineText;

            //Display Package
            //PackageName
            tvPackageName.Type = LabelType.Subtitle;
            // Name and description are set the same way in both modes. The description is the
            // short description, a line break, then the full text.
            tvPackageName.Text = mPackage.Name;

            //Overview and description 
            tvDescription.Text = string.Format("{0}\n{1}", mPackage.ShortDescription, mPackage.Description);

            //Photo
            if (mPackage.Photo != null)
            {
                // Decodes the photo bytes on the current thread and sets the image on the UI
                // thread. Bytes that do not decode give a null bitmap, which leaves the image view
                // as it was.
                Bitmap bitmap = BitmapFactory.DecodeByteArray(mPackage.Photo, 0, mPackage.Photo.Length);
                mActivity.RunOnUiThread(() =>
                {
                    if (bitmap != null)
                    {
                        ivPhoto.SetImageBitmap(bitmap);
                    }
                });
            }
            else
            {
                ivPhoto.Visibility = ViewStates.Gone;
            }


            // Runs after every branch above, so a company that blocks client booking hides all
            // three actions whatever was decided earlier.
            if (!BookItApp.CurrentCompany.AllowClientBooking)
            {
                btnPurchase.Visibility = ViewStates.Gone;
                btnBookService.Visibility = ViewStates.Gone;
                btnBookClass.Visibility = ViewStates.Gone;
            }

            // Forms are set up last so that CheckEnableBuyPackageButton can act on the buy button
            // state chosen above.
            SetFormsList();
        }

        /// <summary>
        /// Creates one web form fragment per new URI, places each in its own container under the
        /// previous one, and connects resize, validation, touch and submit callbacks to the host
        /// wizard's shared collections.
        /// </summary>
        public void SetFormsList()
        {
            ShowLoading();
            // Works only when the host activity is a WizardActivity. The form collections live on
            // it, and AWController is used directly below.
            AWController = (object)mActivity as WizardActivity;

            if (FormsList != null && FormsList.Count > 0)
            {
                // When every URI has already been added there is nothing new to do, so the loading
                // dialog is closed and the method returns early.
                if (FormsList.All(f => TempFormList.Contains(f)))
                {
                    HideLoading();
                    return;
                }
                mllFormsContainer.RemoveAllViews();
                AWController.mFormWebViewContainers = new Dictionary<long, FrameLayout>();
                AWController.mFormPageInstances = new List<FormExtPageCS>();

                // All new form fragments go into one transaction, which is committed after the
                // loop.
                var transaction = AWController.SupportFragmentManager.BeginTransaction();
                var lastId = 0;
                var formIndex = 0;
                foreach (var formsUri in FormsList)
                {
                    if (!TempFormList.Contains(formsUri))
                    {
                        TempFormList.Add(formsUri);
                        // Form indexes start at 1 and container ids are 101 plus the index. The
                        // first form gets 102 and the second 103, and each is laid out below the
                        // id held in lastId.
                        formIndex += 1;
                        var item = new SharedCore.Helper.FormValidationItem();
                        item.PageInstance = new FormExtPageCS();
                        // Each URI has "&type=2" appended before the form page loads it.
                        item.PageInstance.SetUri(formsUri + "&type=2");
                        item.Index = formIndex;
                        item.PageInstance.Index = formIndex;
                        var mFormFragment = new MauiPageFragment(item.PageInstance, item.Index);

                        var AWWebViewContainer = new FrameLayout(mActivity);
                        AWWebViewContainer.Id = 101 + (int)item.Index;
                        // Starts at a height of 10 pixels. The form's Resize callback then sets
                        // the real height.
                        var param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 10);
                        if (lastId > 0)
                        {
                            param.AddRule(LayoutRules.Below, lastId);
                        }
                        else
                        {
                            param.AddRule(LayoutRules.AlignParentTop);
                        }

                        AWWebViewContainer.LayoutParameters = param;

                        AWWebViewContainer.SetBackgroundColor(Color.White);
                        mllFormsContainer.AddView(AWWebViewContainer);
                        mFragmentList.Add(mFormFragment);
                        transaction.Add(AWWebViewContainer.Id, mFormFragment, formsUri);

                        AWController.mFormWebViewContainers.Add(item.Index, AWWebViewContainer);

                        AWController.mQuoteForms.Add(item);
                        // Converts the reported height to pixels with 50 added. A height of 400 on
                        // a screen of density 2 becomes (400 + 50) × 2 = 900 pixels.
                        item.PageInstance.Resize = height => {
                            mActivity.RunOnUiThread(() => {
   
                                // give some monster extra height so we dont show scrollbar
                                var displayHeight = (height + 50) * Resources.DisplayMetrics.Density;
                                HideLoading();
                                if (AWController.mFormWebViewContainers.Any()){
                                    AWController.mFormWebViewContainers[item.Index].LayoutParameters.Height = (int)displayHeight;
                                    View.RequestLayout();
                                    View.Invalidate();
                                    mllFormsContainer.Invalidate();
                                    AWController.mFormWebViewContainers[item.Index].Invalidate();
                                }
                            });

                        };
                        // Stores the validity on the matching quote form, then updates the buy
                        // button, so the button stays disabled while any form is invalid.
                        item.PageInstance.Validation = isValid => {
                            mActivity.RunOnUiThread(() => {
                                                      
                                AWController.mQuoteForms.Where(r => r.Index == item.Index)
                                            .First().IsValid = isValid;
                                CheckEnableBuyPackageButton();
                            });
                        };
                        // While a finger is on a form, the list is stopped from taking the touch,
                        // so the web content can scroll. Releasing allows it again.
                        item.PageInstance.TouchStart = () => { System.Console.WriteLine("touch"); lvPricing.RequestDisallowInterceptTouchEvent(true); };
                        item.PageInstance.TouchEnd = () => { System.Console.WriteLine("touch"); lvPricing.RequestDisallowInterceptTouchEvent(false); };
                        // Marks this form as submitted. Once the wizard reports that every form is
                        // submitted, the forms footer is removed from the list.
                        item.PageInstance.Submitted = () =>
                        {
                            mActivity.RunOnUiThread(() => {
                                AWController.mQuoteForms.Where(r => r.Index == item.Index)
                                            .First().IsSubmitted = true;
                                            
                                // Recheck if all forms are submitted then hide display submit
                                if (AWController.CheckIfFormsSubmitted())
                                {
                                    lvPricing.RemoveFooterView(bookingFooter);
                                    lvPricing.InvalidateViews();
                                }
                            });
                        };
                        // manual scroll always actived
                        mllFormsContainer.RequestDisallowInterceptTouchEvent(true);
                        AWWebViewContainer.RequestDisallowInterceptTouchEvent(true);
                        lastId = AWWebViewContainer.Id;
                        AWController.mFormPageInstances.Add(item.PageInstance);
                    }
                }
                // Commits the fragments, then sets the buy button from the forms' current
                // validity.
                transaction.Commit();
                CheckEnableBuyPackageButton();
            }
            else
            {
                // With no forms, any earlier containers and the wizard's form collections are
                // cleared.
                HideLoading();
                mllFormsContainer.RemoveAllViews();
                AWController.mFormWebViewContainers = new Dictionary<long, FrameLayout>();
                AWController.mFormPageInstances = new List<FormExtPageCS>();
            }
        }
        /// <summary>
        /// Enables the buy button only while the wizard says every form is valid. It does nothing
        /// when there is no wizard or no quote form list.
        /// </summary>
        private void CheckEnableBuyPackageButton()
        { 
            if (AWController != null && AWController.mQuoteForms != null)
            {
                if (!AWController.CheckIfFormsValid())
                {
                    btnPurchase.DisableButton();
                }
                else
                {
                    btnPurchase.EnableButton();
                }
            }
        }

        private void ClickIncluded(object sender, EventArgs e){
            // Opens the screen that lists what the package includes.
            PackageContentsActivity.OpenActivity (mActivity, mPackage.PackageId);
        }

        /// <summary>
        /// Asks the server to create a PayPal payment for the package. On success it pushes a web
        /// view for the returned AuthUrl, with this fragment as the result delegate. A failed reply
        /// shows the server message, and a null reply shows a connection error.
        /// </summary>
        private void PayByPaypal(){
            var paymentAPI = new PayPalExpressCheckout.PayPalApiClient();
            ThreadPool.QueueUserWorkItem(async state =>{
                BIPayPalReturn ret = await WebHandler.Instance.PPCreatePaymentPkg (BookItApp.Auth, mPackage.PackageId);

                mActivity.RunOnUiThread(() =>{
                    if (ret != null){
                        if (ret.Success){
                            var paypalWebView = new PayPalExpressCheckout.PayPalWebView (ret.AuthUrl);

                            paymentAPI.ParentController = this.mActivity;
                            paymentAPI.ResultDelegate = this;
                            
                            var paypalFragment = new MauiPageFragment(paypalWebView, 0);
                            var transaction = FragmentManager.BeginTransaction();
                              
                            // Replaces the formLayout container and adds to the back stack, so
                            // Back returns from the PayPal page to this screen.
                            transaction.Replace(Resource.Id.formLayout, paypalFragment, "Paypal");
                            transaction.AddToBackStack("paypalFragment");
                            transaction.Commit();
                        }else{
                            mActivity.Alert (BookItCore.AppLocalization.Labels.common_requestFailed, ret.Message);
                        }
                    }else{
                        mActivity.Alert (BookItCore.AppLocalization.Labels.common_connectionError, BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater);
                    }
                });
            });
        }

        /// <summary>
        /// Buys the package for the given location. A card token is sent only when there is no
        /// PayPal payment id and the selected method is Type 1; otherwise the token stays empty.
        /// </summary>
        private void PurchasePackage(long pLocationId, string pPaypalPaymentId = "", string pPaypalPayerId = ""){
            string stripeCardToken = "";
            if (String.IsNullOrWhiteSpace(pPaypalPaymentId) && mSelectedPaymentMethod.Type == 1){
                stripeCardToken = mSelectedPaymentMethod.CardId;
            }

            // Start purchasing/subscribing
            btnPurchase.ShowLoading();
            // Runs the purchase, then downloads the user's packages before returning to the UI
            // thread, so the new purchase can be found in that list.
            ThreadPool.QueueUserWorkItem(async state =>{
                BIPackageReturn ret = await WebHandler.Instance.BuyPackage(BookItApp.Auth, mPackage.PackageId, pLocationId, sessionGuid: sessionId, 
                                                                           removeForms: true, pDiscountId: mPackage.CouponId, pStripeCardId: stripeCardToken, 
                                                                           pPaypalPaymentId: pPaypalPaymentId , pPaypalPayerId: pPaypalPayerId);
                await APPUserPackagesService.NewService();
                List<APPUserPackages> myPackages = await DataHelper.DownloadMyPackages (BookItApp.Auth);

                mActivity.RunOnUiThread(() =>{
                    btnPurchase.HideLoading();

                    if (ret != null){
                        if (ret.Success){
                            // After a successful purchase, each attached form is submitted through
                            // the handler of the fragment whose Id matches the form's Index.
                            if (AWController.mFormPageInstances != null && AWController.mFormPageInstances.Count > 0)
                            {
                                foreach (var form in AWController.mFormPageInstances)
                                {
                                    if (form != null)
                                    {
                                        (mFragmentList.FirstOrDefault(x => x.Id == form.Index).MauiPageView._handler as CustomControls.Android.FormExtViewHandler).SubmitForm();
                                    }
                                }
                            }

                            // Memberships and ordinary packages get different success alerts. Each
                            // alert is followed by a success toast once it is dismissed.
                            if (mPackage.PackageType == PackageTypes.Membership){
                                mActivity.Alert (BookItCore.AppLocalization.Labels.package_membership_subscribed, BookItCore.AppLocalization.Messages.package_membership_subscribed_success_instructions, () => {
                                    mActivity.ToastMessage (BookItCore.AppLocalization.Labels.package_subscribed + "!", ToastMessageStatus.Success);
                                });
                            }else{
                                mActivity.Alert (BookItCore.AppLocalization.Messages.package_purchaseSuccess, BookItCore.AppLocalization.Messages.package_purchase_success_book_instructions, () => {
                                    mActivity.ToastMessage (BookItCore.AppLocalization.Messages.package_purchaseSuccess, ToastMessageStatus.Success);
                                });
                            }

                            // display as purchased
                            mShowingPurchasedPackage = true;

                            // get user package
                            mUserPackage = myPackages.Where (x => x.PackagePurchaseId == ret.Packages.First ().PackagePurchaseId).First ();

                            // update pricing
                            mAdapter = new PricingAdapter(mActivity, new List<APPPricingDetails>() { mPackage.PricingDetails }, mPackage.Price > 0, 0, null, null);
                            lvPricing.Adapter = mAdapter;
                            mAdapter.mUsePromoCode = false; // closes promo code section
                            mAdapter.ClearPromoApplied();
                            if (mSelectedPaymentMethod != null){
                                mAdapter.SelectPaymentMethod (mSelectedPaymentMethod);
                            }
                            mAdapter.NotifyDataSetChanged();

                            // update display
                            SetDetails();
                        }else{
                            mActivity.Alert (BookItCore.AppLocalization.Labels.common_requestFailed, ret.Message);
                        }
                    }else{
                        mActivity.Alert (BookItCore.AppLocalization.Labels.common_connectionError, BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater);
                    }
                });
            });
        }

        /// <summary>
        /// Opens the payment methods screen in selection mode. Its result arrives in
        /// OnActivityResult under RESULT_SELECT_PAYMENT.
        /// </summary>
        public void ChoosePaymentCard(){
            var itm = new Intent (mActivity, typeof(PaymentMethodsActivity));
            itm.PutExtra ("isForSelection", true);
            StartActivityForResult (itm, RESULT_SELECT_PAYMENT);
        }

        #region Buttons
        /// <summary>
        /// Asks for a payment method when none is selected. Otherwise it shows a confirmation with
        /// the total, and after Yes either buys at the only location or opens a location picker
        /// first.
        /// </summary>
        private void TapPurchase(object sender, EventArgs e){
            if (mSelectedPaymentMethod == null){
                // confirm payment exists
                mActivity.Alert (BookItCore.AppLocalization.Labels.common_paymentRequired, BookItCore.AppLocalization.Messages.common_paymentRequired_prompt, () => {
                    ChoosePaymentCard ();
                });
            }else{
                var confirmHeader = BookItCore.AppLocalization.Labels.common_purchase;
                // The confirmation shows PricingDetails.Total, so it already includes any promo
                // discount applied to the refreshed package.
                var confirmMsg = string.Format(BookItCore.AppLocalization.Messages.package_purchasePrompt, StringFormatHelper.GetCurrency(mPackage.PricingDetails.Total));

                if (mPackage.PackageType == PackageTypes.Membership)
                {
                    confirmHeader = "Confirm Membership Subscription & Payment";
                    DateTime? start = mPackage.PackageUsableStart;
                    // For memberships the start date reads "(on March 5)". Without a date the
                    // "tomorrow" label is used.
                    var timestampDescription = start.HasValue ? "(on " + start.Value.ToString("MMMM d") + ")" : BookItCore.AppLocalization.Labels.common_tomorrow;
                    confirmMsg = string.Format(BookItCore.AppLocalization.Messages.pkg_membership_purchase_confirm, StringFormatHelper.GetCurrency(mPackage.PricingDetails.Total), timestampDescription);
                }

                // Only Yes has an action; No just closes the dialog.
                mActivity.Alert (confirmHeader, confirmMsg, BookItCore.AppLocalization.Labels.common_no, BookItCore.AppLocalization.Labels.common_yes, null, () => {
                    // With exactly one location the picker is skipped. Type 2 goes to PayPal and
                    // any other type buys straight away.
                    if (mPackage.AvailableLocations.Count == 1)
                    {
                        mPurchasedLocationId = mPackage.AvailableLocations.First().LocationId;
                        if (mSelectedPaymentMethod.Type == 2)
                        {
                            PayByPaypal();
                        }
                        else
                        {
                            PurchasePackage(mPurchasedLocationId);
                        }
                    }else{
                        var intent = new Intent(mActivity, typeof(SelectListActivity));

                        // Location choices are passed to the picker as JSON. Each carries its id,
                        // its name and the address text, or an empty string when there is no
                        // address.
                        var items = mPackage.AvailableLocations.Select (x => 
      new SelectListItem (x.LocationId, x.LocationName
                                                                                , x.Address != null ? new APPAddress (x.Address).ToString () : "")).ToList ();
                        intent.PutExtra ("items", JsonConvert.SerializeObject (items));
                        intent.PutExtra ("instructions", BookItCore.AppLocalization.Messages.package_selectLocationPrompt);
                        StartActivityForResult (intent, RESULT_SELECT_LOCATION);
                    }
                });
            }
        }

        /// <summary>
        /// Makes sure every packaged item has its Service object before booking. If any is missing,
        /// services are downloaded and matched by ServiceId first.
        /// </summary>
        private void BookAnAppointmentFromPackage(object sender, EventArgs e){
            try{
                if (mUserPackage.PackagedServiceQuantity.Any (x => x.Service == null)) {
                    btnBookService.ShowLoading ();
                    ThreadPool.QueueUserWorkItem (async state => {
                        await DataHelper.DownloadServices (BookItApp.Auth);
                        var ret = await (await APPServiceService.NewService ()).Get<APPService> (x => x.CompanyId == BookItApp.Auth.CompanyId);

                        mActivity.RunOnUiThread (() => {
                            btnBookService.HideLoading ();
                            foreach (var packageService in mUserPackage.PackagedServiceQuantity) {
                                // Items whose ServiceId is not found stay null, and
                                // ContinueBookApptFromPackage leaves them out.
                                packageService.Service = ret.Where (x => x.ServiceId == packageService.ServiceId).FirstOrDefault ();
                            }

                            ContinueBookApptFromPackage();
                        });
                    });
                } else {
                    ContinueBookApptFromPackage ();
                }
            }catch (Exception ex){
                MasterLogger.LogMsg (ex);
            }
        }

        /// <summary>
        /// Keeps only single-service items that have uses left and a loaded Service, then picks the
        /// booking path from how many there are.
        /// </summary>
        private void ContinueBookApptFromPackage ()
        {
            var services = mUserPackage.PackagedServiceQuantity.Where (x => x.NumberAvailable > 0 && x.ServiceTypeId == ServiceTypes.Single).Where (x => x.Service != null).Select (x => x.Service).ToList ();
            // With several services the wizard starts with that list and skips the category and
            // location pages.
            if (services.Count > 1)
            {
                var bundle = new WizardBundle ();
                bundle.State = AWStates.CreateServiceAppointment;
                bundle.Services = services;
                bundle.RedeemFromPackage = mUserPackage;
                bundle.SkipPages = new List<Type> ();
                bundle.SkipPages.Add (typeof(CategoriesFragment));
                bundle.SkipPages.Add (typeof(AWLocationFragment));
                AWHelper.OpenWizard (mActivity, bundle);
            }
            else if (services.Count == 1)
            {
                // With exactly one service it fetches that service from the server and opens the
                // wizard with it preselected, skipping the services page as well. A failed fetch
                // only stops the loading spinner.
                btnBookService.ShowLoading ();
                ThreadPool.QueueUserWorkItem (async state =>
                                              {
        					 BIServiceReturn ret = await WebHandler.Instance.GetService (BookItApp.Auth, services.First ().ServiceId);

        					 mActivity.RunOnUiThread (() =>
                    {
        						 btnBookService.HideLoading ();
        						 if (ret != null && ret.Success)
                        {
        							 var bundle = new WizardBundle ();
        							 bundle.State = AWStates.CreateServiceAppointment;
        							 bundle.PreSelectedService = ret.Services [0];
        							 bundle.RedeemFromPackage = mUserPackage;
        							 bundle.SkipPages = new List<Type> ();
        							 bundle.SkipPages.Add (typeof(CategoriesFragment));
        							 bundle.SkipPages.Add (typeof(ServicesFragment));
        							 bundle.SkipPages.Add (typeof(AWLocationFragment));
        							 AWHelper.OpenWizard (mActivity, bundle);
        						 }
        					 });
        				 });
            }
            else
            {
                // With no bookable services the user is told to book through the business.
                mActivity.Alert ("Unavailable", "There are no bookable services available - please contact the business to book and redeem.");
            }
        }

        /// <summary>
        /// Opens the class list with a delegate, serialized to JSON, that holds the ids of items
        /// with uses left and the purchase to redeem from.
        /// </summary>
        private void SelectFromClasses(object sender, EventArgs e){
            var itm = new Intent(mActivity, typeof(ClassesContainerActivity));
            var delegateObj = new SelectRedeemableClassDelegate ();
            delegateObj.RedeemableClassIds = mUserPackage.PackagedServiceQuantity.Where (x=>x.NumberAvailable>0).Select (x => x.ServiceId).ToList ();
            delegateObj.PurchasedPackage = mUserPackage;
            itm.PutExtra ("classDelegate", JsonConvert.SerializeObject (delegateObj));
            StartActivityForResult (itm, RESULT_SELECT_CLASS);
        }
        #endregion

        /// <summary>
        /// Routes picker results by request code. A result with no data or no extras, such as a
        /// cancelled picker, is ignored; resultCode itself is not checked.
        /// </summary>
        public override void OnActivityResult (int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult (requestCode, resultCode, data);

            if (data == null || data.Extras == null)
            {
                return;
            }

            // After a location is picked the purchase continues as in TapPurchase. PayPal or a
            // direct purchase runs when a method is set; otherwise the user is sent to the payment
            // picker.
            if (requestCode == RESULT_SELECT_LOCATION){
                // location id
                var item = JsonConvert.DeserializeObject<SelectListItem>(data.Extras.GetString ("data"));
                mPurchasedLocationId = item.Id;

                if (mSelectedPaymentMethod == null)
                {
                    // confirm payment exists
                    mActivity.Alert(BookItCore.AppLocalization.Labels.common_paymentRequired, BookItCore.AppLocalization.Messages.common_paymentRequired_prompt, () =>
                    {
                    ChoosePaymentCard();
                    });
                }
                else if (mSelectedPaymentMethod.Type == 2)
                {
                    PayByPaypal();
                }
                else
                {
                    //Purchase
                    PurchasePackage(mPurchasedLocationId);
                }
            }

            // Replaces the selected method with the one returned and shows it in the pricing
            // adapter.
            if (requestCode == RESULT_SELECT_PAYMENT)
            {
                var item = JsonConvert.DeserializeObject<APPPaymentMethod>(data.Extras.GetString("data"));

                //Update selection  
                mSelectedPaymentMethod = item;

                mAdapter.SelectPaymentMethod(item);
                mAdapter.NotifyDataSetChanged();
            }

            // Loads the picked class, then opens its detail screen for the schedule entry matching
            // the chosen date, start time and staff, with this purchase passed along for
            // redemption.
            if (requestCode == RESULT_SELECT_CLASS) {
                var item = JsonConvert.DeserializeObject<APPClassSchedule> (data.Extras.GetString ("data"));

                // go to that class
                btnBookClass.ShowLoading ();
                ThreadPool.QueueUserWorkItem (async state => {
                    BIClassReturn ret = null;
                    // A positive master id looks the class up by that id. Otherwise it is looked
                    // up by location, staff, date and start time.
                    if (item.ClassScheduleMasterId > 0)
                    {
                        ret = await WebHandler.Instance.GetClass(BookItApp.Auth, item.ClassId, item.ClassScheduleMasterId);
                    }
                    else
                    {
                        ret = await WebHandler.Instance.GetClass(BookItApp.Auth, item.ClassId, item.LocationId, item.StaffId, item.Date.Date, item.StartTime);
                    }

                    mActivity.RunOnUiThread (() => {
                        btnBookClass.HideLoading ();
                        if (ret != null)
                        {
                            if (ret.Success && ret.Classes.Count > 0)
                            {
                                var listedClass = ret.Classes.First ();

                                // Matching compares the date part, the time of day and the staff.
                                // If nothing matches, no screen opens and no message is shown.
                                var listedClassScheduleItem = listedClass.Schedules.Where (x => {
                                    return x.StartTime.Date == item.Date.Date && x.StartTime.TimeOfDay == item.StartTime && x.StaffId == item.StaffId;
                                }).FirstOrDefault ();

                                if (listedClassScheduleItem != null)
                                {
                                    ClassDetailActivity.OpenActivity (mActivity, listedClass, new APPClassSchedule (listedClass, listedClassScheduleItem), mUserPackage);
                                }
                            }
                            else
                            {
                                mActivity.Alert (BookItCore.AppLocalization.Labels.common_requestFailed, ret.Message);
                            }
                        }
                        else
                        {
                            mActivity.ToastMessage (BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater, ToastMessageStatus.Error);
                        }
                    });
                });
            }
        }

        #region IPayPalResult implmentation
        /// <summary>
        /// PayPal approved, so the purchase completes at the location chosen before PayPal was
        /// opened, passing the PayPal payment and payer ids.
        /// </summary>
        void IPayPalResultDelegate.Success (string pPayerId, string pPaymentId, object pSender)
        {
            PurchasePackage (mPurchasedLocationId, pPaymentId, pPayerId);
        }

        void IPayPalResultDelegate.Error (string pError)
        {
            mActivity.Alert(BookItCore.AppLocalization.Labels.pay_paymentFailed, BookItCore.AppLocalization.Messages.pay_transactionCouldNotComplete);
        }

        void IPayPalResultDelegate.Cancelled ()
        {
            mActivity.Alert(BookItCore.AppLocalization.Labels.pay_paymentCancelled, BookItCore.AppLocalization.Messages.pay_transactionCouldNotComplete);
        }
        #endregion

        /// <summary>
        /// Opens or closes the promo section. Closing it while a coupon is applied fetches the
        /// package again without a discount and clears the coupon, so the price goes back to
        /// normal.
        /// </summary>
        void IRedeemableAppointmentDelegate.TogglePromoCode(bool pShow)
        {
            mAdapter.ClearPromoApplied();
            mAdapter.mUsePromoCode = pShow;

            ShowLoading();
            ThreadPool.QueueUserWorkItem(async state =>
            {
                // Opening the section, or closing it with no coupon, makes no server call and just
                // refreshes the adapter.
                if (mPackage.CouponId != null && !pShow)
                {
                    // remove coupon
                    BIPackageReturn ret = await WebHandler.Instance.GetPackage(BookItApp.Auth, mPackage.PackageId, pDiscountId: null);
                    if (ret != null)
                    {
                        mPackage = new APPPackage(ret.Packages.First());
                        mPackage.CouponId = null;
                            mPackage.PricingDetails.AppliedDiscount = null;
                    }
                }

                mActivity.RunOnUiThread(() => {
                    HideLoading();
                    mAdapter.UpdateSource(new List<APPPricingDetails>() { mPackage.PricingDetails });
                    lvPricing.Invalidate();
                    mAdapter.NotifyDataSetChanged();
                });
            });
        }

        /// <summary>
        /// Checks a promo code for this package and location. A valid code refetches the package
        /// priced with that discount; an invalid one stores the server message, or a retry message
        /// when there is no reply.
        /// </summary>
        void IRedeemableAppointmentDelegate.TryApplyPromoCode(EditText pTextField, string pCode)
        {
            if (string.IsNullOrEmpty(pCode))
            {
                return;
            }

            //dismiss keyboard
            pTextField.ClearFocus();
            InputMethodManager imm = (InputMethodManager)mActivity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(pTextField.WindowToken, 0);

            ShowLoading();

            ThreadPool.QueueUserWorkItem(async state => {
                BIServiceDiscountReturn ret = await WebHandler.Instance.CheckPromoCode(
                    BookItApp.Auth, pCode, 0, false, mPackage.PackageId, BookItApp.Auth.UserId, null, null, null, null, mPurchasedLocationId, null);

                // The adapter's promo fields are set on the worker thread, and the list only shows
                // them after the UI-thread refresh below.
                if (ret != null && ret.Success)
                {
                    mAdapter.mPromoCodeApplied = pCode;
                    mAdapter.mIsPromoCodeValid = true;
                    mAdapter.mPromoCodeMessage = "\'" + pCode + "\' applied successfully!";
                    BIPackageReturn packagesRet = await WebHandler.Instance.GetPackage(BookItApp.Auth, mPackage.PackageId, ret.Discount.DiscountId);

                    if (packagesRet != null)
                    {
                        mPackage = new APPPackage(packagesRet.Packages.First());
                        mPackage.CouponId = ret.Discount.DiscountId;
                        mPackage.PricingDetails.AppliedDiscount = ret.Discount;
                    }
                }else
                    mAdapter.mPromoCodeMessage = ret != null ? ret.Message : BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater;

                mActivity.RunOnUiThread(() => {
                    HideLoading();
                    mAdapter.UpdateSource(new List<APPPricingDetails>() { mPackage.PricingDetails });
                    lvPricing.Invalidate();
                    mAdapter.NotifyDataSetChanged();
                });
            });
        }

        /// <summary>
        /// mProgressDialog ends up holding the dialog from GetLoadingDialog, and that is the one
        /// HideLoading closes.
        /// </summary>
        public void ShowLoading()
        {          
            mProgressDialog = new ProgressDialog(mActivity);
            mProgressDialog = mActivity.GetLoadingDialog();
        }

        /// <summary>
        /// Safe to call before any ShowLoading; a null dialog is skipped.
        /// </summary>
        public void HideLoading()
        {
            if (mProgressDialog != null)
            {
                mProgressDialog.Dismiss();
            }
        }

        #region not applicable to packages

        /// <summary>
        /// This screen has no appointment to redeem or coupons to attach, so each of these members
        /// throws NotSupportedException if it is called.
        /// </summary>
        void IRedeemableAppointmentDelegate.RedeemCoupon(BIServiceDiscount pDiscount, LoadingButton pButton)
        {
            throw new NotSupportedException();
        }

        void IRedeemableAppointmentDelegate.UnredeemCoupons(LoadingButton pButton)
        {
            throw new NotSupportedException();
        }

        bool IRedeemableAppointmentDelegate.RedeemFromPackage(APPAppointmentItem pAppt, LoadingButton pButton, ThemeTextView pLabel, bool pShowToast, APPUserPackages pSpecificPackage)
        {
            throw new NotSupportedException();
        }

        bool IRedeemableAppointmentDelegate.UnRedeemFromPackage(APPAppointmentItem pAppt, LoadingButton pButton, ThemeTextView pLabel)
        {
            throw new NotSupportedException();
        }

        void IRedeemableAppointmentDelegate.ShowRedeemPackageChanges(LoadingButton pButton, ThemeTextView pLabel, APPAppointmentItem pAppt, bool pAnimate)
        {
            throw new NotSupportedException();
        }

        void IRedeemableAppointmentDelegate.ShowUnredeemPackageChanges(LoadingButton pButton, ThemeTextView pLabel, APPAppointmentItem pAppt, bool pAnimate)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
