/*
 * Renders activity history entries as three-line text rows (name, description, short date and
 * time) in the order the list was given. An entry dated after mLastSeen is drawn bold and the
 * others normal.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using SharedCore.Domain;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// The customer's activity history, newest as given; entries after the last visit are marked
	/// as new.
	/// </summary>
	public class HistoryAdapter : BaseAdapter<APPActivityHistory>
	{
		readonly Activity mContext;
		readonly DateTime mLastSeen;
		public List<APPActivityHistory> histories;

		public HistoryAdapter(Activity pContext, List<APPActivityHistory> pHistories, DateTime pLastSeen)
		{
			mContext = pContext;
			histories = pHistories ?? new List<APPActivityHistory>();
			mLastSeen = pLastSeen;
		}

		public override APPActivityHistory this[int position] => histories[position];
		public override int Count => histories.Count;
		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = histories[position];
			var tv = convertView as TextView ?? new TextView(mContext);
			tv.Text = $"{item.Name}\n{item.Description}\n{item.Date:g}";
			// The typeface is set on every call, both ways, because a recycled TextView would
			// otherwise keep the bold style of the row it showed before.
			tv.SetTypeface(null, item.Date > mLastSeen ? TypefaceStyle.Bold : TypefaceStyle.Normal);
			return tv;
		}
	}
}
