/*
 * Lists the packages of one type, taken from the "packageType" argument, and opens a package's
 * details when one is tapped. Each list rebuild runs on a thread-pool thread: it reads packages,
 * keeps those whose PackageType equals mPackageType, then binds a new PackageAdapter on the UI
 * thread with the selected location id (0 when none is chosen). SetAdapterData does this from the
 * local store, and pull-to-refresh does it after a server download. OnResume downloads first when
 * DataHelper.ShouldUpdateArea says the area is stale. A location spinner, shown only when the
 * company has more than one location, sets mSelectedLocation and triggers another rebuild.
 */
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Enums.Package;
using TelleLio.Models.Models;
using BookItCore;
using SharedCore.AuthServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace TelleLio.AndroidNS.fragments
{
    public class PackagesFragment : AndroidX.Fragment.App.Fragment
    {
        private PackageAdapter mAdapter;
        private ListView lvPackages;
        private List<APPPackage> mPackages;
        private Spinner spnLocations;
        private APPCompanyLocation mSelectedLocation;
        private Activity mActivity;
        private View layout;
        private ViewGroup mParentContainer;
        /// <summary>
        /// False until the first OnResume ends; while false, a resume that needs no download skips
        /// the rebuild that OnViewCreated has already started.
        /// </summary>
        private bool mInitLoadDone;
        /// <summary>
        /// Read in OnViewCreated and compared with each APPPackage.PackageType to filter the list,
        /// and with PackageTypes.Membership to pick the header text.
        /// </summary>
        private string mPackageType;
        /// <summary>
        /// Backs the location spinner position by position: index 0 is an added "all locations"
        /// entry with LocationId 0, and the real locations follow, sorted by name.
        /// </summary>
        private List<APPCompanyLocation> Locations;

        public PackagesFragment() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Kept for the thread-pool callbacks, which use it for RunOnUiThread, dialogs and
            // toasts.
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            layout = inflater.Inflate(Resource.Layout.fragment_packages, container, false);
            mParentContainer = container;
            return layout;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            ThemeHelper.SetCustomFont(view.FindViewById<ViewGroup>(Resource.Id.coordinator), mActivity);
            AppCompatActivity activity = (AppCompatActivity)Activity;
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            // Arguments must be set and carry "packageType"; with no Arguments bundle this line
            // throws.
            mPackageType = Arguments.GetString("packageType");

            // Android support toolbar
            var toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.navToolbar);
            activity.SetSupportActionBar(toolbar);
            toolbar.Title = "";

            //customize the top bar
            ThemeTextView lbl_top_header;
            lbl_top_header = view.FindViewById<ThemeTextView>(Resource.Id.top_header);
            lbl_top_header.Type = LabelType.Subtitle;
            // The header reads as memberships only when the type equals PackageTypes.Membership;
            // any other type gets the packages label.
            lbl_top_header.Text = mPackageType == Models.Enums.Package.PackageTypes.Membership ? AppLocalization.Labels.menu_memberships : AppLocalization.Labels.menu_packages;

            ThemeHelper.SetViewColors(Activity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

            /// set listview and swipe container event listeners
            lvPackages = view.FindViewById<ListView>(Resource.Id.packages_list);
            lvPackages.ItemClick += ClickPackage;

            AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout srlRefreshPackages = view.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.srl_refresh_pkg);
            // Unlike SetAdapterData, a refresh downloads from the server through DownloadPackages,
            // applies the same type filter and rebuilds the spinner as well.
            srlRefreshPackages.Refresh += async delegate {
                mPackages = await DataHelper.DownloadPackages(BookItApp.Auth);
                mPackages = mPackages.Where(r => r.PackageType == mPackageType).ToList();
                // A null selection maps to id 0, the same id as the "all locations" entry, so both
                // give the unfiltered location view.
                mAdapter = new PackageAdapter(Activity, mPackages, mSelectedLocation != null ? mSelectedLocation.LocationId : 0);
                // Activity is null once the fragment is detached during the download; the list is
                // then left alone, but the refresh indicator below is still cleared.
                if (Activity != null)
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        lvPackages.Adapter = mAdapter;
                        mAdapter.NotifyDataSetChanged();
                        SetupLocationSpinner(view);
                    });
                }
                srlRefreshPackages.Refreshing = false;
            };
            lvPackages.EmptyView = view.FindViewById<TextView>(Resource.Id.no_data_message);
            // SetupLocationSpinner is async void, so it returns at its first await and fills the
            // spinner later, while the list load below starts at once.
            SetupLocationSpinner(view);

            SetAdapterData();
        }

        /// <summary>
        /// Launches the package detail activity for the selected package on click
        /// </summary>
        private void ClickPackage(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The adapter's item id is passed to GetPackage as the package id.
            long packageId = mAdapter.GetItemId(e.Position);
            e.View.ShowSelectedView(false);
            ProgressDialog progressDialog = new ProgressDialog(mActivity);
            // The dialog returned by GetLoadingDialog is the one dismissed when the request
            // finishes.
            progressDialog = mActivity.GetLoadingDialog();
            ThreadPool.QueueUserWorkItem(async (object state) =>
            {
                // One new session id per tap, passed both to GetPackage and to the detail activity
                // so both share it.
                string sessionId = Guid.NewGuid().ToString();
                BIPackageReturn ret = await SharedCore.WebServices.WebHandler.Instance.GetPackage(BookItApp.Auth, packageId, null, sessionId);
                this.mActivity.RunOnUiThread(() =>
                {
                    progressDialog.Dismiss();
                    if (ret != null)
                    {
                        // Details open only when exactly one package comes back. A failure, or a
                        // success with zero or several packages, shows ret.Message as a toast.
                        if (ret.Success && ret.Packages.Count == 1)
                        {
                            APPPackage pkg = new APPPackage(ret.Packages.First());
                            PackageDetailActivity.OpenActivity(mActivity, pkg, 0, null, false, ret.FormList, sessionId);
                        }
                        else
                        {
                            mActivity.ToastMessage(ret.Message, ToastMessageStatus.Info, ToastLength.Short);
                        }
                    }
                    else
                    {
                        // A null result means no usable response, so a generic retry message is
                        // shown.
                        mActivity.ToastMessage(AppLocalization.Messages.common_pleaseTryAgainLater, ToastMessageStatus.Info, ToastLength.Short);
                    }
                });
            });
        }

        /// <summary>
        /// Refresh the package list when the page is resumed
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (DataHelper.ShouldUpdateArea(Models.Enums.BIAppAreas.Packages, BookItApp.Auth))
            {
                ProgressDialog progress = new ProgressDialog(mActivity);
                progress = mActivity.GetLoadingDialog();
                ThreadPool.QueueUserWorkItem(async (object state) =>
                {
                    // The downloaded list is not used here; SetAdapterData runs after the download
                    // and reads packages through DataHelper.GetPackages.
                    await DataHelper.DownloadPackages(BookItApp.Auth);
                    this.mActivity.RunOnUiThread(() =>
                    {
                        SetAdapterData();
                        progress.Dismiss();
                    });
                });
            }
            else if (mInitLoadDone && mAdapter != null)
            {
                // Later resumes rebuild the list without downloading, for example to pick up
                // changes made in the detail screen.
                SetAdapterData();
            }
            mInitLoadDone = true;
        }

        /// <summary>
        /// Called from OnViewCreated and after each refresh. When there are no locations or only
        /// one, the spinner is hidden and mSelectedLocation is left as it was.
        /// </summary>
        public async void SetupLocationSpinner(View view)
        {
            spnLocations = view.FindViewById<Spinner>(Resource.Id.spn_locations);
            List<APPCompanyLocation> locs = await DataHelper.GetCompanyLocations(BookItApp.Auth);
            if (locs != null)
            {
                if (locs.Count > 1)
                {
                    spnLocations.Visibility = ViewStates.Visible;
                    Locations = locs.OrderBy(x => x.LocationName).ToList();
                    APPCompanyLocation all = new APPCompanyLocation { LocationId = 0, LocationName = AppLocalization.Labels.common_allLocations };
                    // Example: locations "B" and "A" give Locations = [all, A, B], and the names
                    // list below follows that same order.
                    Locations.Insert(0, all);
                    List<string> names = Locations.Select(x => x.LocationName).ToList();
                    var dataAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.spinner_item, names);
                    spnLocations.Adapter = dataAdapter;
                    // Removing the handler before adding it keeps one subscription, even though
                    // this method runs again on every refresh.
                    spnLocations.ItemSelected -= SpnPackageLocations_ItemSelected;
                    spnLocations.ItemSelected += SpnPackageLocations_ItemSelected;
                }
                else
                {
                    spnLocations.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                spnLocations.Visibility = ViewStates.Gone;
            }
        }


        /// <summary>
        /// Called when the selection of the spinner is changed by the user.
        /// Repopulates the package list.
        /// </summary>
        private void SpnPackageLocations_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Spinner spinner = (Spinner)sender;
            // e.Position indexes Locations directly, because the names adapter was built from it
            // in the same order. Picking position 0 selects the id-0 entry.
            mSelectedLocation = Locations[e.Position];
            this.SetAdapterData();
        }

        /// <summary>
        /// Shows a loading dialog, reads packages on a thread-pool thread, filters them by type and
        /// binds a new adapter on the UI thread. The adapter is replaced rather than updated, so
        /// the location id is applied again on every call.
        /// </summary>
        public void SetAdapterData()
        {
            ProgressDialog progress = mActivity.GetLoadingDialog();
            ThreadPool.QueueUserWorkItem(async (object state) =>
            {
                APPPackageService pSrvc = await APPPackageService.NewService();
                mPackages = await DataHelper.GetPackages(BookItApp.Auth);
                mPackages = mPackages.Where(r => r.PackageType == mPackageType).ToList();
                this.mActivity.RunOnUiThread(() =>
                {
                    // mAdapter is replaced here, so ClickPackage reads item ids from the list
                    // currently on screen.
                    mAdapter = new PackageAdapter(Activity, mPackages, mSelectedLocation != null ? mSelectedLocation.LocationId : 0);
                    lvPackages.Adapter = mAdapter;
                    mAdapter.NotifyDataSetChanged();
                    progress.Dismiss();
                });
            });
        }
    }
}
