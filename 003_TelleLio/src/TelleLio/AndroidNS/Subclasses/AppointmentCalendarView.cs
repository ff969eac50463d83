/*
 * Shows a month grid of days, and the grid, title and arrows all follow one shown month held in
 * mCurrentDate. Arrow taps move that month, and tapping a cell turns a grid position into a date.
 * Each change is pushed into AppointmentCalendarAdapter through SetupAdapter, which also re-checks
 * whether the arrows may move past the optional min and max months. Appointments and available
 * dates come in from outside and are handed to the adapter. An optional
 * ICalendarChangeActionDelegate is told about selections and month moves.
 */
using TelleLio.AndroidNS.Adapters;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Animation;
using Android.Graphics;
using Android.Util;
using SharedCore.Domain;
using TelleLio.AndroidNS.Delegates;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS.Subclasses
{
    public class AppointmentCalendarView : LinearLayout
    {
        Context mContext;
        View mRootView;
        AppointmentCalendarAdapter mAdapter;
        ImageView ivPrevMonth, ivNextMonth;
        ThemeTextView tvCurrentMonthYear;
        GridView gvCalendar;
        /// <summary>
        /// Starts as DateTime.Now with its time of day; cell dates built from it in ClickDate use
        /// only its year and month.
        /// </summary>
        public DateTime mCurrentDate;
        List<APPScheduleListItem> mAppointments;
        List<DateTime> mAvailableDates;

        /// <summary>
        /// Optional listener; every call on it is guarded by a null check, so leaving it unset is
        /// allowed.
        /// </summary>
        ICalendarChangeActionDelegate mChangeDelegate;

        /// <summary>
        /// Optional bounds compared by year and month only; a null bound leaves its arrow enabled.
        /// </summary>
        public DateTime? mMinDate;
        public DateTime? mMaxDate;

        public AppointmentCalendarView(Context context) : base(context)
        {
            init(context);
        }

        public AppointmentCalendarView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init(context);
        }

        public void SetChangeDelegate(ICalendarChangeActionDelegate pChangeDelegate)
        {
            mChangeDelegate = pChangeDelegate;
        }

        public DateTime GetCurrentDate()
        {
            return mCurrentDate;
        }

        /// <summary>
        /// Shared by both constructors: inflates the layout into this view and wires the arrow and
        /// cell handlers. It then starts the adapter on the current month with an empty appointment
        /// list, so the grid can draw before any data arrives.
        /// </summary>
        private void init(Context context)
        {
            mCurrentDate = DateTime.Now;
            mAppointments = new List<APPScheduleListItem>();

            mContext = context;
            mRootView = View.Inflate(context, Resource.Layout.appointmentcalendarview, this);

            ivPrevMonth = mRootView.FindViewById<ImageView>(Resource.Id.ivCalendarPrevMonth);
            ivNextMonth = mRootView.FindViewById<ImageView>(Resource.Id.ivCalendarNextMonth);

            tvCurrentMonthYear = mRootView.FindViewById<ThemeTextView>(Resource.Id.tvCurrentMonthYear);
            tvCurrentMonthYear.Type = LabelType.SubtitleText;

            gvCalendar = mRootView.FindViewById<GridView>(Resource.Id.gvCalendar);
            gvCalendar.ItemClick += ClickDate;

            tvCurrentMonthYear.Text = mCurrentDate.ToString("MMMM yyyy");

            ivPrevMonth.Click += IvPrevMonth_Click;
            ivNextMonth.Click += IvNextMonth_Click;

            mAdapter = new AppointmentCalendarAdapter(mContext, mCurrentDate, mAppointments);
            gvCalendar.Adapter = mAdapter;
        }

        public void SetMinDate(DateTime? pDate)
        {
            mMinDate = pDate;
            CheckDisableMinMaxDate();
        }

        public void SetMaxDate(DateTime? pDate)
        {
            mMaxDate = pDate;
            CheckDisableMinMaxDate();
        }

        /// <summary>
        /// Disables and dims an arrow to 30% only when the shown month is exactly the bound's
        /// month. For example, with mMinDate in March, showing March of the same year greys out the
        /// previous arrow, while April leaves it enabled. Enabled, Clickable and Alpha are set
        /// together in every branch, so a re-enabled arrow also looks active again.
        /// </summary>
        public void CheckDisableMinMaxDate()
        {
            if (mMinDate != null)
            {
                if (mMinDate.Value.Month == mCurrentDate.Month && mMinDate.Value.Year == mCurrentDate.Year)
                {
                    ivPrevMonth.Enabled = false;
                    ivPrevMonth.Clickable = false;
                    ivPrevMonth.Alpha = 0.3f;
                }
                else
                {
                    ivPrevMonth.Enabled = true;
                    ivPrevMonth.Clickable = true;
                    ivPrevMonth.Alpha = 1;
                }
            } else
            {
                ivPrevMonth.Enabled = true;
                ivPrevMonth.Clickable = true;
                ivPrevMonth.Alpha = 1;
            }

            if (mMaxDate != null)
            {
                if (mMaxDate.Value.Month == mCurrentDate.Month && mMaxDate.Value.Year == mCurrentDate.Year)
                {
                    ivNextMonth.Enabled = false;
                    ivNextMonth.Clickable = false;
                    ivNextMonth.Alpha = 0.3f;
                }
                else 
                {
                    ivNextMonth.Enabled = true;
                    ivNextMonth.Clickable = true;
                    ivNextMonth.Alpha = 1;
                }
            }
            else
            {
                ivNextMonth.Enabled = true;
                ivNextMonth.Clickable = true;
                ivNextMonth.Alpha = 1;
            }
        }

        /// <summary>
        /// Moves the shown month to pDate and refreshes the adapter for it before marking pDate as
        /// selected, so the selection applies to the freshly updated month; the delegate is told
        /// last.
        /// </summary>
        public void SelectDate(DateTime pDate)
        {
            mCurrentDate = pDate;
            tvCurrentMonthYear.Text = mCurrentDate.ToString("MMMM yyyy");
            SetupAdapter();
            mAdapter.SelectDate(pDate);
            mAdapter.NotifyDataSetChanged();
            if (mChangeDelegate != null)
            {
                mChangeDelegate.SelectedDate(pDate);
            }
        }

        void ClickDate(object sender, AdapterView.ItemClickEventArgs e)
        {
            if(mAdapter != null)
            {
                // Cells before the weekday index of the month's first day (Sunday is 0) are
                // treated as leading blanks and ignored. Example: a month starting on a Wednesday
                // gives startDay 3, so position 3 is day 1 and position 10 is day 8.
                int startDay = (int)new DateTime(mCurrentDate.Year, mCurrentDate.Month, 1).DayOfWeek;
                if(startDay <= e.Position)
                {
                    var day = e.Position - startDay + 1;
                    var date = new DateTime(mCurrentDate.Year, mCurrentDate.Month, day).Date;
                    SelectDate(date);
                }                
            }
        }

        /// <summary>
        /// Moves one month forward with AddMonths, which clamps the day, so a 31st becomes the last
        /// day of a shorter next month. The selection is not changed, and the delegate only hears
        /// TappedNext.
        /// </summary>
        private void IvNextMonth_Click(object sender, EventArgs e)
        {
            mCurrentDate = mCurrentDate.AddMonths(1);
            tvCurrentMonthYear.Text = mCurrentDate.ToString("MMMM yyyy");
            SetupAdapter();
            if (mChangeDelegate != null)
            {
                mChangeDelegate.TappedNext();
            }
        }

        private void IvPrevMonth_Click(object sender, EventArgs e)
        {
            mCurrentDate = mCurrentDate.AddMonths(-1);
            tvCurrentMonthYear.Text = mCurrentDate.ToString("MMMM yyyy");
            SetupAdapter();
            if (mChangeDelegate != null)
            {
                mChangeDelegate.TappedPrevious();
            }
        }

        /// <summary>
        /// Central refresh used by every month change: pushes the month and appointments to the
        /// adapter, redraws, and re-checks the arrow bounds for the new month.
        /// </summary>
        private void SetupAdapter()
        {
            mAdapter.UpdateData(mCurrentDate, mAppointments);
            mAdapter.NotifyDataSetChanged();
            CheckDisableMinMaxDate();
        }

        /// <summary>
        /// Keeps the caller's list itself, not a copy, and redraws the grid with it.
        /// </summary>
        public void SetAppointments(List<APPScheduleListItem> pAppts)
        {
            mAppointments = pAppts;
            SetupAdapter();
        }

        /// <summary>
        /// Stores the dates and, if asked, jumps to and selects the first date in list order, which
        /// need not be the earliest. It then passes the dates to the adapter. pDates must not be
        /// null when pSetFirstAvailable is true, since its Count is read.
        /// </summary>
        public void SetAvailableDates(List<DateTime> pDates, bool pSetFirstAvailable = false)
        {
            mAvailableDates = pDates;
            if (pSetFirstAvailable && pDates.Count > 0)
            {
                var firstDate = pDates.First();
                mCurrentDate = firstDate;
                SelectDate(firstDate);
                tvCurrentMonthYear.Text = mCurrentDate.ToString("MMMM yyyy");
                SetupAdapter();
            }
            mAdapter.ShowAvailableDates(pDates);
            mAdapter.NotifyDataSetChanged();
        }
    }
}
