/*
 * Lists a company's services, either as a page of the booking wizard (when built with a
 * WizardActivity, which becomes AWController) or as a standalone page hosted by HomeActivity. In
 * wizard mode GetPrereqData fills mServices before the view is used: from the controller's
 * preselected list, or from local stores filtered by category and saved location, or the user's
 * favourites. Outside the wizard mServices stays null and the adapter loads by location and
 * category on its own. SetAdapterData rebuilds the ServiceAdapter from mServices,
 * mSelectedLocation and mDisableServiceIds after each download, spinner setup and resume. The
 * spinner's Locations list and mSelectedLocation are shared by SetupLocationSpinner, the
 * ItemSelected handler and both click paths, which carry the chosen location onward.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using BookItCore.AppLocalization;
using Newtonsoft.Json;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using SharedCore.WebServices;
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.DataServices.Implementation;
using App = Android.App.Application;

namespace TelleLio.AndroidNS.fragments
{
    public class ServicesFragment : AWFragment
    {
        /// <summary>
        /// Replaced on every SetAdapterData call; the click and spinner handlers always work on the
        /// current instance.
        /// </summary>
        private ServiceAdapter mAdapter;
        private ListView lvServices;
        /// <summary>
        /// Null outside the wizard, which makes SetAdapterData ask the adapter to load services
        /// itself; GetPrereqData sets it to a list, possibly empty, in wizard mode.
        /// </summary>
        private List<APPService> mServices;
        private Spinner spnLocations;
        /// <summary>
        /// LocationId 0 is the synthetic "all locations" entry; only IDs above 0 are passed on as a
        /// preselected booking location.
        /// </summary>
        private APPCompanyLocation mSelectedLocation;

        Activity mActivity;
        View layout;
        ViewGroup mParentContainer;

        long mCategoryId;

        /// <summary>
        /// Stays false through the first OnResume, so the resume that follows OnViewCreated does
        /// not rebuild the adapter a second time.
        /// </summary>
        bool mInitLoadDone;
        /// <summary>
        /// Set when a tapped service's details arrive; GetNextData reuses it instead of sending a
        /// second request.
        /// </summary>
        private BIService mDownloadedService;
        private APPService mSelectedItem;

        public ServicesFragment() : base() {}
        /// <summary>
        /// The wizard overload stores the controller and sets the wizard title; the parameterless
        /// one leaves both to the base class.
        /// </summary>
        public ServicesFragment(WizardActivity pInstanceActivity) : base(pInstanceActivity)
        {
            AWController = pInstanceActivity;
            this.WizardTitle = Labels.appt_wizard_chooseService;
        }

        /// <summary>
        /// Sorted company locations with the "all locations" entry at index 0, so a spinner
        /// position indexes it directly.
        /// </summary>
        private List<APPCompanyLocation> Locations;
        /// <summary>
        /// IDs of services that cannot be picked; filled only when the company forbids client
        /// overlap.
        /// </summary>
        List<Int64> mDisableServiceIds;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Cached because GetPrereqData and the background callbacks need an activity for
            // RunOnUiThread.
            mActivity = this.Activity;
            // The category that CategoriesFragment opened this page with (none: the favourites).
            long.TryParse(Arguments?.GetString("categoryId"), out mCategoryId);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The shown view is kept in layout, so later spinner refreshes from OnResumeFragment
            // and pull-to-refresh work on it.
            layout = inflater.Inflate(Resource.Layout.fragment_services, container, false);
            // Kept alongside layout, although nothing below reads it.
            mParentContainer = container;
            return layout;
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            ThemeHelper.SetCustomFont(view.FindViewById<ViewGroup>(Resource.Id.clRoot), mActivity);
            
            // The toolbar is installed as the support action bar, with its own title cleared so
            // that only the themed title view shows.
            AppCompatActivity act = (AppCompatActivity)this.Activity;
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;
            
            AndroidX.AppCompat.Widget.Toolbar actionBarToolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.my_toolbar);
            act.SetSupportActionBar(actionBarToolbar);
            actionBarToolbar.Title = "";
            ThemeTextView txtTitle = view.FindViewById<ThemeTextView>(Resource.Id.toolbar_title);
            txtTitle.Type = LabelType.Subtitle;
            txtTitle.Text = Labels.menu_services;
            ThemeHelper.SetViewColors(this.Activity, theme.NavBarColor, theme.NavBarTextColor, actionBarToolbar, false);

            spnLocations = view.FindViewById<Spinner>(Resource.Id.spnLocations);
            spnLocations.ItemSelected += SpnServiceLocations_ItemSelected;
            LoadingButton btnSelectCategory = view.FindViewById<LoadingButton>(Resource.Id.btnSelectCategory);
            btnSelectCategory.Text = Labels.appt_bookApptBtn.ToLower();
            btnSelectCategory.IsPrimary = true;
            // Starts a fresh wizard for the page's category; CategoriesFragment is skipped because
            // the category is already known, and a location is passed only when a real one is
            // chosen, not "all locations".
            btnSelectCategory.Click += (s, e) =>
            {
                WizardBundle bundle = new WizardBundle()
                {
                    State = AWStates.CreateServiceAppointment,
                    CategoryId = mCategoryId,
                    SkipPages = new List<Type>() { typeof(CategoriesFragment) }
                };

                if(mSelectedLocation != null && mSelectedLocation.LocationId > 0)
                {
                    bundle.PreSelectedBookingLocation = mSelectedLocation;
                }

                AWHelper.OpenWizard(mActivity, bundle);
            };
            // Inside a wizard the toolbar and booking button are hidden, so tapping a service is
            // the only way forward.
            if(AWController != null)
            {
                actionBarToolbar.Visibility = ViewStates.Gone;
                btnSelectCategory.Visibility = ViewStates.Gone;
            }

            lvServices = view.FindViewById<ListView>(Resource.Id.lvCategories);
            lvServices.ItemClick += ClickService;

            var srlRefreshServices = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefreshServices);
            // The swipe indicator is turned off at once and the progress dialog shows instead;
            // after the download the adapter is rebuilt and the spinner reloaded on a pool task,
            // because SetupLocationSpinner awaits the locations before posting its view work.
            srlRefreshServices.Refresh += async (sender, e) => {
                srlRefreshServices.Refreshing = false;

                ProgressDialog progress = new ProgressDialog(mActivity);
                progress = StaticHelper.GetLoadingDialog(mActivity);
                progress.Show();

                await Task.Run(async () => {
                    await DataHelper.DownloadServices(BookItApp.Auth);
                    mActivity.RunOnUiThread(() => {
                        SetAdapterData();
                        if(layout != null)
                        {
                            Task.Run(async () => {
                                await SetupLocationSpinner(layout);
                            });
                        }
                        progress.Dismiss();
                    });
                });
            };

            // Not awaited; it finishes later and, when filtering applies, calls SetAdapterData
            // again itself.
            SetupLocationSpinner(view);
            
            // Only the standalone page downloads on first view, and only while nothing is loaded
            // yet; wizard pages already got mServices from GetPrereqData.
            if (AWController == null && mServices == null)
            {
                ProgressDialog progress = new ProgressDialog(mActivity);
                progress = StaticHelper.GetLoadingDialog(mActivity);
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    await DataHelper.DownloadServices(BookItApp.Auth);
                    mActivity.RunOnUiThread(() => {
                        SetAdapterData();
                        progress.Dismiss();
                    });
                });
            }

            // Binds an adapter straight away with whatever is present, so the list appears before
            // any download ends.
            SetAdapterData();

            if(!BookItApp.CurrentCompany.AllowClientBooking)
            {
                btnSelectCategory.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// When adding a service to an existing request, that request's store location becomes the
        /// selection, and SetupLocationSpinner then prefers it over the saved preference.
        /// </summary>
        void GetLocationFromMultiServiceDelegate()
        {
            if (AWController != null && AWController.mAddMultiServiceDelegate != null &&
                AWController.mAddMultiServiceDelegate.OriginalRequestStoreLocation != null)
            {
                mSelectedLocation = new APPCompanyLocation(AWController.mAddMultiServiceDelegate.OriginalRequestStoreLocation);
            }
        }

        /// <summary>
        /// Taps on services whose IDs are in mDisableServiceIds are ignored. In the wizard the full
        /// service is fetched first; outside it the list item itself is handed to HomeActivity.
        /// </summary>
        void ClickService(object sender, AdapterView.ItemClickEventArgs e)
        {
            bool canSelect = true;
            var item = mAdapter.GetService(e.Position);

            if(mDisableServiceIds != null && mDisableServiceIds.Count > 0 && mDisableServiceIds.Contains(item.ServiceId))
            {
                canSelect = false;
            }
                
            if (canSelect)
            {
                e.View.ShowSelectedView(false);
                mSelectedItem = item;
                if (AWController != null)
                {
                    // Cleared first so that GetNextData cannot reuse the previous service if this
                    // download fails.
                    this.mDownloadedService = null;

                    ProgressDialog progress = new ProgressDialog(mActivity);
                    progress = StaticHelper.GetLoadingDialog(mActivity);
                    ThreadPool.QueueUserWorkItem(async state => {
                        DateTime? availableDateForService = null;
                        long? locationId = null;
                        // Only when adding to an existing appointment is the lookup limited to
                        // that appointment's date and store location; otherwise both stay null.
                        if(AWController != null && AWController.mState == AWStates.CreateAddServiceAppointment && AWController.mAddMultiServiceDelegate != null)
                        {
                            availableDateForService = AWController.mAddMultiServiceDelegate.OriginalRequestAppointmentDate;

                            if(AWController.mAddMultiServiceDelegate.OriginalRequestStoreLocation != null)
                            {
                                locationId = AWController.mAddMultiServiceDelegate.OriginalRequestStoreLocation.LocationId;
                            }
                        }

                        var service = await DataHelper.GetService(BookItApp.Auth, item.ServiceId, availableDateForService, locationId);
                        mActivity.RunOnUiThread(() =>
                        {
                            if(service != null)
                            {
                                mDownloadedService = service;
                                // The wizard advances only through this callback, after
                                // TryBookingService has accepted the service.
                                AWHelper.TryBookingService(service, mActivity, () =>
                                {
                                    ContinueWizardWithService(service);
                                }, false);
                            }
                            else
                            {
                                // A null service is treated as a connection failure; nothing is
                                // selected for GetNextData to reuse.
                                mActivity.ToastMessage(Labels.common_connectionError, ToastMessageStatus.Error, ToastLength.Short);
                            }

                            progress.Dismiss();
                        });
                    });
                }
                else
                {
                    var homeAct = (HomeActivity)this.mActivity;
                    Bundle serviceBundle = new Bundle();

                    // The service travels as JSON, and the location as an ID where 0 means all
                    // locations.
                    var serviceString = JsonConvert.SerializeObject(item);
                    serviceBundle.PutString("service", serviceString);
                    serviceBundle.PutLong("locationId", this.mSelectedLocation != null ? this.mSelectedLocation.LocationId : 0);

                    homeAct.SetCurrentPage((int)HomeActivity.AppointmentWizardView.Services, serviceBundle);
                }
            }
        }

        /// <summary>
        /// The service and a new request item are stored on the controller before GoNext, so the
        /// next page finds them already set.
        /// </summary>
        public void ContinueWizardWithService(BIService pService)
        {
            AWController.mService = pService;
            AWController.mRequestItem = new APPAppointmentItem(pService);

            if(mSelectedLocation != null && mSelectedLocation.LocationId > 0)
            {
                AWController.mPreSelectedBookingLocation = this.mSelectedLocation;
            }

            AWController.GoNext();
        }
        
        /// <summary>
        /// ShouldUpdateArea decides whether the cached services are stale; if so they are
        /// downloaded again and the list is rebuilt.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            if(DataHelper.ShouldUpdateArea(BIAppAreas.Services, BookItApp.Auth))
            {
                ProgressDialog progress = new ProgressDialog(mActivity);
                progress = StaticHelper.GetLoadingDialog(mActivity);
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    await DataHelper.DownloadServices(BookItApp.Auth);
                    mActivity.RunOnUiThread(() => { 
                        SetAdapterData();
                        progress.Dismiss();
                    });
                });
            }
            else
            {
                // Without a download, later resumes still rebuild the list so changes such as
                // favourites show; the first resume skips this because OnViewCreated just did it.
                if(mInitLoadDone && mAdapter != null)
                {
                    SetAdapterData();
                }
            }
            mInitLoadDone = true;
        }

        /// <summary>
        /// Each time the wizard shows this page again, the location spinner is reloaded on a pool
        /// thread from the saved layout.
        /// </summary>
        public override void OnResumeFragment()
        {
            base.OnResumeFragment();

            if(layout != null)
            {
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    await SetupLocationSpinner(layout);
                });
            }
        }

        /// <summary>
        /// Fetches the locations on the calling thread, then does every view change on the UI
        /// thread. When the wizard has preselected services, no filtering applies: the spinner is
        /// hidden and the list is left as it is. The spinner only appears for two or more
        /// locations. Example: West (ID 7), East, North sort as East, North, West after "all
        /// locations", so West sits at index 3.
        /// </summary>
        public async Task SetupLocationSpinner(View view)
        {
            var companyLocations = await SharedCore.Helpers.DataHelper.GetCompanyLocations(BookItApp.Auth);

            if(mActivity != null)
            {
                bool filterByLocAndCategory = true;
                if(AWController != null && AWController.mPreSelectedServicesList != null && AWController.mPreSelectedServicesList.Count > 0)
                {
                    filterByLocAndCategory = false;
                }
                mActivity.RunOnUiThread(() => {
                    if (filterByLocAndCategory)
                    {
                        if (companyLocations != null)
                        {
                            if (companyLocations.Count > 1)
                            {
                                spnLocations.Visibility = ViewStates.Visible;

                                Locations = companyLocations.OrderBy(x => x.LocationName).ToList();
                                var loc = new APPCompanyLocation()
                                {
                                    LocationId = 0,
                                    LocationName = Labels.common_allLocations
                                };
                                this.Locations.Insert(0, loc);

                                var spinnerList = this.Locations.Select(x => x.LocationName).ToList();

                                var adapter = new ArrayAdapter<string>(mActivity, Resource.Layout.support_simple_spinner_dropdown_item, spinnerList);
                                spnLocations.Adapter = adapter;

                                // The saved preference is the default; when adding to a
                                // multi-service request, the location taken from the original
                                // request wins.
                                long id = StaticPreferences.GetServiceLocationId(mActivity);
                                if(AWController != null && mSelectedLocation != null && AWController.mAddMultiServiceDelegate != null)
                                {
                                    id = mSelectedLocation.LocationId;
                                }

                                // Example: a saved ID of 7 finds West at index 3, which becomes
                                // mSelectedLocation, and the spinner is moved there, which
                                // normally raises ItemSelected. ID 0 matches the "all locations"
                                // entry at index 0, where the spinner already sits, so no
                                // selection call is made.
                                var index = this.Locations.FindIndex(x => x.LocationId == id);
                                if(index > -1)
                                {
                                    mSelectedLocation = this.Locations[index];

                                    if(this.Locations[index].LocationId > 0) {
                                        adapter.NotifyDataSetChanged();
                                        spnLocations.SetSelection(index, true);
                                        var selectedLocationId = spnLocations.SelectedItemId;
                                    }
                                }
                            }
                            else
                            {
                                // With a single location there is no choice to offer;
                                // mSelectedLocation keeps whatever it held.
                                spnLocations.Visibility = ViewStates.Gone;
                            }
                        }
                        else
                        {
                            spnLocations.Visibility = ViewStates.Gone;
                        }

                        SetAdapterData();
                    }
                    else
                    {
                        this.spnLocations.Visibility = ViewStates.Gone;
                    }

                });
            }
        }
        /// <summary>
        /// Takes the wizard's category when it has one, saves the chosen location so later spinner
        /// setups and GetPrereqData start from it, and reloads the current adapter for that
        /// location and category. Picking "all locations" saves 0, which GetPrereqData treats as no
        /// location filter.
        /// </summary>
        private void SpnServiceLocations_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if(AWController != null && AWController.mCategoryId > 0)
            {
                mCategoryId = AWController.mCategoryId;
            }

            var spinner = (Spinner)sender;
            this.mSelectedLocation = this.Locations[e.Position];

            StaticPreferences.SetServiceLocationId(mActivity, mSelectedLocation.LocationId);

            ProgressDialog progress = new ProgressDialog(mActivity);
            progress = StaticHelper.GetLoadingDialog(mActivity);
            ThreadPool.QueueUserWorkItem(async state => {
                await mAdapter.GetByLocationAndCategory(mSelectedLocation.LocationId, mCategoryId);
                mActivity.RunOnUiThread(() =>
                {
                    mAdapter.NotifyDataSetChanged();
                    progress.Dismiss();
                });
            });
        }

        /// <summary>
        /// Disabled IDs are the services already in the request, used only when the company's
        /// NoClientOverlap flag is set and the wizard is adding to a multi-service request. A new
        /// adapter is built each time with location 0 when none is chosen.
        /// </summary>
        public void SetAdapterData()
        {
            mDisableServiceIds = null;
            if(BookItApp.CurrentCompany.NoClientOverlap)
            {
                if (AWController != null && AWController.mAddMultiServiceDelegate != null)
                {
                    mDisableServiceIds = AWController.mAddMultiServiceDelegate.AllRequestServiceIds;
                }
            }
            
            mAdapter = new ServiceAdapter(mActivity, mServices, (mSelectedLocation != null ? mSelectedLocation.LocationId : 0), mDisableServiceIds);
            // Outside the wizard there is no mServices: the page lists the category (or favourites) it was opened with.
            var adapter = mAdapter;
            if (mServices == null)
            {
                // The local copy makes the continuation refresh the adapter that did the loading,
                // even if mAdapter has been replaced by then.
                adapter.GetByLocationAndCategory(mSelectedLocation != null ? mSelectedLocation.LocationId : 0, mCategoryId).ContinueWith(t => mActivity?.RunOnUiThread(() => adapter.NotifyDataSetChanged()));
            }
            // Binding is posted to the UI thread, so callers on pool threads can use this method
            // too.
            if(mActivity != null)
            {
                mActivity.RunOnUiThread(() =>
                {
                    lvServices.Adapter = mAdapter;
                    mAdapter.NotifyDataSetChanged();
                });
            }
        }

        /// <summary>
        /// Runs with AWController set and prepares the list before the page shows. A local auth is
        /// built from the package name. The category comes from the controller first, then from the
        /// request item, and with neither the user's favourites are listed. Example: controller
        /// category 0 and request CategoryId 12 keep services whose ServiceCategoryId is 12, each
        /// marked IsFavorite if the user favours it.
        /// </summary>
        public override async Task GetPrereqData()
        {
            BookItApp.Auth = new SharedCore.AuthServices.LocalAuth(AWController.ApplicationContext.PackageName);
            mActivity = AWController;

            GetLocationFromMultiServiceDelegate();

            if (AWController.mPreSelectedServicesList != null)
            {
                mServices = AWController.mPreSelectedServicesList;
            }
            else
            {
                // An empty list, not null, so SetAdapterData does not ask the adapter to load
                // services itself; it stays empty when there is no request item.
                mServices = new List<APPService>();
                if (AWRequestItem != null)
                {
                    APPServiceService svc = await APPServiceService.NewService();
                    APPUserService svcu = await APPUserService.NewService();

                    if (AWController.mCategoryId > 0)
                    {
                        var user = await svcu.GetWithChildren(BookItApp.Auth.UserId, true);
                        var allServices = await svc.GetAllWithChildren(x => x.CompanyId == BookItApp.Auth.CompanyId, true);
                        this.mServices = allServices
                            .Where(x => x.ServiceCategoryId == AWController.mCategoryId)
                            .Select(c => {
                                c.IsFavorite = user.FavoriteServices.Any(x => x.ServiceId == c.ServiceId);
                                return c;
                            }).ToList();

                        // A saved location above 0 narrows the category list to services offered
                        // there; the favourites branch below is not narrowed.
                        var location = StaticPreferences.GetServiceLocationId(mActivity);
                        if (location > 0)
                        {
                            this.mServices = mServices.Where(x => x.Locations.Any(l => l.LocationId == location)).ToList();
                        }
                    }
                    else if (AWRequestItem.CategoryId > 0)
                    {
                        var user = await svcu.GetWithChildren(BookItApp.Auth.UserId, true);
                        var allServices = await svc.GetAllWithChildren(x => x.CompanyId == BookItApp.Auth.CompanyId, true);
                        this.mServices = allServices
                            .Where(x => x.ServiceCategoryId == AWRequestItem.CategoryId)
                            .Select(c => {
                                c.IsFavorite = user.FavoriteServices.Any(x => x.ServiceId == c.ServiceId);
                                return c;
                            }).ToList();

                        var location = StaticPreferences.GetServiceLocationId(mActivity);
                        if (location > 0)
                        {
                            this.mServices = mServices.Where(x => x.Locations.Any(l => l.LocationId == location)).ToList();
                        }
                    }
                    else
                    {
                        var user = await svcu.GetWithChildren(BookItApp.Auth.UserId, true);

                        var allServices = await svc.GetAllWithChildren(x => x.CompanyId == BookItApp.Auth.CompanyId, true);
                        this.mServices = allServices
                            .Where(x => user.FavoriteServices.Any(s => x.ServiceId == s.ServiceId))
                            .Select(c => {
                                c.IsFavorite = true;
                                return c;
                            }).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Acts only after a service was tapped. It reuses the details from ClickService, or
        /// fetches them with the same date and location rule, taking the first returned service on
        /// success. A found service is copied into the request and controller before
        /// PreAssignRequestProperties; otherwise the user sees an unavailable alert.
        /// </summary>
        public override async Task GetNextData()
        {
            if (AWRequestItem != null && mAdapter != null && mSelectedItem != null)
            {
                BIService service = null;

                if(mDownloadedService != null)
                {
                    service = mDownloadedService;
                }
                else
                {
                    DateTime? availableDateForService = null;
                    long? locationId = null;
                    if (AWController != null && AWController.mState == AWStates.CreateAddServiceAppointment && AWController.mAddMultiServiceDelegate != null)
                    {
                        availableDateForService = AWController.mAddMultiServiceDelegate.OriginalRequestAppointmentDate;

                        if (AWController.mAddMultiServiceDelegate.OriginalRequestStoreLocation != null)
                        {
                            locationId = AWController.mAddMultiServiceDelegate.OriginalRequestStoreLocation.LocationId;
                        }
                    }

                    BIServiceReturn svcReturn = await WebHandler.Instance.GetService(BookItApp.Auth, mSelectedItem.ServiceId, null, availableDateForService, locationId);
                    if (svcReturn != null && svcReturn.Success && svcReturn.Services.Count > 0)
                    {
                        service = svcReturn.Services.First();
                    }
                }
                
                if (service != null)
                {
                    AWRequestItem.ServiceId = service.ServiceId;
                    AWRequestItem.ServiceName = service.ServiceName;
                    AWController.mService = service;
                    AWController.PreAssignRequestProperties();
                }
                else
                {
                    mActivity.RunOnUiThread(() => {
                        mActivity.Alert(Labels.common_unavailable, Messages.svc_serviceUnavailable);
                    });
                }
            }
        }

        /// <summary>
        /// The page is skipped when its type is in the controller's skip list or a single service
        /// is already preselected; the booking button above skips CategoriesFragment, so this page
        /// still shows then.
        /// </summary>
        public override bool ShouldShowPage()
        {
            bool showPage = false;
            if (!AWController.mSkipPages.Contains(this.GetType()) && AWController.mPreSelectedService == null)
            {
                showPage = true;
            }
            return showPage;
        }
    }
}
