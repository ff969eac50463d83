/*
 * Shows the signed-in user's appointments in a list that floats over a calendar, and keeps both in
 * step with cached and downloaded schedule data. OnCreate registers local broadcast receivers for
 * new chats and booked appointments. OnViewCreated wires up the toolbar, calendar, list adapter,
 * swipe-to-refresh and the floating list's toggle, then starts a load on a thread-pool thread.
 * GetAppointments first shows the cached appointments and can then download fresh ones, each time
 * rebuilding the adapter on the UI thread. Each pass also feeds the calendar the appointments plus
 * vehicle estimated delivery dates. mSelectedDate is the shared state that every adapter is built
 * from, and calendar taps change it and redraw the list without downloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.SwipeRefreshLayout.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Animations;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Models;
using BookItCore;
using BookItCore.AppLocalization;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using String = System.String;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// This is a fragment shown in the "Appointments" tab. When the tab is selected, this fragment is loaded and shown the screen.
    /// This fragment displays the list of appointments and the calendar view.
    /// </summary>
    public class AppointmentFragment : AndroidX.Fragment.App.Fragment, ICalendarChangeActionDelegate
    {
        /// <summary>
        /// Holds only items of type Appointment. GetAppointments replaces it with a new list from
        /// the cache or from a download rather than changing it in place.
        /// </summary>
        private List<APPScheduleListItem> mMyAppointments;
        /// <summary>
        /// Filled only from the cache, and only for automotive companies. Each status with an
        /// estimated delivery date becomes an extra calendar entry with AppointmentStatus 6.
        /// </summary>
        private List<VehicleStatusReturn> mVehicleStatus;
        private AppointmentsAdapter mListAdapter;
        private LinearLayout llFloatingView;
        private ListView lvMyAppts;
        private AppointmentCalendarView acvCalendar;
        private ImageView ivToggleView;
        private Activity mActivity;
        private LayoutInflater mInflater;
        private ViewGroup mParentContainer;
        private LinearLayout llVehicleStatus;
        private ChatReceiver mChatListener;
        private AppointmentNotificationReceiver mApptNotifListener;
        /// <summary>
        /// A value set before the view is created is kept, otherwise OnViewCreated sets it to
        /// today. Calendar taps store only the date part, so comparisons against it work by day.
        /// </summary>
        public DateTime? mSelectedDate;
        /// <summary>
        /// Set at the end of OnViewCreated. OnResume and RefreshData check it so they never touch
        /// views that do not exist yet.
        /// </summary>
        private bool mViewsInitialized;
        /// <summary>
        /// Records which of the two pan positions the floating list was last moved to, so the
        /// toggle button knows which way to go next.
        /// </summary>
        private bool mIsListUp;
        private ViewMarginAnimation mFloatingViewAnimation;
        /// <summary>
        /// Stays false until the end of the first OnResume. That first resume only reselects the
        /// date and pans the list down. Every later resume reloads from the cache without
        /// downloading.
        /// </summary>
        public bool mInitLoad;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;

            // Each receiver calls back into this fragment: a new chat updates one row's unread
            // count, and a booked appointment triggers a full reload.
            mChatListener = new ChatReceiver(NewChatRecieved, this, Activity);
            LocalBroadcastManager.GetInstance(mActivity).RegisterReceiver(mChatListener, new IntentFilter(BroadcastKeys.NewChat));

            mApptNotifListener = new AppointmentNotificationReceiver(ApointmentNotificationRecieved, this, Activity);
            LocalBroadcastManager.GetInstance(mActivity).RegisterReceiver(mApptNotifListener, new IntentFilter(BroadcastKeys.AppointmentBooked));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            mInflater = inflater;
            mParentContainer = container;
            // Passes false for attachToRoot because the fragment manager attaches the returned
            // view to the container itself.
            return inflater.Inflate(2131492902, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Starts with an empty list so the adapter built below has data before any load
            // finishes.
            mMyAppointments = new List<APPScheduleListItem>();
            if (!mSelectedDate.HasValue)
            {
                mSelectedDate = DateTime.Now.Date;
            }

            mVehicleStatus = new List<VehicleStatusReturn>();
            // Cached vehicle statuses are loaded before the first load, so they can be merged into
            // the calendar entries.
            FetchCachedVehicleStatus();

            AppCompatActivity compatActivity = (AppCompatActivity)mActivity;
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            AndroidX.AppCompat.Widget.Toolbar toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(2131297298);
            compatActivity.SetSupportActionBar(toolbar);
            // The toolbar title is cleared because the visible title is shown in tvTitle.
            toolbar.Title = "";

            ThemeTextView tvTitle = view.FindViewById<ThemeTextView>(2131297488);
            tvTitle.Type = LabelType.Subtitle;
            tvTitle.Text = Labels.appt_appointments;

            ThemeHelper.SetViewColors(mActivity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

            ImageView ivAddAppointment = view.FindViewById<ImageView>(2131296637);
            ivAddAppointment.Clickable = true;
            ivAddAppointment.Enabled = true;
            ivAddAppointment.Click += StartWizard;
            // When client booking is off the add button is hidden, so its click handler can never
            // fire.
            if (!BookItApp.CurrentCompany.AllowClientBooking)
            {
                ivAddAppointment.Visibility = ViewStates.Gone;
            }

            ivToggleView = view.FindViewById<ImageView>(2131296736);
            llFloatingView = view.FindViewById<LinearLayout>(2131296824);

            // Looked up in this page's own view: the Chat tab holds a second copy of this page.
            acvCalendar = view.FindViewById<AppointmentCalendarView>(2131296326);
            acvCalendar.SetChangeDelegate(this);
            // On a fresh view this selects today, because of the default set above.
            acvCalendar.SelectDate(mSelectedDate.Value.Date);

            lvMyAppts = view.FindViewById<ListView>(2131296980);
            mListAdapter = new AppointmentsAdapter(mActivity, mMyAppointments, mSelectedDate);
            lvMyAppts.Adapter = mListAdapter;
            lvMyAppts.ItemClick += ClickScheduleItem;

            // Only automotive companies get the vehicle status header. llVehicleStatus stays null
            // otherwise, but FetchCachedVehicleStatus leaves mVehicleStatus empty for those
            // companies, so GetVehicleStatus never reaches the header.
            if (BookItApp.CurrentCompany.IsAutomotive)
            {
                ViewGroup header = (ViewGroup)mInflater.Inflate(2131493030, null);
                llVehicleStatus = header.FindViewById<LinearLayout>(2131296933);
                lvMyAppts.AddHeaderView(header);
            }

            SwipeRefreshLayout srlRefreshAppts = view.FindViewById<SwipeRefreshLayout>(2131297253);
            // Awaits a full reload with download and then stops the spinner. When the download
            // returns null, GetAppointments returns early, but the spinner still stops.
            srlRefreshAppts.Refresh += async (sender, e) =>
            {
                await GetAppointments(true);
                srlRefreshAppts.Refreshing = false;
            };

            ivToggleView.Clickable = true;
            ivToggleView.Click += IvToggleView_Click;

            FloatingListOnTouchListener touchListener = new FloatingListOnTouchListener(mParentContainer);
            llFloatingView.SetOnTouchListener(touchListener);
            mFloatingViewAnimation = new ViewMarginAnimation(llFloatingView);

            // Set only after every view above has been found and wired, so the guarded methods can
            // rely on them.
            mViewsInitialized = true;

            // The first load runs off the UI thread. GetAppointments posts all of its view changes
            // back to the UI thread itself.
            ThreadPool.QueueUserWorkItem(async state =>
            {
                await GetAppointments(true);
            });
        }

        private void FetchCachedVehicleStatus()
        {
            if (BookItApp.CurrentCompany.IsAutomotive)
            {
                // The cache entry is scoped to the signed-in user's id. A missing entry, or one
                // with no data, leaves the empty list in place.
                var cached = DataHelper.GetCachedListData<VehicleStatusReturn>("vehicle_status_data", BookItApp.Auth.UserId);
                if (cached != null && cached.Data != null)
                {
                    mVehicleStatus = cached.Data;
                }
            }
        }

        public void NewChatRecieved(long pAppointmentId, long pConsultationId)
        {
            // Ignores non-positive ids, and also ignores chats that arrive before the adapter
            // exists.
            if (pAppointmentId > 0 && mListAdapter != null)
            {
                mListAdapter.UpdateUnreadCountForItem(pAppointmentId);
            }
        }

        public void ApointmentNotificationRecieved(long pAppointmentId)
        {
            if (pAppointmentId > 0)
            {
                // Not awaited, so the broadcast callback returns at once while the reload and
                // download continue.
                GetAppointments(true);
            }
        }

        private void ClickScheduleItem(object sender, AdapterView.ItemClickEventArgs e)
        {
            APPScheduleListItem item = mListAdapter.GetItemFromPosition(e.Position);
            // Null items and items that are not appointments, such as other schedule entries, do
            // nothing when tapped.
            if (item != null && item.Type == ScheduleItemType.Appointment)
            {
                ViewExtensions.ShowSelectedView(e.View, false);
                AppointmentDetailActivity.OpenActivity(mActivity, item.AppointmentId, false);
            }
        }

        private void StartWizard(object sender, EventArgs e)
        {
            AWHelper.OpenWizard(mActivity, new WizardBundle { State = AWStates.CreateServiceAppointment });
        }

        public override void OnResume()
        {
            base.OnResume();
            // On the first resume the view has just been set up, so only the calendar selection
            // and list position are restored. Later resumes refresh from cached data.
            if (!mInitLoad)
            {
                if (mViewsInitialized)
                {
                    // Value is safe here because OnViewCreated has always given mSelectedDate a
                    // value by this point.
                    acvCalendar.SelectDate(mSelectedDate.Value.Date);
                    PanListDown();
                }
            }
            else
            {
                FetchCachedVehicleStatus();
                // Passes false, so returning to this screen shows cached data and never downloads.
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    await GetAppointments(false);
                });
            }
            mInitLoad = true;
        }

        /// <summary>
        /// Works in two phases: it shows cached appointments at once, then, if pDownload is true,
        /// downloads and shows fresh ones. Both phases replace mMyAppointments and rebuild the
        /// adapter and the calendar entries.
        /// </summary>
        public async Task GetAppointments(bool pDownload = true)
        {
            List<APPScheduleListItem> appts = new List<APPScheduleListItem>();

            var cached = DataHelper.GetCachedListData<APPScheduleListItem>("cached_client_scheduled", BookItApp.Auth.UserId);
            if (cached != null)
            {
                appts = cached.Data.Where(x => x.Type == ScheduleItemType.Appointment).ToList();
                mMyAppointments = appts;
            }

            // mActivity is set in OnCreate. Without it the whole UI update is skipped, but the
            // data fields are still updated.
            if (mActivity != null)
            {
                mActivity.RunOnUiThread(() =>
                {
                    ListViewExtensions.HideEmptyMessage(lvMyAppts);
                    // Activity.RunOnUiThread runs its action at once when it is already on the UI
                    // thread, so this nested call runs inline.
                    mActivity.RunOnUiThread(() =>
                    {
                        mListAdapter = new AppointmentsAdapter(mActivity, mMyAppointments, mSelectedDate);
                        lvMyAppts.Adapter = mListAdapter;
                        mListAdapter.NotifyDataSetChanged();

                        // ToList makes a copy, so AddRange adds vehicle entries only to the
                        // calendar list and never to mMyAppointments. For example, 3 appointments
                        // plus 2 statuses with delivery dates give 5 calendar items.
                        List<APPScheduleListItem> calendarItems = mMyAppointments.ToList();
                        calendarItems.AddRange(mVehicleStatus
                            .Where(r => r.EstDeliveryDateValue.HasValue)
                            .Select(r => new APPScheduleListItem { AppointmentDate = r.EstDeliveryDateValue.Value, AppointmentStatus = 6 })
                            .ToList());
                        acvCalendar.SetAppointments(calendarItems);

                        if (mSelectedDate.HasValue)
                        {
                            // Compares each appointment's date part with the selected date. An
                            // appointment at 14:30 on 5 March matches a selected 5 March at 00:00,
                            // so no empty-day message is shown.
                            if (appts.Count(x => x.AppointmentDate.Date == mSelectedDate) == 0)
                            {
                                ListViewExtensions.ShowEmptyMessage(lvMyAppts, Messages.appt_noApptsOnDay, false);
                            }
                        }
                    });
                });
            }

            if (pDownload)
            {
                List<APPScheduleListItem> downloaded = await DataHelper.GetAllAppointmentsAndReminders(BookItApp.Auth);
                // A failed download leaves the cached display as it is, and the list is not
                // panned.
                if (downloaded == null)
                {
                    return;
                }

                appts = downloaded.Where(x => x.Type == ScheduleItemType.Appointment).ToList();
                mMyAppointments = appts;

                if (mActivity != null)
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        ListViewExtensions.HideEmptyMessage(lvMyAppts);
                        // The two branches show different messages: none on the selected day, or
                        // no upcoming appointments at all.
                        if (mMyAppointments.Count > 0)
                        {
                            mActivity.RunOnUiThread(() =>
                            {
                                mListAdapter = new AppointmentsAdapter(mActivity, mMyAppointments, mSelectedDate);
                                lvMyAppts.Adapter = mListAdapter;
                                mListAdapter.NotifyDataSetChanged();

                                List<APPScheduleListItem> calendarItems = mMyAppointments.ToList();
                                calendarItems.AddRange(mVehicleStatus
                                    .Where(r => r.EstDeliveryDateValue.HasValue)
                                    .Select(r => new APPScheduleListItem { AppointmentDate = r.EstDeliveryDateValue.Value, AppointmentStatus = 6 })
                                    .ToList());
                                acvCalendar.SetAppointments(calendarItems);
                            });

                            // Runs after the inner action above, because that action ran inline,
                            // so the message is shown over the adapter that was just rebuilt.
                            if (mSelectedDate.HasValue)
                            {
                                if (appts.Count(x => x.AppointmentDate.Date == mSelectedDate) == 0)
                                {
                                    ListViewExtensions.ShowEmptyMessage(lvMyAppts, Messages.appt_noApptsOnDay, false);
                                }
                            }
                        }
                        else
                        {
                            // This empty adapter replaces the one set earlier on the ListView.
                            mListAdapter = new AppointmentsAdapter(mActivity, new List<APPScheduleListItem>(), mSelectedDate);
                            // Assigning the adapter keeps the ListView and mListAdapter in step,
                            // so chat unread updates and taps use this empty adapter.
                            lvMyAppts.Adapter = mListAdapter;
                            ListViewExtensions.ShowEmptyMessage(lvMyAppts, Messages.appt_client_noUpcomingAppts, false);
                        }
                        // Runs in both branches, so a successful download always leaves the list
                        // panned down below the calendar.
                        PanListDown();
                    });
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the data already in memory for the newly selected date, with no
        /// cache read or download.
        /// </summary>
        private void RefreshData()
        {
            if (mViewsInitialized)
            {
                ListViewExtensions.HideEmptyMessage(lvMyAppts);
                mListAdapter = new AppointmentsAdapter(mActivity, mMyAppointments, mSelectedDate);
                lvMyAppts.Adapter = mListAdapter;
                mListAdapter.NotifyDataSetChanged();

                // GetVehicleStatus also redraws the header, and the && short-circuit means that
                // happens only when a date is selected. The empty-day message appears only when
                // there are no vehicle statuses and no appointments on that day.
                if (mSelectedDate.HasValue && !GetVehicleStatus() && mMyAppointments.Count(x => x.AppointmentDate.Date == mSelectedDate.Value.Date) == 0)
                {
                    ListViewExtensions.ShowEmptyMessage(lvMyAppts, Messages.appt_noApptsOnDay, false);
                }
            }
        }

        private bool GetVehicleStatus()
        {
            bool hasStatus = false;
            // When there are no statuses the header is left as it was and false is returned.
            if (mVehicleStatus.Count > 0)
            {
                List<VehicleStatusReturn> statuses = mVehicleStatus.Where(r =>
                {
                    // Keeps only statuses with code "N" whose estimated delivery date falls on the
                    // selected day. Statuses without a delivery date are dropped.
                    if (r.CurrentStatusCode == "N")
                    {
                        if (r.EstDeliveryDateValue.HasValue)
                        {
                            return r.EstDeliveryDateValue.Value.Date == mSelectedDate.Value.Date;
                        }
                    }
                    return false;
                }).ToList();

                if (statuses != null)
                {
                    // The header is cleared before it is refilled, so switching dates never stacks
                    // old status rows. hasStatus becomes true once at least one row is added.
                    llVehicleStatus.RemoveAllViews();
                    foreach (VehicleStatusReturn status in statuses)
                    {
                        hasStatus = true;
                        ViewGroup statusLayout = (ViewGroup)LayoutInflater.From(mActivity).Inflate(2131493142, null);
                        VehicleStatusView statusView = new VehicleStatusView(statusLayout);
                        statusView.SetContent((BaseActivity)mActivity, status, true);
                        llVehicleStatus.AddView(statusLayout);
                    }
                }
            }
            return hasStatus;
        }

        private void IvToggleView_Click(object sender, EventArgs e)
        {
            // Toggles between the two positions using the recorded flag.
            if (mIsListUp)
            {
                PanListDown();
                return;
            }
            PanListUp();
        }

        private void PanListUp()
        {
            try
            {
                // The up position uses a fixed 100 in the second argument, where PanListDown uses
                // a value based on the calendar's height. If anything throws, the exception is
                // swallowed before mIsListUp changes, so the flag still shows the old position.
                mFloatingViewAnimation.Set(null, 100, null, null, 500);
                llFloatingView.StartAnimation(mFloatingViewAnimation);
                ivToggleView.SetImageDrawable(mActivity.GetDrawable(2131230844));
                mIsListUp = true;
            }
            catch (Exception)
            {
            }
        }

        private void PanListDown()
        {
            try
            {
                // Follows the calendar's measured height: a calendar measured at 800 gives 920.
                // Before layout MeasuredHeight is 0, which gives 120.
                mFloatingViewAnimation.Set(null, acvCalendar.MeasuredHeight + 120, null, null, 500);
                llFloatingView.StartAnimation(mFloatingViewAnimation);
                ivToggleView.SetImageDrawable(mActivity.GetDrawable(2131230848));
                mIsListUp = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moving to the previous or next period pans the list down so the calendar can be seen.
        /// </summary>
        void ICalendarChangeActionDelegate.TappedPrevious()
        {
            PanListDown();
        }

        void ICalendarChangeActionDelegate.TappedNext()
        {
            PanListDown();
        }

        void ICalendarChangeActionDelegate.SelectedDate(DateTime pDate)
        {
            // Only the date part is stored, which the day comparisons in RefreshData and
            // GetVehicleStatus depend on. The refresh uses data already in memory.
            mSelectedDate = pDate.Date;
            RefreshData();
        }
    }
}
