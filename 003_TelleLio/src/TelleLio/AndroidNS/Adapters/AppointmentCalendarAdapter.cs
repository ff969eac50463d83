using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using SharedCore.Domain;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// The day cells of one month, weeks starting on Sunday: blank cells before the 1st, then one
	/// cell a day. The selected day is bold, days with appointments are marked with a dot, and when
	/// available dates are given the other days are greyed.
	/// </summary>
	public class AppointmentCalendarAdapter : BaseAdapter<string>
	{
		readonly Context mContext;
		DateTime mMonth;
		DateTime? mSelectedDate;
		List<APPScheduleListItem> mAppointments;
		List<DateTime> mAvailableDates;

		public AppointmentCalendarAdapter(Context pContext, DateTime pMonth, List<APPScheduleListItem> pAppointments)
		{
			mContext = pContext;
			UpdateData(pMonth, pAppointments);
		}

		int StartDay => (int)new DateTime(mMonth.Year, mMonth.Month, 1).DayOfWeek;

		public void UpdateData(DateTime pMonth, List<APPScheduleListItem> pAppointments)
		{
			mMonth = pMonth;
			mAppointments = pAppointments ?? new List<APPScheduleListItem>();
		}

		public void SelectDate(DateTime pDate)
		{
			mSelectedDate = pDate.Date;
		}

		public void ShowAvailableDates(List<DateTime> pDates)
		{
			mAvailableDates = pDates?.Select(x => x.Date).ToList();
		}

		public override string this[int position] => position < StartDay ? "" : (position - StartDay + 1).ToString();
		public override int Count => StartDay + DateTime.DaysInMonth(mMonth.Year, mMonth.Month);
		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var tv = convertView as TextView ?? new TextView(mContext) { Gravity = GravityFlags.Center };
			tv.Text = this[position];
			tv.SetTypeface(null, TypefaceStyle.Normal);
			tv.SetTextColor(Color.Black);
			if (position >= StartDay)
			{
				var date = new DateTime(mMonth.Year, mMonth.Month, position - StartDay + 1);
				if (mAppointments.Any(x => x.AppointmentDate.Date == date))
				{
					tv.Text += "\n•";
				}
				if (mSelectedDate == date)
				{
					tv.SetTypeface(null, TypefaceStyle.Bold);
				}
				else if (mAvailableDates != null && !mAvailableDates.Contains(date))
				{
					tv.SetTextColor(Color.Gray);
				}
			}
			return tv;
		}
	}
}
