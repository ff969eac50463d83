/*
 * Shows the signed-in user's loyalty summary above a list of loyalty tiers. OnCreate fills the
 * header views from BookItApp.CurrentUser through SetUser. SetData then reads the saved points and
 * tiers on a pool thread and shows the tiers in a LoyaltyAdapter. DownloadTiers then loads the
 * tiers again and swaps in a new adapter. The points list waits in mPointsItems until the
 * adapter's header row calls OpenPointsList, which puts a fragment over the main container.
 */
using System;
using System.Collections.Generic;
using AndroidX.Fragment.App;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using TelleLio.AndroidNS.Helpers;
using SharedCore.DataServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.backend;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Loyalty", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme = "@style/MyAppTheme", WindowSoftInputMode = Android.Views.SoftInput.AdjustPan, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = false)]
    public class LoyaltyActivity : BaseActivity
    {

        #region Private Variables
        private ThemeTextView tvName;
        private ThemeTextView tvStatus;
        private ThemeTextView tvPointsCount;
        private ThemeTextView tvPointsLabel;
        private ThemeTextView tvReferral;
        private ListView lvLoyalty;
        private LoyaltyAdapter mAdapter;
        /// <summary>
        /// Filled by the background loads; until then it is null and OpenPointsList does nothing.
        /// </summary>
        private List<APPLoyaltyPoints> mPointsItems;
        private List<APPLoyaltyTier> mTierItems;
        #endregion

        #region Static Methods

        public static void OpenActivity(Context pCtx)
        {
            Intent intent = new Intent(pCtx, typeof(LoyaltyActivity));
            pCtx.StartActivity(intent);
        }

        #endregion

        #region Public Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);

            this.SetContentView(Resource.Layout.activity_loyalty);

            tvName = FindViewById<ThemeTextView>(Resource.Id.textViewName);
            tvStatus = FindViewById<ThemeTextView>(Resource.Id.textViewStatus);
            tvPointsCount = FindViewById<ThemeTextView>(Resource.Id.textViewPointsCount);
            tvPointsLabel = FindViewById<ThemeTextView>(Resource.Id.textViewPointsLabel);
            tvPointsLabel.Text = BookItCore.AppLocalization.Labels.common_points.ToUpper();
            tvReferral = FindViewById<ThemeTextView>(Resource.Id.textViewReferrals);
            lvLoyalty = FindViewById<ListView>(Resource.Id.activity_loyalty_lvLoyalty);

            tvName.Type = LabelType.Title;
            tvPointsCount.Type = LabelType.Title;

            APPUser user = BookItApp.CurrentUser;

            // These are placeholders only, because SetUser on the next lines overwrites all four
            // values.
            tvName.Text = "";
            tvReferral.Text = "";
            tvStatus.Text = "";
            tvPointsCount.Text = "0";

            SetUser(user);
            SetData();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The user must not be null, since every line reads from it. The name and referral count
        /// go into localized format templates, while the level and points are shown as stored.
        /// </summary>
        public void SetUser(APPUser user)
        {
            tvName.Text = string.Format(BookItCore.AppLocalization.Labels.menu_hello_userName, user.FirstName);
            tvReferral.Text = string.Format(BookItCore.AppLocalization.Labels.menu_referralsCount, user.ReferralCount);
            tvStatus.Text = user.LoyaltyLevel;
            tvPointsCount.Text = user.LoyaltyPoints.ToString();
        }

        /// <summary>
        /// Loads in two stages. Saved points and tiers are read first and shown behind the progress
        /// dialog. DownloadTiers is queued from the same work item, so it starts only after both
        /// saved reads have finished.
        /// </summary>
        private void SetData()
        {
            Android.App.ProgressDialog progress = StaticHelper.GetLoadingDialog(this);
            System.Threading.ThreadPool.QueueUserWorkItem(async state => {
                mPointsItems = await SharedCore.Helpers.DataHelper.GetSavedLoyaltyPoints(BookItApp.Auth);
                mTierItems = await SharedCore.Helpers.DataHelper.GetSavedLoyaltyTiers(BookItApp.Auth);

                // Views may only be touched on the UI thread, so closing the dialog and setting
                // the adapter are posted back there.
                RunOnUiThread(() =>
                {
                    progress.Dismiss();

                    // LoyaltyAdapter builds all its rows in its constructor, so new data needs a
                    // new adapter. Only the tiers go into it; the points stay in mPointsItems for
                    // OpenPointsList.
                    mAdapter = new LoyaltyAdapter(this, mTierItems, true);
                    lvLoyalty.Adapter = mAdapter;
                    mAdapter.NotifyDataSetChanged();
                });

                DownloadTiers();
            });
        }

        /// <summary>
        /// Replaces mTierItems with the downloaded list and reads the saved points again, then
        /// swaps in a fresh adapter as SetData does. No dialog is shown here, so the saved list
        /// stays visible until it is replaced.
        /// </summary>
        private void DownloadTiers()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(async state =>
            {
                mTierItems = await SharedCore.Helpers.DataHelper.DownloadLoyaltyTiers(BookItApp.Auth);
                mPointsItems = await SharedCore.Helpers.DataHelper.GetSavedLoyaltyPoints(BookItApp.Auth);

                RunOnUiThread(() =>
                {
                    mAdapter = new LoyaltyAdapter(this, mTierItems, true);
                    lvLoyalty.Adapter = mAdapter;
                    mAdapter.NotifyDataSetChanged();
                });
            });
        }

        /// <summary>
        /// Called from the adapter's points-header row. Puts the points list into main_fragment and
        /// records the transaction under "pointsList", so Back pops it and brings back the earlier
        /// content.
        /// </summary>
        public void OpenPointsList()
        {
            if (mPointsItems != null)
            {
                AndroidX.Fragment.App.FragmentTransaction ft = SupportFragmentManager.BeginTransaction();
                ft.Replace(Resource.Id.main_fragment, new Fragments.LoyaltyPointsFragment(this, mPointsItems), "Main");
                ft.AddToBackStack("pointsList");
                ft.Commit();
            }
        }

        #endregion
    }
}
