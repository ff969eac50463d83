/*
 * Runs the wizard step where a date and time are chosen for a booking, or the same picker reopened
 * to choose a new slot for an existing appointment. Availability is fetched from the web service
 * on a thread-pool thread, grouped into a dictionary keyed by date, and then applied on the UI
 * thread to the calendar's enabled dates and range. Picking a calendar date fills the time list
 * from that dictionary, and tapping a time either reserves a quote and advances the wizard or
 * hands the slot back to the reselect delegate. mLoadedMonths records which months have been
 * fetched, so moving the calendar back or forward only requests new months. mInitAvailabilityLoad
 * changes how the first load starts compared with later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using TelleLio.AndroidNS.Animations;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels;
using Newtonsoft.Json;

using SharedCore;
using SharedCore.Enums;
using SharedCore.WebServices;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// Also implements ICalendarChangeActionDelegate, so the calendar reports month changes and
    /// date taps back through the explicit interface methods at the end of the class.
    /// </summary>
    public class AWDateTimeFragment : AWFragment, ICalendarChangeActionDelegate
    {
        AWDateTimeAdapter mAdapter;
        AppointmentCalendarView acvCalendar;
        LinearLayout llFloatingView;
        ListView lvDateTime;
        ImageView ivToggleView;
        ThemeTextView tvSelectTimePrompt;
        Activity mActivity;
        ViewGroup mParentContainer;
        /// <summary>
        /// Date the user last tapped, with the time part removed. It stays null until the first
        /// tap, and GetAvailabilities uses that to decide whether to clear the time list before a
        /// fetch.
        /// </summary>
        public DateTime? mSelectedDate;
        /// <summary>
        /// These three ids are compared with the current request in RefreshAvailabilities to decide
        /// whether the service, staff or location selection changed.
        /// </summary>
        long mServiceId = 0;
        long mStaffId = 0;
        long mLocationId = 0;
        /// <summary>
        /// Set at the end of OnViewCreated. Both resume paths check it so that none of them runs
        /// before the views are found.
        /// </summary>
        bool mViewsInitialized = false;
        /// <summary>
        /// Lets OnResume perform only the first refresh. OnResumeFragment sets it and refreshes
        /// only on the calls after that.
        /// </summary>
        bool mInitialRefreshCalled = false;
        /// <summary>
        /// Tells IvToggleView_Click which way to move the list. Only PanListUp and PanListDown
        /// change it.
        /// </summary>
        bool mIsListUp = false;
        ViewMarginAnimation mFloatingViewAnimation;
        public IAppointmentReselectDateTimeDelegate mAppointmentReselectDateTimeDelegate;
        /// <summary>
        /// Holds the first day of each month already requested, so TappedPrevious and TappedNext
        /// can skip a second fetch for a month.
        /// </summary>
        List<DateTime> mLoadedMonths = new List<DateTime>();

        /// <summary>
        /// Maps each date with availability to its slots. It is replaced on a full load and merged
        /// into on an append load, and it is the only source SetTimes reads.
        /// </summary>
        public Dictionary<DateTime, List<BIAvailability>> mLoadedDateTimeAvailabilities = new Dictionary<DateTime, List<BIAvailability>>();
        /// <summary>
        /// True until the first fetch finishes. While it is true, RefreshAvailabilities starts from
        /// the current moment and GetAvailabilities shows the checking-availabilities message.
        /// </summary>
        bool mInitAvailabilityLoad = true;

        /// <summary>
        /// Parameterless constructor that Android needs to recreate the fragment. It sets none of
        /// the wizard or reselect references.
        /// </summary>
        public AWDateTimeFragment() { }

        /// <summary>
        /// Wizard-mode constructor. A non-null AWController is what the rest of the class uses to
        /// tell wizard mode from reselect mode.
        /// </summary>
        public AWDateTimeFragment(WizardActivity pInstanceActivity) : base(pInstanceActivity)
        {
            Identifier = "AWDateTime";
            AWController = pInstanceActivity;
            mActivity = pInstanceActivity;
            WizardTitle = BookItCore.AppLocalization.Labels.appt_wizard_chooseAvailability; 
        }

        /// <summary>
        /// Reselect-mode constructor. AWController is left unset, so every wizard branch is skipped
        /// and results go to the delegate instead.
        /// </summary>
        public AWDateTimeFragment(IAppointmentReselectDateTimeDelegate pReslectDelegate)
        {
            // The fragment is not attached yet at this point, so OnCreate assigns mActivity again,
            // and the later UI calls rely on that value.
            mActivity = this.Activity;
            mAppointmentReselectDateTimeDelegate = pReslectDelegate;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = this.Activity;

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The container is kept so that the floating list's touch listener, built in
            // OnViewCreated, can work against the parent view.
            mParentContainer = container;

            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.fragment_new_appointment_wizard_date_time, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            AndroidX.AppCompat.App.AppCompatActivity activity = (AndroidX.AppCompat.App.AppCompatActivity)Activity;
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            acvCalendar = view.FindViewById<AppointmentCalendarView>(Resource.Id.acv_awdatetime_calendarview);
            // The calendar has to get this fragment as its delegate before any fetch, because a
            // fetch may call SelectDate, and that comes back through SelectedDate.
            acvCalendar.SetChangeDelegate(this);

            llFloatingView = view.FindViewById<LinearLayout>(Resource.Id.ll_awdatetime_floatingview);
            lvDateTime = view.FindViewById<ListView>(Resource.Id.lv_awdatetime_datetimelist);
            lvDateTime.ItemClick += ClickTime;

            tvSelectTimePrompt = view.FindViewById<ThemeTextView>(Resource.Id.tv_awdatetime_selecttimeprompt);
            tvSelectTimePrompt.Type = LabelType.SubtitleText;
            // Left blank until a date with times is selected.
            tvSelectTimePrompt.Text = "";

            ivToggleView = view.FindViewById<ImageView>(Resource.Id.iv_awdatetime_togglearrow);
            ivToggleView.Clickable = true;
            ivToggleView.Click += IvToggleView_Click;

            FloatingListOnTouchListener onTouchListener = new FloatingListOnTouchListener(mParentContainer);
            llFloatingView.SetOnTouchListener(onTouchListener);

            // One animation object is reused for every pan. Each pan only changes its target
            // values through Set before starting it again.
            mFloatingViewAnimation = new ViewMarginAnimation(llFloatingView);

            this.mViewsInitialized = true;

            // In reselect mode there is no wizard to call OnResumeFragment, so it is called here.
            // That sets mInitialRefreshCalled, and OnResume then stops before it reads
            // AWController.mCurrentPage.
            if (AWController == null)
            {
                OnResumeFragment();
            }

        }

        public override void OnResume()
        {
            base.OnResume();

            // Performs the first refresh only when this page is the wizard's current one. The
            // mInitialRefreshCalled check comes before AWController is read.
            if (mViewsInitialized && !mInitialRefreshCalled && AWController.mCurrentPage == this)
            {
                RefreshAvailabilities();
                PanListDown();
            }
        }

        public override void OnResumeFragment()
        {
            base.OnResumeFragment();

            if (mViewsInitialized)
            {
                // The first call only records that the page has been shown. Calls after that
                // refetch, so changes made on earlier wizard pages are picked up.
                if (mInitialRefreshCalled)
                {
                    RefreshAvailabilities();
                }

                mInitialRefreshCalled = true;

            }
        }

        /// <summary>
        /// Switches between the two list positions, using mIsListUp to choose.
        /// </summary>
        private void IvToggleView_Click(object sender, EventArgs e)
        {
            if (mIsListUp)
            {
                PanListDown();
            }
            else
            {
                PanListUp();
            }

        }

        /// <summary>
        /// Moves the floating list panel using 100 as the second animation value over 500 ms, and
        /// shows the down arrow so the next tap moves it back.
        /// </summary>
        void PanListUp()
        {
            mFloatingViewAnimation.Set(null, 100, null, null, 500);
            llFloatingView.StartAnimation(mFloatingViewAnimation);
            ivToggleView.SetImageDrawable(mActivity.GetDrawable(Resource.Drawable.arrowdown));
            mIsListUp = true;
        }

        /// <summary>
        /// Same animation as PanListUp, but the second value is the calendar's measured height. It
        /// shows the up arrow and clears mIsListUp.
        /// </summary>
        void PanListDown()
        {
            mFloatingViewAnimation.Set(null, acvCalendar.MeasuredHeight, null, null, 500);
            llFloatingView.StartAnimation(mFloatingViewAnimation);
            ivToggleView.SetImageDrawable(mActivity.GetDrawable(Resource.Drawable.arrowup));
            mIsListUp = false;
        }

        /// <summary>
        /// Handles a tap on a time slot. In wizard mode it writes the slot's start, end and date
        /// into the request. If the request has employee id 0, it puts in the employee who owns the
        /// slot, so the booking names a specific person.
        /// </summary>
        void ClickTime(object sender, AdapterView.ItemClickEventArgs e)
        {
            e.View.ShowSelectedView(false);
            var bIAvailabilityItem = mAdapter.GetItemFromPosition(e.Position);

            if (AWController != null)
            {
                AWController.mRequestItem.TimeFrom = bIAvailabilityItem.StartTime;
                AWRequestItem.TimeTo = bIAvailabilityItem.EndTime;
                AWRequestItem.AppointmentDate = bIAvailabilityItem.Date;

                if (AWRequestItem.Staff.EmployeeId == 0)
                {
                    AWRequestItem.Staff = new BIEmployee() { EmployeeId = bIAvailabilityItem.EmployeeId, FirstName = bIAvailabilityItem.EmployeeName };
                }
                // Outside the add-service state, a quote is reserved before moving on. The wizard
                // advances only if ReserveQuote reports success, and loading is hidden either way.
                if (AWController.mState != AWStates.CreateAddServiceAppointment)
                {
                    AWController.ShowLoading();
                    System.Threading.ThreadPool.QueueUserWorkItem(async (object state) =>
                    {
                        // Package and coupon ids are cleared before reserving, so the quote is
                        // priced without them.
                        AWRequestItem.PackageId = null;
                        AWRequestItem.PackagePurchaseId = null;
                        AWRequestItem.CouponId = null;
                        var success = await AWController.ReserveQuote(AWRequestItem, true);
                        // The callback runs on a pool thread, so both UI updates are posted to the
                        // UI thread.
                        mActivity.RunOnUiThread(() => AWController.HideLoading());
                        if (success)
                        {
                            mActivity.RunOnUiThread(() => AWController.GoNext());
                        }
                    });
                }
                else
                {
                    // The add-service flow skips the reservation and advances at once.
                    AWController.GoNext();
                }
            }
            else
            {
                // Reselect mode: the chosen slot and its date go to the delegate, and then back
                // navigation closes the picker.
                if (mAppointmentReselectDateTimeDelegate != null)
                {
                    mAppointmentReselectDateTimeDelegate.ReselectedAvailability(bIAvailabilityItem.Date.Date, bIAvailabilityItem);
                    mActivity.OnBackPressed();
                }
            }
        }

        /// <summary>
        /// Works out which start date, day count and auto-select date to request, based on how the
        /// picker was opened. It also checks whether a staff user may book, and returns early when
        /// staff or location is missing.
        /// </summary>
        public void RefreshAvailabilities()
        {
            DateTime startDate = DateTime.Now;
            var acvDate = acvCalendar.mCurrentDate;
            if (!mInitAvailabilityLoad)
            {
                // After the first load, fetching starts at the 1st of the month the calendar
                // shows, not at the current moment.
                startDate = new DateTime(acvCalendar.mCurrentDate.Year, acvCalendar.mCurrentDate.Month, 1);
            }

            if (AWController != null)
            {
                if (AWRequestItem == null)
                {
                    return;
                }

                // Runs for users who are not customers: it reports an error when the user would be
                // booking themself, or when no employee other than the user can do this service at
                // this location.
                if (BookItApp.CurrentUser.RoleId != Roles.CustomerUser)
                {
                    if (AWRequestItem.Staff != null && AWRequestItem.Staff.EmployeeId == BookItApp.Auth.UserId)
                    {
                        AWController.ThrowStaffNotBookableAsSelfError();
                    }
                    else if (AWRequestItem.StoreLocation != null && AWRequestItem.Service != null)
                    {
                        var bookableStaff = AWRequestItem.Service.Employees;
                        if (AWRequestItem.StoreLocation != null)
                        {
                            // Keeps only the service's employees who have an EmployeeLocations
                            // entry for the chosen location.
                            bookableStaff = bookableStaff.Where(x => x.EmployeeLocations.Any(z => z.LocationId == AWRequestItem.StoreLocation.LocationId)).ToList();
                        }

                        if (bookableStaff.Any(r => r.EmployeeId == BookItApp.Auth.UserId))
                        {
                            //remove self from list
                            bookableStaff = bookableStaff.Where(r => r.EmployeeId != BookItApp.Auth.UserId).ToList();
                        }

                        // An error is raised only when removing the user leaves nobody who can be
                        // booked.
                        if (bookableStaff.Count == 0)
                        {
                            AWController.ThrowStaffNotBookableAsSelfError();
                        }
                    }
                }

                if (AWRequestItem.Staff == null)
                {
                    return;
                }
                // A location is required unless the appointment is mobile.
                if (AWRequestItem.StoreLocation == null && AWRequestItem.IsMobile == false)
                {
                    return;
                }

                // The list starts raised when a date is already fixed, because that date will be
                // auto-selected. Otherwise it starts lowered so the calendar shows.
                if (AWController.mPreSelectedBookingDate == null && AWController.mState != AWStates.CreateAddServiceAppointment)
                {
                    PanListDown();
                }
                else
                {
                    PanListUp();
                }

                if (AWController.mPreSelectedBookingDate.HasValue)
                {
                    // A preselected date is fetched from that date to the end of its month and is
                    // auto-selected.
                    GetAvailabilities(AWController.mPreSelectedBookingDate.Value, false, AWController.mPreSelectedBookingDate);
                }
                else
                {
                    if (AWController.mState == AWStates.CreateAddServiceAppointment && AWController.mAddMultiServiceDelegate != null)
                    {
                        // The add-service flow asks for exactly one day, the original
                        // appointment's date. GetAvailabilities then pins the calendar's minimum
                        // and maximum to that date.
                        GetAvailabilities(AWController.mAddMultiServiceDelegate.OriginalRequestAppointmentDate.Date, false, AWController.mAddMultiServiceDelegate.OriginalRequestAppointmentDate.Date, 1);
                    }
                    else if (AWController.mState == AWStates.RescheduleServiceAppointment)
                    {
                        // A reschedule loads the whole month of the existing appointment and
                        // auto-selects the appointment's day.
                        DateTime availabilityStartDate = new DateTime(AWController.mRequestItem.AppointmentDate.Year, AWController.mRequestItem.AppointmentDate.Month, 1);
                        GetAvailabilities(availabilityStartDate, false, AWController.mRequestItem.AppointmentDate.Date);
                    }
                    else if (AWRequestItem.ServiceId != mServiceId || AWRequestItem.Staff.EmployeeId != mStaffId || AWRequestItem.StoreLocation.LocationId != mLocationId)
                    {
                        // gets availablities if the service, location, or staff member selections change
                        if (AWRequestItem.AppointmentDate.Date >= DateTime.Now.Date)
                        {
                            // After a selection change, the request's appointment date is
                            // auto-selected only when it is today or later.
                            GetAvailabilities(startDate, false, AWRequestItem.AppointmentDate.Date);
                        }
                        else
                        {
                            GetAvailabilities(startDate, false);
                        }
                    }
                    else
                    {
                        GetAvailabilities(startDate, false);
                    }
                }
            }
            else
            {
                //availabilities triggered from appointment detail reselect
                if (mAppointmentReselectDateTimeDelegate != null)
                {
                    // The reselect flow loads from the 1st of the original appointment's month and
                    // auto-selects the original start date.
                    var newDate = new DateTime(mAppointmentReselectDateTimeDelegate.OriginalStartDate.Year, mAppointmentReselectDateTimeDelegate.OriginalStartDate.Month, 1);
                    GetAvailabilities(newDate, false, mAppointmentReselectDateTimeDelegate.OriginalStartDate);
                }
                else
                {
                    GetAvailabilities(startDate, false);
                }
            }
        }

        //Hit availabilities
        void GetAvailabilities(DateTime pStartDate, bool pAppendData, DateTime? pAutoSelectDate = null, int? pNumberOfDays = null)
        {
            // Adds the date-to-slots results from one availability request to the loaded set, or
            // replaces the set with them, and then updates the calendar. pAppendData is true when
            // the calendar moves to a new month. pNumberOfDays overrides the default span, which
            // runs to the end of the month.
            ProgressDialog progress = new ProgressDialog(mActivity);
            progress = StaticHelper.GetLoadingDialog(mActivity);

            if (mInitAvailabilityLoad)
            {
                lvDateTime.ShowEmptyMessage(BookItCore.AppLocalization.Messages.appt_checkAvailabilities);
            }
            else
            {
                // On later loads, a selected date has its time list emptied and its prompt
                // cleared, so old slots are not shown while the new fetch runs.
                if (mSelectedDate != null)
                {
                    mAdapter = new AWDateTimeAdapter(mActivity, mSelectedDate.Value.Date, new List<BIAvailability>());
                    lvDateTime.Adapter = mAdapter;
                    mAdapter.NotifyDataSetChanged();
                    lvDateTime.ShowEmptyMessage(BookItCore.AppLocalization.Messages.appt_checkAvailabilities);
                    tvSelectTimePrompt.Text = "";
                }
            }

            if (mLoadedDateTimeAvailabilities == null)
            {
                mLoadedDateTimeAvailabilities = new Dictionary<DateTime, List<BIAvailability>>();
            }

            System.Threading.ThreadPool.QueueUserWorkItem(async (object state) =>
            {
                Dictionary<DateTime, List<BIAvailability>> availabilities = new Dictionary<DateTime, List<BIAvailability>>();
                DateTime? firstAvailableDate = null;
                DateTime? lastAvailableDate = null;

                long serviceId = 0;
                long locationId = 0;
                long employeeId = 0;
                bool isMobile = false;
                long mobilePadding = 0;
                long? mobileCity = default(long?);
                List<BIAddOn> addOns = new List<BIAddOn>();
                long? packagePurchaseId = default(long?);
                bool shouldBypassCanBook = false;

                // Request parameters are read from the wizard's request item in wizard mode, or
                // from the delegate's ReselectRequestItem in reselect mode. When neither exists,
                // all ids stay 0.
                if (AWController != null)
                {
                    if (AWController.mState == AWStates.RescheduleServiceAppointment)
                    {
                        // A reschedule always uses the location and staff of the original request,
                        // whatever the wizard holds.
                        if (AWController.mRescheduleApptDelegate != null)
                        {
                            AWRequestItem.StoreLocation = AWController.mRescheduleApptDelegate.OriginalRequest.StoreLocation;
                            AWRequestItem.Staff = AWController.mRescheduleApptDelegate.OriginalRequest.Staff;
                        }
                    }

                    serviceId = AWRequestItem.ServiceId;
                    locationId = AWRequestItem.StoreLocation != null ? AWRequestItem.StoreLocation.LocationId : 0;
                    employeeId = AWRequestItem.Staff != null ? AWRequestItem.Staff.EmployeeId : 0;
                    isMobile = AWRequestItem.IsMobile;
                    // Travel minutes from the mobile distance become the padding, and its
                    // FromLocationId becomes the closest-location id. Both stay at 0 or null when
                    // there is no mobile distance.
                    mobilePadding = AWRequestItem.MobileLocationDistance != null ? (long)AWRequestItem.MobileLocationDistance.DurationMin : 0;

                    if (AWRequestItem.MobileLocationDistance != null)
                    {
                        mobileCity = AWRequestItem.MobileLocationDistance.FromLocationId;
                    }

                    if (AWRequestItem.SelectedAddOns != null)
                    {
                        // Add-ons are sent with Photo set to null.
                        addOns = AWRequestItem.SelectedAddOns.Select(x => { x.Photo = null; return x; }).ToList();
                    }

                    if (AWController.mRedeemFromPackage != null)
                    {
                        var packageId = AWController.mRedeemFromPackage.PackageId;
                        packagePurchaseId = AWController.mRedeemFromPackage.PackagePurchaseId;
                    }
                }
                else
                {
                    if (mAppointmentReselectDateTimeDelegate != null)
                    {
                        serviceId = mAppointmentReselectDateTimeDelegate.ReselectRequestItem.ServiceId;
                        locationId = mAppointmentReselectDateTimeDelegate.ReselectRequestItem.StoreLocation != null ? mAppointmentReselectDateTimeDelegate.ReselectRequestItem.StoreLocation.LocationId : 0;
                        employeeId = mAppointmentReselectDateTimeDelegate.ReselectRequestItem.Staff != null ? mAppointmentReselectDateTimeDelegate.ReselectRequestItem.Staff.EmployeeId : 0;
                        isMobile = mAppointmentReselectDateTimeDelegate.ReselectRequestItem.IsMobile;
                        mobilePadding = mAppointmentReselectDateTimeDelegate.ReselectRequestItem.MobileLocationDistance != null ? (long)mAppointmentReselectDateTimeDelegate.ReselectRequestItem.MobileLocationDistance.DurationMin : 0;

                        if (mAppointmentReselectDateTimeDelegate.ReselectRequestItem.MobileLocationDistance != null)
                        {
                            mobileCity = mAppointmentReselectDateTimeDelegate.ReselectRequestItem.MobileLocationDistance.FromLocationId;
                        }

                        if (mAppointmentReselectDateTimeDelegate.ReselectRequestItem.SelectedAddOns != null)
                        {
                            addOns = mAppointmentReselectDateTimeDelegate.ReselectRequestItem.SelectedAddOns.Select(x => { x.Photo = null; return x; }).ToList();
                        }

                        var packageId = mAppointmentReselectDateTimeDelegate.ReselectRequestItem.PackageId;
                        packagePurchaseId = mAppointmentReselectDateTimeDelegate.ReselectRequestItem.PackagePurchaseId;
                        // Only the reselect flow can ask the service to bypass the can-book check.
                        shouldBypassCanBook = mAppointmentReselectDateTimeDelegate.ShouldBypassCanBook;
                    }
                }

                TelleLio.Models.RequestModels.Impl.AvailabilityRequest availabilityRequest = new TelleLio.Models.RequestModels.Impl.AvailabilityRequest();
                availabilityRequest.ServiceId = serviceId;
                availabilityRequest.LocationId = locationId;
                availabilityRequest.EmployeeId = employeeId;
                availabilityRequest.StartDate = pStartDate.Date;
                availabilityRequest.IsMobile = isMobile;
                availabilityRequest.PaddingInMinutes = mobilePadding;
                availabilityRequest.PackagePurchaseId = packagePurchaseId;
                if (pNumberOfDays != null)
                {
                    availabilityRequest.NumberOfDays = pNumberOfDays.Value;
                }
                else
                {
                    // Without an explicit count, the request covers pStartDate through the end of
                    // its month. For example, a start on day 12 of a 30-day month gives 30 - 12 +
                    // 1 = 19 days.
                    availabilityRequest.NumberOfDays = DateTime.DaysInMonth(availabilityRequest.StartDate.Year, availabilityRequest.StartDate.Month) - availabilityRequest.StartDate.Day + 1;
                }
                availabilityRequest.AddOns = addOns;
                availabilityRequest.ClosestLocationId = mobileCity;
                availabilityRequest.BypassCanBook = shouldBypassCanBook;

                if (AWController != null && AWController.mBookFromConsultationId > 0)
                {
                    availabilityRequest.ServiceConsultId = AWController.mBookFromConsultationId;
                }

                if (AWController != null)
                {
                    availabilityRequest.BookQty = AWController.mRequestItem.Qty;
                }

                var bookSchedule = await WebHandler.Instance.GetAvailability(BookItApp.Auth, availabilityRequest);

                if (bookSchedule != null)
                {
                    // Slots are grouped by their Date value. A failed or empty response leaves the
                    // dictionary empty and the first and last dates null.
                    if (bookSchedule.Success && bookSchedule.Availability.Count > 0)
                    {
                        foreach (var availabilityItem in bookSchedule.Availability)
                        {
                            if (!availabilities.ContainsKey(availabilityItem.Date))
                            {
                                availabilities.Add(availabilityItem.Date, new List<BIAvailability>());
                            }
                            availabilities[availabilityItem.Date].Add(availabilityItem);
                        }
                        // A booking limit equal to DateTime.MinValue is treated as not given, so
                        // it does not change the calendar's range.
                        if (bookSchedule.FirstPossibleBookingDate.Date != DateTime.MinValue.Date)
                        {
                            firstAvailableDate = bookSchedule.FirstPossibleBookingDate;
                        }
                        if (bookSchedule.LastPossibleBookingDate.Date != DateTime.MinValue.Date)
                        {
                            lastAvailableDate = bookSchedule.LastPossibleBookingDate;
                        }
                    }
                }
                else
                {
                    Console.WriteLine("------Error getting availabilities");
                }

                if (AWController != null)
                {
                    // When a date is fixed in advance, days returned by the fetch other than that
                    // date are dropped.
                    if (AWController.mState == AWStates.CreateAddServiceAppointment && AWController.mAddMultiServiceDelegate != null)
                    {
                        //pre-select only availability for selected date
                        availabilities = availabilities.Where(x => x.Key.Date == AWController.mAddMultiServiceDelegate.OriginalRequestAppointmentDate.Date).ToDictionary(x => x.Key, x => x.Value);
                    }
                    else if (AWController.mPreSelectedBookingDate.HasValue)
                    {
                        //pre-select only availability for pre-selected date
                        availabilities = availabilities.Where(x => x.Key.Date == AWController.mPreSelectedBookingDate.Value.Date).ToDictionary(x => x.Key, x => x.Value);
                    }
                }

                // Append loads keep existing entries and add only new dates. Full loads replace
                // the dictionary, which drops months loaded earlier.
                if (pAppendData)
                {
                    foreach (var item in availabilities)
                    {
                        if (!mLoadedDateTimeAvailabilities.ContainsKey(item.Key))
                        {
                            mLoadedDateTimeAvailabilities.Add(item.Key, item.Value);
                        }
                    }
                }
                else
                {
                    mLoadedDateTimeAvailabilities = availabilities;
                }

                if (AWRequestItem != null)
                {
                    AWRequestItem.DateTimeAvailabilities = mLoadedDateTimeAvailabilities;
                }

                mActivity.RunOnUiThread(() =>
                {
                    // Full loads pass true for dates without times, and append loads pass false. A
                    // full load also passes false when the auto-select date is among the fetched
                    // keys.
                    bool enableDatesWithNoTimes = !pAppendData;

                    if (pAutoSelectDate != null)
                    {
                        if (availabilities.Count(x => x.Key.Date == pAutoSelectDate.Value.Date) > 0)
                        {
                            enableDatesWithNoTimes = false;
                        }
                    }

                    acvCalendar.SetAvailableDates(mLoadedDateTimeAvailabilities.Keys.ToList(), enableDatesWithNoTimes);

                    // The auto-select date is chosen only when it has slots. Otherwise, if the
                    // calendar now shows a month other than the selected date's month, the first
                    // date in this fetch is selected.
                    if (pAutoSelectDate != null && !enableDatesWithNoTimes)
                    {
                        acvCalendar.SelectDate(pAutoSelectDate.Value);
                    }
                    else
                    {
                        if (mSelectedDate != null)
                        {
                            if (availabilities != null)
                            {
                                if (acvCalendar.mCurrentDate.Month != mSelectedDate.Value.Month && availabilities.Keys.Count > 0)
                                {
                                    acvCalendar.SelectDate(availabilities.Keys.First());
                                }
                            }
                        }
                    }

                    progress.Dismiss();

                    if (mInitAvailabilityLoad)
                    {
                        lvDateTime.HideEmptyMessage();
                    }

                    // The list is lowered after a month change, when nothing is selected, or when
                    // there are no results, so the user can see the calendar.
                    if (pAppendData || mSelectedDate == null || availabilities == null)
                    {
                        PanListDown();
                    }

                    if (mLoadedDateTimeAvailabilities.Count == 0)
                    {
                        lvDateTime.ShowEmptyMessage(BookItCore.AppLocalization.Messages.appt_wizard_noAvailabilityForService);
                    }

                    // Records the fetched month's 1st, so moving back or forward to it later does
                    // not fetch it again.
                    if (!mLoadedMonths.Contains(new DateTime(pStartDate.Year, pStartDate.Month, 1)))
                    {
                        mLoadedMonths.Add(new DateTime(pStartDate.Year, pStartDate.Month, 1));
                    }

                    if (firstAvailableDate != null)
                    {
                        if (acvCalendar.mMinDate == null)
                        {
                            acvCalendar.SetMinDate(firstAvailableDate);
                        }
                        else
                        {
                            // The minimum date only ever moves earlier. A later fetch with a later
                            // first booking date does not hide days already shown.
                            if (acvCalendar.mMinDate.Value > firstAvailableDate.Value)
                            {
                                acvCalendar.SetMinDate(firstAvailableDate);
                            }
                        }

                        // When the first bookable date is in a later month than the start and this
                        // fetch returned days from that month, every month from the start through
                        // that one is marked as loaded. For example, if GetMonthDifference gives
                        // 2, the loop marks the start month and the next two months.
                        if (firstAvailableDate.Value.Date > pStartDate.Date && availabilities != null)
                        {
                            if ((firstAvailableDate.Value.Month > pStartDate.Month && firstAvailableDate.Value.Year == pStartDate.Year) || firstAvailableDate.Value.Year > pStartDate.Year)
                            {
                                if (availabilities.Count > 0 && availabilities.Keys.Any(x => x.Month == firstAvailableDate.Value.Month && x.Year == firstAvailableDate.Value.Year))
                                {
                                    var animationMonth = pStartDate.Date;
                                    for (int i = 0; i <= SharedCore.DateTimeHelpers.GetMonthDifference(firstAvailableDate.Value.Date, pStartDate.Date); i++)
                                    {
                                        animationMonth = pStartDate.AddMonths(i);
                                        DateTime dateToAdd = new DateTime(animationMonth.Year, animationMonth.Month, 1);
                                        if (!mLoadedMonths.Contains(dateToAdd))
                                        {
                                            mLoadedMonths.Add(dateToAdd);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The maximum is set on every load, including to null when no last booking
                    // date came back.
                    acvCalendar.SetMaxDate(lastAvailableDate);

                    // A one-day request with an auto-select date pins both minimum and maximum to
                    // that date, so only that day can be chosen.
                    if (pNumberOfDays != null && pAutoSelectDate != null)
                    {
                        if (pNumberOfDays.Value == 1)
                        {
                            acvCalendar.SetMinDate(pAutoSelectDate.Value);
                            acvCalendar.SetMaxDate(pAutoSelectDate.Value);
                        }
                    }

                    // Cleared at the end of the UI callback, so later refreshes start at the 1st
                    // of the calendar's month.
                    mInitAvailabilityLoad = false;
                });
            });
        }

        public override async Task GetPrereqData()
        {
            // Clears the month cache, so the next refresh does not skip months whose availability
            // may be out of date.
            mLoadedMonths = new List<DateTime>();
        }

        public override async Task GetNextData()
        {

        }

        /// <summary>
        /// When the user comes back to this page, staff is reset if the service hides staff
        /// selection and has more than one employee. The month cache is cleared, and ReleaseQuote
        /// is awaited.
        /// </summary>
        public override async Task GetBackToPageData()
        {
            if (AWController != null)
            {
                if (AWController.mService != null && AWController.mService.HideStaffSelectionDuringBooking && AWController.mService.Employees.Count > 1)
                {
                    AWRequestItem.Staff = new BIEmployee { CompanyId = 0 };
                }
                mLoadedMonths = new List<DateTime>();
                await AWController.ReleaseQuote(true);
            }
        }

        /// <summary>
        /// Fills the time list for one date from the loaded dictionary. A date that is present but
        /// has no slots shows the no-availability-for-date message. A date that is missing shows
        /// the no-availability-for-service message.
        /// </summary>
        public void SetTimes(DateTime pDate)
        {
            if (mLoadedDateTimeAvailabilities.Where(x => x.Key.Date == pDate.Date).Count() > 0)
            {
                var pAvailabilities = mLoadedDateTimeAvailabilities.Where(x => x.Key.Date == pDate).First().Value;
                mAdapter = new AWDateTimeAdapter(mActivity, pDate.Date, pAvailabilities);
                lvDateTime.Adapter = mAdapter;
                if (pAvailabilities.Count > 0)
                {
                    lvDateTime.HideEmptyMessage();
                    if (AWController != null)
                    {
                        // In the multi-service flow, a date with exactly one slot sets the
                        // adapter's mSelectedDate to that date.
                        if (pAvailabilities.Count == 1 && AWController.mAddMultiServiceDelegate != null)
                        {
                            mAdapter.mSelectedDate = pDate.Date;
                        }
                    }
                }
                else
                {
                    lvDateTime.ShowEmptyMessage(BookItCore.AppLocalization.Messages.appt_wizard_noAvailabilityForDate);
                }
                mAdapter.NotifyDataSetChanged();
            }
            else
            {
                mAdapter = new AWDateTimeAdapter(mActivity, pDate.Date, new List<BIAvailability>());
                lvDateTime.Adapter = mAdapter;
                mAdapter.NotifyDataSetChanged();
                lvDateTime.ShowEmptyMessage(BookItCore.AppLocalization.Messages.appt_wizard_noAvailabilityForService);
            }
        }

        /// <summary>
        /// When the calendar moves to a month not yet in mLoadedMonths, it is fetched in append
        /// mode. The list is lowered whether or not a fetch happens.
        /// </summary>
        void ICalendarChangeActionDelegate.TappedPrevious()
        {
            DateTime availabilityLoadDate = new DateTime(acvCalendar.GetCurrentDate().Year, acvCalendar.GetCurrentDate().Month, 1);
            if (!mLoadedMonths.Contains(availabilityLoadDate))
            {
                GetAvailabilities(new DateTime(acvCalendar.GetCurrentDate().Year, acvCalendar.GetCurrentDate().Month, 1), true);
            }
            PanListDown();
        }

        /// <summary>
        /// Works the same way as TappedPrevious for the month moved to.
        /// </summary>
        void ICalendarChangeActionDelegate.TappedNext()
        {
            DateTime availabilityLoadDate = new DateTime(acvCalendar.GetCurrentDate().Year, acvCalendar.GetCurrentDate().Month, 1);
            if (!mLoadedMonths.Contains(availabilityLoadDate))
            {
                GetAvailabilities(new DateTime(acvCalendar.GetCurrentDate().Year, acvCalendar.GetCurrentDate().Month, 1), true);
            }
            PanListDown();
        }

        /// <summary>
        /// Stores the tapped date without its time and fills the list. The prompt is shown only
        /// when that date has loaded availability, and then the list is raised to show the times.
        /// </summary>
        void ICalendarChangeActionDelegate.SelectedDate(DateTime pDate)
        {
            mSelectedDate = pDate.Date;

            SetTimes(pDate.Date);
            if (mLoadedDateTimeAvailabilities.Where(x => x.Key.Date == pDate.Date).Count() > 0)
            {
                // The date is formatted with the "dddd, MMMM dd" pattern, which gives the weekday
                // name, the month name and a two-digit day.
                tvSelectTimePrompt.Text = String.Format(BookItCore.AppLocalization.Labels.appt_wizard_chooseTimePrompt, pDate.Date.ToString("dddd, MMMM dd"));
            }
            else
            {
                tvSelectTimePrompt.Text = "";
            }

            PanListUp();
        }
    }
}
