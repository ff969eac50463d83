/*
 * Renders businesses from a search as text rows. Each row shows the name, then a second line with
 * the location and country that are not empty, joined by ", ".
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// Businesses found by name: each row shows the name and where it is (with the distance when
	/// the location is known).
	/// </summary>
	public class CompaniesAdapter : BaseAdapter<CompanyView>
	{
		readonly Activity mContext;
		readonly List<CompanyView> mItems;
		readonly bool mHasLocation;
		readonly string mSearchText;

		public CompaniesAdapter(Activity pContext, List<CompanyView> pItems, bool pHasLocation, string pSearchText)
		{
			mContext = pContext;
			mItems = pItems ?? new List<CompanyView>();
			mHasLocation = pHasLocation;
			mSearchText = pSearchText;
		}

		public override CompanyView this[int position] => mItems[position];
		public override int Count => mItems.Count;
		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = mItems[position];
			var tv = convertView as TextView ?? new TextView(mContext);
			string where = string.Join(", ", new[] { item.Location, item.Country }.Where(x => !string.IsNullOrEmpty(x)));
			// The distance is added only when the caller has a location and the distance is
			// positive, with at most one decimal: 12.34 gives " (12.3 km)" and 5 gives " (5 km)".
			if (mHasLocation && item.Distance > 0)
			{
				where += $" ({item.Distance:0.#} km)";
			}
			// With no location, country or distance text, the row is the name alone on one line.
			tv.Text = string.IsNullOrEmpty(where) ? item.Name : item.Name + "\n" + where;
			return tv;
		}
	}
}
