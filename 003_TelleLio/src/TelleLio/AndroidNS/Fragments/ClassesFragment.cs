/*
 * Shows the classes offered at one company location for one calendar month: a calendar marks the
 * days that have classes, and a list that slides over it shows the classes. After the views are
 * set up, SetupLocationSpinner builds the location list on a background thread and starts
 * DownloadClasses on the UI thread. DownloadClasses fetches the calendar's current month for
 * mSelectedLocationId, marks the available days and selects the first one, and the calendar's
 * SelectedDate callback rebuilds the list adapter through RefreshData. mAllClasses,
 * mSelectedLocationId and mSelectedDate are written from thread-pool work and read on the UI
 * thread. When mRedeemableClassDelegate is set, the fragment only offers classes from a purchased
 * package, and tapping a class returns it to the calling activity.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Android.Widget;
using Android.Graphics;
using System.Linq;
using Android.Views.Animations;
using Android.Content;
using Android.App;
using Newtonsoft.Json;
using Android.Graphics.Drawables;
using TelleLio.AndroidNS.Animations;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Models;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;
using SharedCore.WebServices;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// Implements ICalendarChangeActionDelegate so that month taps and date picks in acvCalendar
    /// come back to this fragment, which then starts downloads or filters the list.
    /// </summary>
    public class ClassesFragment : AndroidX.Fragment.App.Fragment, ICalendarChangeActionDelegate
    {
        private ClassesAdapter mAdapter;
        private Spinner spnServiceLocations;
        private AppointmentCalendarView acvCalendar;
        private LinearLayout llFloatingView;
        private ListView lvClasses;
        private ImageView ivToggleView;
        private ThemeTextView tvFloatingViewTitle;
        private List<DateTime> mLoadedMonths = new List<DateTime>();
        private Activity mActivity;
        private View layout;
        private ViewGroup mParentContainer;

        /// <summary>
        /// Stays null until the calendar reports a date. RefreshData passes it to the adapter, and
        /// SelectedCalendarDate uses it to pick the date message or the location message.
        /// </summary>
        public DateTime? mSelectedDate;
        /// <summary>
        /// Holds the classes of the downloaded month for the selected location. It is null before
        /// the first download finishes and whenever DataHelper returns null; in that case
        /// RefreshData and SelectedCalendarDate pan the list down instead of building an adapter.
        /// </summary>
        private List<APPClassSchedule> mAllClasses;
        /// <summary>
        /// Counts the downloads started, so only the latest one replaces mAllClasses.
        /// </summary>
        private int mDownloadCount;
        private bool mInitAvailabilityLoad = true;
        /// <summary>
        /// Zero means no location is chosen yet, and DownloadClasses then falls back to the user's
        /// home location. A positive value set by the redeem constructor limits
        /// SetupLocationSpinner to that one location.
        /// </summary>
        public long mSelectedLocationId;
        private List<APPCompanyLocation> mLocationsList;
        /// <summary>
        /// When not null, the fragment is in redeem mode: only the package's location is offered,
        /// downloads are cut down to RedeemableClassIds, and a tap returns the class instead of
        /// opening its details.
        /// </summary>
        public SelectRedeemableClassDelegate mRedeemableClassDelegate;

        private bool mViewsInitialized = false;
        /// <summary>
        /// Records which way the floating list was last moved, so IvToggleView_Click knows whether
        /// to pan it up or down next.
        /// </summary>
        private bool mIsListUp;
        private bool mInitLoadDone;
        private ViewMarginAnimation mFloatingViewAnimation;

        public ClassesFragment() : base() { }

        /// <summary>
        /// Copies the package's LocationId here so that SetupLocationSpinner can look up that
        /// single location.
        /// </summary>
        public ClassesFragment(SelectRedeemableClassDelegate pRedeemableDelegate) : base()
        {
            this.mRedeemableClassDelegate = pRedeemableDelegate;
            this.mSelectedLocationId = pRedeemableDelegate.PurchasedPackage.LocationId;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Kept so that thread-pool callbacks can post to the UI thread and reach resources
            // after the work has started.
            mActivity = this.Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            layout = inflater.Inflate(Resource.Layout.fragment_classes, container, false);
            // The container is later handed to the floating list's touch listener.
            mParentContainer = container;
            return layout;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var layoutTheme = TelleLioApp.Theme;

            acvCalendar = view.FindViewById<AppointmentCalendarView>(Resource.Id.cvCalendar);
            acvCalendar.SetChangeDelegate(this);
            llFloatingView = view.FindViewById<LinearLayout>(Resource.Id.llFloatingView);
            lvClasses = view.FindViewById<ListView>(Resource.Id.lvClasses);
            lvClasses.ItemClick += ClickClass;
            tvFloatingViewTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvFloatingViewTitle);
            tvFloatingViewTitle.Text = "";
            ivToggleView = view.FindViewById<ImageView>(Resource.Id.ivToggleView);
            ivToggleView.Clickable = true;
            ivToggleView.Click += IvToggleView_Click;
            // The margin animation is created once and reused by PanListUp and PanListDown, which
            // only change its target before each start.
            var floatingListener = new FloatingListOnTouchListener(mParentContainer);
            llFloatingView.SetOnTouchListener(floatingListener);

            mFloatingViewAnimation = new ViewMarginAnimation(llFloatingView);

            // The calendar starts with no selectable days until the first download fills them in.
            acvCalendar.SetAvailableDates(new List<DateTime>(), false);
            // Runs after every view above has been found, because its UI-thread callback uses
            // acvCalendar, lvClasses and the animation.
            SetupLocationSpinner(view);
            mViewsInitialized = true;
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public void SetupLocationSpinner(View view)
        {
            try
            {
                spnServiceLocations = view.FindViewById<Spinner>(Resource.Id.spnServiceLocations);

                // The user and location lookups await data and network services, so they run on
                // the thread pool, and the results go back through RunOnUiThread.
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    var user = await (await APPUserService.NewService()).GetWithChildren(TelleLioApp.Auth.UserId, true);

                    var allCompanyLocations = await DataHelper.GetCompanyLocations(TelleLioApp.Auth);

                    BIClassLocationReturn ret = new BIClassLocationReturn();

                    mLocationsList = new List<APPCompanyLocation>();
                    // Redeem mode: the package's location is looked up among the company
                    // locations. If no location matches, the list stays empty and the UI shows the
                    // no-classes message.
                    if (this.mSelectedLocationId > 0 && mRedeemableClassDelegate != null)
                    {
                        var loc = allCompanyLocations.Where(z => z.LocationId == this.mSelectedLocationId).FirstOrDefault();
                        if (loc != null)
                        {
                            mLocationsList.Add(loc);
                        }
                    }
                    else
                    {
                        // Outside redeem mode, class locations come from the web service, and each
                        // one takes the Address of the company location with the same LocationId,
                        // or null if none matches. If the call fails, the list stays empty.
                        ret = await WebHandler.Instance.GetClassesLocations(TelleLioApp.Auth);

                        if (ret != null && ret.Success)
                        {
                            foreach (var loc in ret.Locations)
                            {
                                var location = new APPCompanyLocation(loc);
                                var initLoc = allCompanyLocations.Where(z => z.LocationId == loc.LocationId)
                                    .Select(z => z.Address).FirstOrDefault();
                                location.Address = initLoc;

                                mLocationsList.Add(location);
                            }
                        }
                    }

                    // If the fragment had no activity when it was created, none of the UI updates
                    // below run.
                    if (mActivity != null)
                    {
                        mActivity.RunOnUiThread(() =>
                        {
                            if (mLocationsList != null)
                            {
                                // With several locations the spinner is shown and preselects the
                                // location id stored in preferences. If that id is not in the
                                // list, the first location is used without moving the spinner. For
                                // example, a stored id found at index 2 selects row 2 and that
                                // location's id.
                                if (mLocationsList.Count > 1)
                                {
                                    this.spnServiceLocations.Visibility = ViewStates.Visible;

                                    var items = mLocationsList.Select(x => x.LocationName).ToList();
                                    var adapter = new ArrayAdapter<string>(mActivity, Resource.Layout.place_autocomplete_item_layout, items);
                                    spnServiceLocations.Adapter = adapter;

                                    spnServiceLocations.ItemSelected += SpnServiceLocations_ItemSelected;

                                    var selectedClsLoc = StaticPreferences.GetClassLocationId(mActivity);

                                    int indexOfLoc = mLocationsList.FindIndex(x => x.LocationId == selectedClsLoc);
                                    if (indexOfLoc > -1)
                                    {
                                        spnServiceLocations.SetSelection(indexOfLoc);
                                        this.mSelectedLocationId = mLocationsList[indexOfLoc].LocationId;
                                    }
                                    else
                                    {
                                        this.mSelectedLocationId = mLocationsList[0].LocationId;
                                    }

                                    // The download waits on the UI thread, so it runs from the
                                    // thread pool, not inside this UI callback.
                                    ThreadPool.QueueUserWorkItem(async state =>
                                    {
                                        await this.DownloadClasses(()=> {
                                        });
                                    });
                                }
                                else if (mLocationsList.Count == 1)
                                {
                                    // With exactly one location there is nothing to choose, so the
                                    // spinner is hidden, today is selected on the calendar and the
                                    // list is lowered before the download.
                                    this.spnServiceLocations.Visibility = ViewStates.Gone;

                                    this.mSelectedLocationId = mLocationsList[0].LocationId;
                                    acvCalendar.SelectDate(DateTime.Now.Date);
                                    PanListDown();

                                    ThreadPool.QueueUserWorkItem(async state =>
                                    {
                                        await this.DownloadClasses(()=> {
                                        });
                                    });
                                }
                                else
                                {
                                    // With no locations, no download is started; only the
                                    // no-classes message is shown.
                                    this.spnServiceLocations.Visibility = ViewStates.Gone;
                                    lvClasses.ShowEmptyMessage(TelleLioCore.AppLocalization.Messages.class_noClassesAvailable);
                                    PanListDown();
                                }
                            }
                            else
                            {
                                this.spnServiceLocations.Visibility = ViewStates.Gone;
                                PanListDown();
                            }
                        });
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// e.Position indexes mLocationsList directly, because the adapter's items were built from
        /// that list in the same order. The choice is saved so the next SetupLocationSpinner
        /// preselects it, and the new download supersedes any older one through mDownloadCount.
        /// </summary>
        private void SpnServiceLocations_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var spinner = (Spinner)sender;
            this.mSelectedLocationId = mLocationsList[e.Position].LocationId;
            StaticPreferences.SetClassLocationId(mActivity, this.mSelectedLocationId);

            ThreadPool.QueueUserWorkItem(async state =>
            {
                await this.DownloadClasses(()=> {
                });
            });
        }

        /// <summary>
        /// ShowSelectedView highlights the tapped row. A null item from the adapter means nothing
        /// happens.
        /// </summary>
        private void ClickClass(object sender, AdapterView.ItemClickEventArgs e)
        {
            View oldItem = e.View;
            ViewExtensions.ShowSelectedView(oldItem);
            var classItem = this.mAdapter.GetItemFromPosition(e.Position);
            if (classItem != null)
            {
                var selectedItem = e.View;
                ViewExtensions.ShowSelectedView(selectedItem);
                // The chosen class is serialized to JSON under the "data" extra and returned with
                // Result.Ok, which closes the hosting activity.
                if (mRedeemableClassDelegate != null)
                {
                    var data = new Intent();
                    data.PutExtra("data", JsonConvert.SerializeObject(classItem));
                    mActivity.SetResult(Result.Ok, data);
                    mActivity.Finish();
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(async state =>
                    {
                        BIClassReturn ret = null;

                        // A positive ClassScheduleMasterId is enough to identify the class.
                        // Without one, the class is looked up by location, staff, day and start
                        // time.
                        if (classItem.ClassScheduleMasterId > 0)
                        {
                            ret = await WebHandler.Instance.GetClass(TelleLioApp.Auth, classItem.ClassId, classItem.ClassScheduleMasterId);
                        }
                        else
                        {
                            ret = await WebHandler.Instance.GetClass(TelleLioApp.Auth, classItem.ClassId,
                                classItem.LocationId, classItem.StaffId, classItem.Date.Date, classItem.StartTime);
                        }

                        mActivity.RunOnUiThread(() =>
                        {
                            if (ret != null)
                            {
                                if (ret.Success && ret.Classes.Count > 0)
                                {
                                    var bi = ret.Classes.First();

                                    // Picks the schedule on the same day, with the same start time
                                    // of day and the same staff member as the tapped item. If none
                                    // matches, nothing opens and no alert is shown.
                                    var biSchedule =bi.Schedules.Where(x =>
                                    {
                                        if (x.StartTime.Date == classItem.Date.Date)
                                        {
                                            if (x.StartTime.TimeOfDay == classItem.StartTime)
                                            {
                                                return x.StaffId == classItem.StaffId;
                                            }
                                        }
                                        return false;
                                    }).FirstOrDefault();

                                    if (biSchedule != null)
                                    {
                                        var scItem = new APPClassSchedule(bi, biSchedule);
                                        ClassDetailActivity.OpenActivity(mActivity, bi, scItem);
                                    }
                                }
                                else
                                {
                                    // A failed call or an empty class list is reported as a
                                    // connection error, the same as a null reply.
                                    mActivity.Alert(TelleLioCore.AppLocalization.Labels.common_connectionError,
                                  TelleLioCore.AppLocalization.Messages.common_pleaseTryAgainLater);
                                }
                            }
                            else
                            {
                                mActivity.Alert(TelleLioCore.AppLocalization.Labels.common_connectionError,
                                 TelleLioCore.AppLocalization.Messages.common_pleaseTryAgainLater);

                            }
                        });
                    });
                }
            }
        }

        /// <summary>
        /// The toggle moves the list to the opposite of its current position.
        /// </summary>
        private void IvToggleView_Click(object sender, EventArgs e)
        {
            if (this.mIsListUp)
            {
                this.PanListDown();
            }
            else
            {
                this.PanListUp();
            }
        }

        private void PanListUp()
        {
            // Up and down differ only in the second value given to Set: a fixed 100 here, and the
            // calendar height plus 50 in PanListDown. Both use 500.
            mFloatingViewAnimation.Set(null, 100, null, null, 500);
            llFloatingView.StartAnimation(mFloatingViewAnimation);

            // The arrow shows the direction the next tap will move the list, so it points down
            // while the list is up.
            ivToggleView.SetImageDrawable(mActivity.GetDrawable(Resource.Drawable.ic_arrow_down));
            this.mIsListUp = true;
        }

        private void PanListDown()
        {
            // MeasuredHeight is zero before the calendar has been laid out, so an early call gives
            // 50. A calendar measured at 600 gives 650.
            mFloatingViewAnimation.Set(null, acvCalendar.MeasuredHeight + 50, null, null, 500);
            llFloatingView.StartAnimation(mFloatingViewAnimation);

            ivToggleView.SetImageDrawable(mActivity.GetDrawable(Resource.Drawable.ic_arrow_up));
            this.mIsListUp = false;
        }

        /// <summary>
        /// Must run on the UI thread. Passing true disables the calendar, shows the loading text
        /// and swaps in an empty adapter so the previous month's classes disappear while loading.
        /// Passing false hides the message and enables the calendar again.
        /// </summary>
        public void ShowCalendarLoading(bool pShowLoad)
        {
            if (pShowLoad)
            {
                this.acvCalendar.Enabled = false;
                lvClasses.ShowEmptyMessage(TelleLioCore.AppLocalization.Labels.class_loadingClasses);
                mAdapter = new ClassesAdapter(mActivity, new List<APPClassSchedule>(), this.mSelectedLocationId);
                this.lvClasses.Adapter = mAdapter;
                mAdapter.NotifyDataSetChanged();
            }
            else
            {
                lvClasses.HideEmptyMessage();
                this.acvCalendar.Enabled = true;
            }
        }

        /// <summary>
        /// Shows the loading state on the UI thread and blocks on tcs until it has been applied, so
        /// the calendar is disabled before its month is read.
        /// </summary>
        public async Task DownloadClasses(Action completionHandler = null)
        {
            var download = Interlocked.Increment(ref mDownloadCount);
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            mActivity.RunOnUiThread(() =>
            {
                this.ShowCalendarLoading(true);
                tcs.TrySetResult(true);
            });

            tcs.Task.Wait();

            // With no location chosen, for example before the spinner has settled, the user's home
            // location is used and kept for later downloads.
            if (this.mSelectedLocationId == 0)
            {
                var user = await (await APPUserService.NewService()).GetWithChildren(TelleLioApp.Auth.UserId, true);
                this.mSelectedLocationId = user.HomeLocationId;
            }

            // The range always covers the whole month of the calendar's current date: any day in a
            // 30-day month gives day 1 of that month and a count of 30.
            var dt = new DateTime(this.acvCalendar.GetCurrentDate().Year, this.acvCalendar.GetCurrentDate().Month, 1);

            var classes = await DataHelper.DownloadClasses(TelleLioApp.Auth, this.mSelectedLocationId, dt, DateTime.DaysInMonth(dt.Year, dt.Month));

            // A download started after this one reads the newer month or location, so this older
            // result is dropped and the newer one fills the list.
            if (download != mDownloadCount)
                return;
            mAllClasses = classes;

            // In redeem mode, only classes whose ClassId is among the package's redeemable ids
            // remain, so a month can become empty here even if classes were downloaded.
            if (mAllClasses != null && this.mRedeemableClassDelegate != null)
            {
                this.mAllClasses = mAllClasses.Where(x => this.mRedeemableClassDelegate.RedeemableClassIds.Contains(x.ClassId)).ToList();
            }

            mActivity.RunOnUiThread(() =>
            {
                ShowCalendarLoading(false);

                if (mAllClasses != null && mAllClasses.Count > 0)
                {
                    // Reduces the classes to distinct days in ascending order, and the earliest
                    // day is selected. For example, classes on the 5th, 5th and 2nd give the days
                    // 2nd and 5th, and the 2nd is selected.
                    var dates = mAllClasses.GroupBy(x => x.Date.Date)
                    .Select(grp => grp.First().Date).OrderBy(r => r.Date).ToList();

                    acvCalendar.SetAvailableDates(dates);
                    acvCalendar.SelectDate(dates.First());
                }
                else
                {
                    // An empty or failed month clears the calendar's selectable days and lowers
                    // the list so the message is visible.
                    lvClasses.ShowEmptyMessage("Nothing is available for this month..");
                    acvCalendar.SetAvailableDates(new List<DateTime>());

                    this.PanListDown();
                }

                // Rebuilds the adapter from the new classes even when none are left, so a previous
                // month's rows cannot remain.
                this.RefreshData();

                tcs.TrySetResult(true);
            });

            tcs.Task.Wait();
        }

        /// <summary>
        /// Runs after a calendar date pick. It refreshes the list and then chooses an empty
        /// message: a per-date message when a date is set, and a per-location message when there is
        /// none.
        /// </summary>
        private void SelectedCalendarDate()
        {
            if (mAllClasses != null)
            {
                RefreshData();

                if (this.mSelectedDate.HasValue)
                {
                    // Only counts the classes on the chosen day to decide whether to show the
                    // message; the filtering itself is done by the adapter through mSelectedDate.
                    var classes = this.mAllClasses.Where(x => x.Date.Date == mSelectedDate.Value.Date).Count();
                    if (classes == 0)
                    {
                        lvClasses.ShowEmptyMessage(TelleLioCore.AppLocalization.Messages.class_noClasses_date);
                    }
                }
                else
                {
                    if (mAllClasses.Count == 0)
                    {
                        lvClasses.ShowEmptyMessage(TelleLioCore.AppLocalization.Messages.class_noClasses_location);
                    }
                }
            }
            else
            {
                this.PanListDown();
            }
        }

        #region CalendarDelegate

        /// <summary>
        /// Lowers the list and downloads the calendar's current month. If the user taps again
        /// quickly, mDownloadCount makes the last download win.
        /// </summary>
        void ICalendarChangeActionDelegate.TappedPrevious()
        {
            this.PanListDown();

            ThreadPool.QueueUserWorkItem(async state =>
            {
                await this.DownloadClasses(()=> {
                });
            });
        }

        /// <summary>
        /// Works the same way as TappedPrevious, moving in the other direction.
        /// </summary>
        void ICalendarChangeActionDelegate.TappedNext()
        {
            this.PanListDown();

            ThreadPool.QueueUserWorkItem(async state =>
            {
                await this.DownloadClasses(()=> {
                });
            });
        }

        /// <summary>
        /// Stores the date before refreshing, because RefreshData and SelectedCalendarDate both
        /// read mSelectedDate.
        /// </summary>
        void ICalendarChangeActionDelegate.SelectedDate(DateTime pDate)
        {
            this.mSelectedDate = pDate;

            SelectedCalendarDate();
        }

        /// <summary>
        /// Must run on the UI thread. It builds a new adapter for every refresh instead of updating
        /// the old one, passing the location and the optional date so the adapter decides which
        /// classes appear.
        /// </summary>
        void RefreshData()
        {
            if (mAllClasses != null)
            {
                mAdapter = new ClassesAdapter(mActivity, mAllClasses, this.mSelectedLocationId, this.mSelectedDate);

                lvClasses.Adapter = mAdapter;
                mAdapter.NotifyDataSetChanged();
            }
            else
            {
                this.PanListDown();
            }
        }
        #endregion

    }
}
