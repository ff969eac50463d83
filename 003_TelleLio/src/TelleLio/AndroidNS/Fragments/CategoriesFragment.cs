/*
 * Lists the company's service categories, optionally filtered by a branch chosen in a spinner, and
 * sends a tapped category either into the appointment wizard or to a page of the home activity.
 * SetAdapterData is the one path that builds or refills the CategoryAdapter for the selected
 * branch. View setup, pull-to-refresh, OnResume, the spinner handler and SetupLocationSpinner all
 * call it. mSelectedLocation carries the branch between these paths, and StaticPreferences keeps
 * its id so it can be restored. A non-null AWController switches the fragment into wizard mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.SwipeRefreshLayout.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Services;
using TelleLio.Models.Enums.Package;
using BookItCore.AppLocalization;
using SharedCore.Domain;
using SharedCore.Helper;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS.fragments
{
    public class CategoriesFragment : AWFragment
    {
        /// <summary>
        /// Created by the first SetAdapterData run and refilled by later ones; OnResume checks it
        /// for null before refreshing.
        /// </summary>
        private CategoryAdapter mAdapter;
        /// <summary>
        /// Holds a single permit, so only one thread-pool fill of mAdapter is inside the
        /// create-or-SetData step at a time.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim mAdapterLock = new System.Threading.SemaphoreSlim(1, 1);
        private ListView lvCategories;
        private Spinner spnServiceLocations;
        /// <summary>
        /// Branch whose categories are listed; null is treated as all locations, and SetAdapterData
        /// and ClickCategory pass 0 then. It is fixed by the wizard's original store location,
        /// otherwise set from the saved preference or the spinner.
        /// </summary>
        private APPCompanyLocation mSelectedLocation;
        private Activity mActivity;
        View layout;
        ViewGroup mParentContainer;

        /// <summary>
        /// Cleared when the wizard carries a store location; SetupLocationSpinner then returns at
        /// once, so the spinner stays empty and the fixed location is kept.
        /// </summary>
        private bool mAllowChangeLocation = true;
        /// <summary>
        /// False until the first OnResume ends, so that resume skips the re-select branch;
        /// OnViewCreated has already started a fill.
        /// </summary>
        private bool mInitLoadDone = false;
        /// <summary>
        /// Last tapped category, copied into the wizard request by GetNextData.
        /// </summary>
        CategoryListTableItem mSelectedItem;
        /// <summary>
        /// Spinner rows in display order, with the added all-locations row (LocationId 0) at index
        /// 0; spinner positions index straight into this list.
        /// </summary>
        List<APPCompanyLocation> Locations;

        public CategoriesFragment() { }

        /// <summary>
        /// Wizard constructor; setting AWController here puts the fragment into wizard mode for its
        /// toolbar, button, click routing and adapter flags.
        /// </summary>
        public CategoriesFragment(WizardActivity pInstanceActivity) : base(pInstanceActivity)
        {
            AWController = pInstanceActivity;
            WizardTitle = Labels.appt_wizard_chooseCategory;
        }

        #region Lifecycle events
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Cached so later callbacks, including thread-pool work, reach the activity through
            // this field.
            mActivity = Activity;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The view is kept so OnResumeFragment can rebuild the location spinner on it.
            layout = inflater.Inflate(Resource.Layout.chooseCategory, container, false);
            mParentContainer = container;
            return layout;
        }
        #endregion

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            ThemeHelper.SetCustomFont(view.FindViewById<ViewGroup>(Resource.Id.chooseServiceRootLayout), mActivity);
              
            var activity = (AppCompatActivity)mActivity;
            var theme = BookItApp.Theme;

            var toolbar = view.FindViewById<global::AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.chooseServiceToolbar);
            activity.SetSupportActionBar(toolbar);
            toolbar.Title = "";

            var tvServices = view.FindViewById<ThemeTextView>(Resource.Id.tvServices);
            tvServices.Type = LabelType.Subtitle;
            tvServices.Text = Labels.menu_categories;

            ThemeHelper.SetViewColors(mActivity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

            LoadingButton btnBookAppointment = view.FindViewById<LoadingButton>(Resource.Id.btnBook);
            btnBookAppointment.Text = Labels.appt_bookApptBtn.ToLower();
            btnBookAppointment.IsPrimary = true;
            // Opens a separate wizard that starts in the service-appointment state.
            btnBookAppointment.Click += (s, e) =>
            {
                var state = new WizardBundle();
                state.State = SharedCore.Enums.AWStates.CreateServiceAppointment;
                AWHelper.OpenWizard(mActivity, state);
            };

            // In wizard mode the wizard provides navigation, so the fragment's own toolbar and
            // book button are hidden.
            if (AWController != null)
            {
                toolbar.Visibility = ViewStates.Gone;
                btnBookAppointment.Visibility = ViewStates.Gone;
            }

            lvCategories = view.FindViewById<ListView>(Resource.Id.listview);
            lvCategories.ItemClick += ClickCategory;

            var srlRefreshCategories = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefreshCategories);
            // Downloads services and then packages, in that order, then rebuilds the list and the
            // spinner on the UI thread. The refresh indicator is cleared once that UI work is
            // posted.
            srlRefreshCategories.Refresh += async (a, b) => {
                await DataHelper.DownloadServices(BookItApp.Auth);
                await DataHelper.DownloadPackages(BookItApp.Auth);
                if (mActivity != null)
                {
                    mActivity.RunOnUiThread(() => {
                        SetAdapterData();
                        SetupLocationSpinner(view);
                    });
                }
                srlRefreshCategories.Refreshing = false;
            };

            //Package
            if (AWController != null)
            {
                // When the wizard is adding services to an existing request, the list is locked to
                // that request's store location and the spinner is never set up.
                if (AWController.mAddMultiServiceDelegate != null)
                {
                    if (AWController.mAddMultiServiceDelegate.OriginalRequestStoreLocation != null)
                    {
                        mSelectedLocation = new APPCompanyLocation(AWController.mAddMultiServiceDelegate.OriginalRequestStoreLocation);
                        mAllowChangeLocation = false;
                    }      
                }
            }

            // SetupLocationSpinner is not awaited, so SetAdapterData starts at once with the
            // location known so far; if the spinner then restores a saved branch, it starts a
            // second fill.
            SetupLocationSpinner(view);
            SetAdapterData();

            // Hides the book button outside wizard mode too when the company does not allow client
            // booking.
            if (!BookItApp.CurrentCompany.AllowClientBooking)
            {
                btnBookAppointment.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// In wizard mode it stores the category id, clears any preselected service list and
        /// advances. Otherwise it asks the home activity for the packages page (package or
        /// membership category, with the branch id, 0 for all) or the services page.
        /// </summary>
        private void ClickCategory(object sender, AdapterView.ItemClickEventArgs e)
        {
            // pretty things up
            e.View.ShowSelectedView(false);

            var cat = mAdapter.GetCategory(e.Position);
            mSelectedItem = cat;

            if(AWController != null)
            {
                AWController.mCategoryId = cat.Id;
                AWController.mPreSelectedServicesList = null;
                AWController.GoNext();
            }
            else
            {
                var home = (HomeActivity)mActivity;
                var bundle = new Bundle();
                if (cat.IsPackageCategory)
                {
                    bundle.PutLong("locationId", mSelectedLocation != null ? mSelectedLocation.LocationId : 0);
                    bundle.PutString("packageType", PackageTypes.Package);
                    home.SetCurrentPage(HomeActivity.Pages.Packages, bundle);
                }
                else if (cat.IsMembershipCategory)
                {
                    bundle.PutLong("locationId", mSelectedLocation != null ? mSelectedLocation.LocationId : 0);
                    bundle.PutString("packageType", PackageTypes.Membership);
                    home.SetCurrentPage(HomeActivity.Pages.Packages, bundle);
                }
                else
                {
                    // Category id 0 is sent as a fromFavorites flag instead of a categoryId.
                    if (cat.Id == 0)
                    {
                        bundle.PutString("fromFavorites", "true");
                    }
                    else
                    {
                        bundle.PutString("categoryId", cat.Id.ToString());
                    }
                    home.SetCurrentPage(HomeActivity.Pages.Services, bundle);
                }
            }
        }

        #region Downloading data
        /// <summary>
        /// If services or packages are stale, downloads them in the background behind a loading
        /// dialog and refills. Otherwise, after the first resume, re-applies the stored location id
        /// to the spinner and the list.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            if (DataHelper.ShouldUpdateArea(Models.Enums.BIAppAreas.Services, BookItApp.Auth) || DataHelper.ShouldUpdateArea(Models.Enums.BIAppAreas.Packages, BookItApp.Auth))
            {
                ProgressDialog progress = new ProgressDialog(mActivity);
                progress = StaticHelper.GetLoadingDialog(mActivity);

                // Each area is checked again on the worker, and services are awaited before
                // packages.
                System.Threading.ThreadPool.QueueUserWorkItem(async o => {
                    if (DataHelper.ShouldUpdateArea(Models.Enums.BIAppAreas.Services, BookItApp.Auth))
                    {
                        await DataHelper.DownloadServices(BookItApp.Auth);
                    }

                    if (DataHelper.ShouldUpdateArea(Models.Enums.BIAppAreas.Packages, BookItApp.Auth))
                    {
                        await DataHelper.DownloadPackages(BookItApp.Auth);
                    }

                    mActivity.RunOnUiThread(() => 
                    {
                        SetAdapterData();
                        progress.Dismiss();
                    });
                });  
            }
            else if(mInitLoadDone && mAdapter != null)
            {
                if(Locations != null)
                {
                    if(Locations.Count > 0)
                    {
                        // Example: stored id 7 at position 3 selects row 3 and refills for branch
                        // 7. Stored id 0 matches the all row, which is selected but not refilled.
                        // An id not in the list changes nothing.
                        int Index = Locations.FindIndex(x => x.LocationId == StaticPreferences.GetServiceLocationId(mActivity));
                        if(Index > -1)
                        {
                            spnServiceLocations.SetSelection(Index);
                            mSelectedLocation = Locations[Index];

                            if(Locations[Index].LocationId > 0)
                            {
                                SetAdapterData();
                            }

                        }
                    }
                    else
                    {
                        // With no location rows, refills using the current selection.
                        SetAdapterData();
                    }
                }
                else
                {
                    SetAdapterData();
                }
            }

            // Set on every resume, so only the first resume skips the re-select branch.
            mInitLoadDone = true;

        }

        /// <summary>
        /// Rebuilds the spinner on a worker thread when the page is shown again; skipped until
        /// OnCreateView has stored the layout.
        /// </summary>
        public override void OnResumeFragment()
        {
            base.OnResumeFragment();

            if (layout != null)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(async state => {
                    await SetupLocationSpinner(layout);
                });
            }
        }
        #endregion

        /// <summary>
        /// Fetches company locations and, on the UI thread, shows the spinner only when there are
        /// at least two. Rows are sorted by name with an all-locations row (id 0) put first. A null
        /// or single-entry result hides the spinner.
        /// </summary>
        public async Task SetupLocationSpinner(View view)
        {
            if (!mAllowChangeLocation)
            {
                return;
            }

            spnServiceLocations = view.FindViewById<Spinner>(Resource.Id.lvServiceLocations);

            var companyLocations = await DataHelper.GetCompanyLocations(BookItApp.Auth);

            mActivity.RunOnUiThread(() =>
            {
                if (companyLocations != null)
                {
                    if (companyLocations.Count > 1)
                    {
                        spnServiceLocations.Visibility = ViewStates.Visible;
                        
                        Locations = companyLocations.OrderBy(x => x.LocationName).ToList();
                        APPCompanyLocation AllLocationRow = new APPCompanyLocation()
                        {
                            LocationId = 0,
                            LocationName = Labels.common_allLocations
                        };
                        Locations.Insert(0, AllLocationRow);

                        List<string> spinnerArray = Locations.Select(x => x.LocationName).ToList();
                        var adapter = new ArrayAdapter<string>(mActivity, Resource.Layout.simple_spinner_item, spinnerArray);

                        spnServiceLocations.Adapter = adapter;
                        spnServiceLocations.ItemSelected += SpnServiceLocations_ItemSelected;

                        // Restores the saved branch. Only a real branch (id above 0) is selected,
                        // with animation, and refilled; the all row already sits at position 0.
                        int Index = Locations.FindIndex(x => x.LocationId == StaticPreferences.GetServiceLocationId(mActivity));
                        if (Index > -1)
                        {
                            mSelectedLocation = Locations[Index];

                            if (Locations[Index].LocationId > 0)
                            {
                                mActivity.RunOnUiThread(() =>
                                {
                                    adapter.NotifyDataSetChanged();
                                    spnServiceLocations.SetSelection(Index, true);
                                    SetAdapterData();
                                });
                            }

                        }


                    }
                    else
                    {
                        spnServiceLocations.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    spnServiceLocations.Visibility = ViewStates.Gone;
                }
            });
        }

        /// <summary>
        /// Saves the chosen branch id so OnResume and later spinner setups select it again, then
        /// refills the list for it.
        /// </summary>
        private void SpnServiceLocations_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var Sp = (Spinner)sender;
            mSelectedLocation = Locations[e.Position];

            StaticPreferences.SetServiceLocationId(mActivity, mSelectedLocation.LocationId);

            SetAdapterData();
        }

        /// <summary>
        /// Copies the last tapped category into the wizard request; does nothing until both a
        /// request and a tap exist.
        /// </summary>
        public override async Task GetNextData()
        {
            if (AWRequestItem != null && mSelectedItem != null)
            {
                // update the request object with the selected category
                this.AWRequestItem.CategoryId = mSelectedItem.Id;
            }
        }

        // returns if this page should be shown to the user
        public override bool ShouldShowPage()
        {
            // Shown only when the page is not in the controller's skip set and no single service
            // or service list was preselected; AWController must be non-null here.
            bool bReturn = false;
            // they have not choosen any services. To make it easeier on the users 
            // the controller will bypass this page and send them directly to the
            // services page.
            if (!AWController.mSkipPages.Contains(this.GetType()) && AWController.mPreSelectedService == null && AWController.mPreSelectedServicesList == null)
            {
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// The adapter is built on the first call and refilled on later ones, one at a time,
        /// always for the current branch (0 meaning all). Attaching it and calling
        /// NotifyDataSetChanged must happen on the UI thread.
        /// </summary>
        public void SetAdapterData()
        {
            ProgressDialog progress = new ProgressDialog(mActivity);
            progress = StaticHelper.GetLoadingDialog(mActivity);

            System.Threading.ThreadPool.QueueUserWorkItem(async state => {
                // One fill runs at a time, so calls close together build a single adapter and the
                // last one reads the branch chosen last.
                await mAdapterLock.WaitAsync();
                if (mAdapter == null)
                {
                    // Arguments are the branch id (0 for all) and three flags, the second of which
                    // is true only outside wizard mode.
                    mAdapter = new CategoryAdapter(mActivity, mSelectedLocation != null ? mSelectedLocation.LocationId : 0, true, AWController == null, false);
                }
                else
                {
                    await mAdapter.SetData(mSelectedLocation != null ? mSelectedLocation.LocationId : 0, true, AWController == null, false);
                }
                mAdapterLock.Release();

                // The adapter is assigned to the list here, on the UI thread, because creation
                // runs on a worker; it is reassigned and notified after every fill.
                mActivity?.RunOnUiThread(() => {
                    lvCategories.Adapter = mAdapter;
                    mAdapter.NotifyDataSetChanged();
                });

                // Dismisses the loading dialog that this call opened, so each call closes its own
                // dialog.
                mActivity.RunOnUiThread(() => {
                    progress.Dismiss();
                });
            });
        }
    }
}
