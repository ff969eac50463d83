/*
 * Renders one day's availability slots as text rows, one row per slot. Each row shows the start
 * and end times, with the employee's name on a second line when it is set. A null list becomes an
 * empty one, so Count is then 0.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// The free times of one day for the booking wizard: start to end and, where known, with whom.
	/// </summary>
	public class AWDateTimeAdapter : BaseAdapter<BIAvailability>
	{
		readonly Activity mContext;
		readonly List<BIAvailability> mItems;
		public DateTime? mSelectedDate;

		public AWDateTimeAdapter(Activity pContext, DateTime pDate, List<BIAvailability> pItems)
		{
			mContext = pContext;
			mItems = pItems ?? new List<BIAvailability>();
		}

		public BIAvailability GetItemFromPosition(int pPosition)
		{
			return mItems[pPosition];
		}

		public override BIAvailability this[int position] => mItems[position];
		public override int Count => mItems.Count;
		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = mItems[position];
			var tv = convertView as TextView ?? new TextView(mContext);
			// The TimeSpans are added to today's date only so the "t" format can print them as
			// clock times; 9:30 to 10:15 reads "9:30 AM - 10:15 AM" under an en-US culture.
			string time = $"{DateTime.Today.Add(item.StartTime):t} - {DateTime.Today.Add(item.EndTime):t}";
			tv.Text = string.IsNullOrEmpty(item.EmployeeName) ? time : time + "\n" + item.EmployeeName;
			return tv;
		}
	}
}
