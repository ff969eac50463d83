/*
 * Shows the signed-in user's packages in a list with swipe-to-refresh and opens a detail screen
 * when one is tapped. DisplayData first binds the list from DataHelper.GetMyPackages, then calls
 * DownloadData, which fetches through DataHelper.DownloadMyPackages and binds a new adapter.
 * Swipe-to-refresh runs DownloadData again. Loads run on the thread pool, and every view update
 * goes back through mActivity.RunOnUiThread. A tapped package with no Package goes straight to the
 * purchased-package screen. Any other tapped package is reloaded with its children, priced, and
 * opened in PackageDetailActivity.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.SwipeRefreshLayout.Widget;
using TelleLio.AndroidNS.Helpers;
using BookItCore.AppLocalization;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;
using Fragment = AndroidX.Fragment.App.Fragment;


namespace TelleLio.AndroidNS.fragments
{
    public class MyPackagesFragment : Fragment
    {
        /// <summary>
        /// Cached in OnCreate and used by the thread-pool callbacks to reach the UI thread and
        /// start activities.
        /// </summary>
        private Android.App.Activity mActivity;
        #region Controls
        private ListView lvPackages;
        #endregion

        #region Adapter
        private MyPackagesAdapter mAdapter;
        #endregion

        #region Dialog
        private ProgressDialog mProgressDialog;
        #endregion

        public MyPackagesFragment()
        { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            mActivity = Activity;
        }
        public override void OnPause()
        {
            base.OnPause();

        }
        public async override void OnDetach()
        {
            base.OnDetach();
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            AppCompatActivity activity = (AppCompatActivity)Activity;
            ThemeHelper.ThemeSetting thManager = TelleLioApp.Theme;
            View view = inflater.Inflate(Resource.Layout.fragment_my_packages, container, false);

            #region Toolbar
            AndroidX.AppCompat.Widget.Toolbar toolbarSetting = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            // The fragment's own toolbar becomes the activity's action bar. Its title is blanked
            // so only the themed tvTitle text shows.
            activity.SetSupportActionBar(toolbarSetting);
            toolbarSetting.Title = "";
            ThemeTextView tvTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvTitle);
            tvTitle.Type = LabelType.Subtitle;
            tvTitle.Text = Labels.menu_myPackages;

            ThemeHelper.SetViewColors(activity, thManager.NavBarColor, thManager.NavBarTextColor, toolbarSetting);

            View ivBackButton = view.FindViewById<Android.Widget.ImageView>(Resource.Id.ivBackButton);
            ivBackButton.Clickable = true;
            ivBackButton.Enabled = true;
            ivBackButton.Click += delegate
            {
                activity.OnBackPressed();
            };
            #endregion

            lvPackages = view.FindViewById<ListView>(Resource.Id.lvPackages);
            lvPackages.ItemClick += ClickPackage;

            SwipeRefreshLayout srlRefreshPackages = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefreshPackages);
            // The refresh spinner is cleared only after DownloadData has finished and queued its
            // rebind.
            srlRefreshPackages.Refresh += async (a, b) =>
            {
                await DownloadData();
                srlRefreshPackages.Refreshing = false;
            };
            return view;
        }

        private void ClickPackage(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The adapter indexer returns items in its reordered status order, so the tapped
            // position maps to the row the user actually sees.
            var package = mAdapter[e.Position];
            e.View.ShowSelectedView(false);

            if (package.Package == null)
            {
                //this is a package that has been added to the company catalog and is not available to purchase
                Helpers.Data.GoToPurchasedPackage(mActivity, TelleLioApp.Auth, package.PackageId, package.PackagePurchaseId, package, true);
            }
            else
            {
                // Loading the package with its children is done on a thread pool thread. If
                // GetWithChildren returns null, the tap does nothing further.
                System.Threading.ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    var packageService = await APPPackageService.NewService();
                    var packageResult = await packageService.GetWithChildren(package.PackageId, true);
                    var packageFound = packageResult;
                    if (packageFound != null)
                    {
                        //get the pricing details
                        packageFound.PricingDetails = packageFound.GetPricing();

                        mActivity.RunOnUiThread(() =>
                        {
                            PackageDetailActivity.OpenActivity(mActivity, packageFound, package.PackagePurchaseId, package, pShowingPurchasedPackage: true);
                        });
                    }
                });
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            this.DisplayData();
        }

        public void DisplayData()
        {
            // Loads in two phases: the list from GetMyPackages is bound first, then DownloadData
            // replaces it with the downloaded list.
            System.Threading.ThreadPool.QueueUserWorkItem(async (state) =>
            {
                var service = await APPUserPackagesService.NewService();
                var pList = await DataHelper.GetMyPackages(TelleLioApp.Auth);
                var mypackages = pList;
                mActivity.RunOnUiThread(() =>
                {
                    mAdapter = new MyPackagesAdapter(mActivity, mypackages);
                    lvPackages.Adapter = mAdapter;
                    mAdapter.NotifyDataSetChanged();
                });
                // Runs only after the first bind has been queued to the UI thread, so the
                // downloaded list is bound after the first list.
                await this.DownloadData();
            });

        }

        /// <summary>
        /// Shared by DisplayData and swipe-to-refresh. It shows the loading dialog and clears any
        /// empty message, awaits the download, then on the UI thread dismisses the dialog and binds
        /// a new adapter, which sorts the list again.
        /// </summary>
        public async Task DownloadData()
        {

            mActivity.RunOnUiThread(() =>
            {
                this.ShowLoading();
                lvPackages.HideEmptyMessage();
            });

            var packageList = await DataHelper.DownloadMyPackages(TelleLioApp.Auth);
            var packages = packageList;
            mActivity.RunOnUiThread(() =>
            {
                HideLoading();
                mAdapter = new MyPackagesAdapter(mActivity, packages);
                lvPackages.Adapter = mAdapter;
                mAdapter.NotifyDataSetChanged();
                // Checks the downloaded count before the adapter filters it. A result with zero
                // packages shows the no-packages message.
                if (packages.Count == 0)
                {
                    lvPackages.ShowEmptyMessage(Messages.package_purchase_noPackages);
                }
            });
        }

        /// <summary>
        /// Must be called before HideLoading, which dismisses the dialog stored here.
        /// </summary>
        public void ShowLoading()
        {
            mProgressDialog = new ProgressDialog(Activity);
            mProgressDialog = StaticHelper.GetLoadingDialog(Activity);
        }

        public void HideLoading()
        {
            mProgressDialog.Dismiss();
        }
    }
}
