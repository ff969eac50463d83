/*
 * Builds the rows of a category picker from services, favourites, service categories and packages,
 * then renders each row as its name. The constructor waits synchronously for SetData, so the list
 * is filled before the adapter is used. Rows come in a fixed order: the favourites row, then
 * categories by Sequence, then packages, then memberships. A later SetData call replaces the whole
 * list only at its end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;
using BookItCore.AppLocalization;
using SharedCore.DataServices.Implementation;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS
{
	/// A row of the category list: a service category, the favourites (Id 0), or the packages or
	/// memberships entry.
	public class CategoryListTableItem
	{
		/// <summary>
		/// 0 for the favourites row and also for the packages and memberships rows, which are told
		/// apart only by the two flags.
		/// </summary>
		public long Id;
		public string Name;
		public bool IsPackageCategory, IsMembershipCategory;
	}

	/// <summary>
	/// The service categories of the company that have services at the location (0: any), with the
	/// customer's favourites first and the packages and memberships entries last when asked for.
	/// </summary>
	public class CategoryAdapter : BaseAdapter<CategoryListTableItem>
	{
		readonly Activity mContext;
		List<CategoryListTableItem> mItems = new List<CategoryListTableItem>();

		public CategoryAdapter(Activity pContext, long pLocationId, bool pShowFavorites, bool pShowPackages, bool pShowMemberships)
		{
			mContext = pContext;
			// Blocks the calling thread until every data call in SetData has finished, so the
			// constructor returns with mItems complete.
			SetData(pLocationId, pShowFavorites, pShowPackages, pShowMemberships).GetAwaiter().GetResult();
		}

		public async Task SetData(long pLocationId, bool pShowFavorites, bool pShowPackages, bool pShowMemberships)
		{
			var auth = BookItApp.Auth;
			var items = new List<CategoryListTableItem>();
			// A service is kept when no location is asked for (0), when it lists no locations, or
			// when it lists this one; for location 5, a service with locations 3 and 5 is kept and
			// one with only 3 is dropped.
			var services = (await DataHelper.GetServices(auth)).Where(x => pLocationId == 0 || x.Locations == null || x.Locations.Count == 0 || x.Locations.Any(l => l.LocationId == pLocationId)).ToList();
			if (pShowFavorites && (await DataHelper.GetFavorites(auth)).Count > 0)
			{
				items.Add(new CategoryListTableItem { Id = 0, Name = Labels.usr_myFavorites });
			}
			var categories = await (await APPServiceCategoryService.NewService()).GetAll();
			// Only categories of the signed-in company that have at least one kept service appear,
			// and they appear in ascending Sequence.
			foreach (var cat in categories.Where(c => c.CompanyId == auth.CompanyId && services.Any(s => s.ServiceCategoryId == c.ServiceCategoryId)).OrderBy(c => c.Sequence))
			{
				items.Add(new CategoryListTableItem { Id = cat.ServiceCategoryId, Name = cat.Name });
			}
			if (pShowPackages || pShowMemberships)
			{
				var packages = await DataHelper.GetPackages(auth);
				if (pShowPackages && packages.Any(x => x.PackageType == PackageTypes.Package))
				{
					items.Add(new CategoryListTableItem { Name = Labels.menu_packages, IsPackageCategory = true });
				}
				if (pShowMemberships && packages.Any(x => x.PackageType == PackageTypes.Membership))
				{
					items.Add(new CategoryListTableItem { Name = Labels.menu_memberships, IsMembershipCategory = true });
				}
			}
			// The new list is built in a local and assigned at the end, so Count and the indexer
			// see either the old list or the finished new one.
			mItems = items;
		}

		public CategoryListTableItem GetCategory(int pPosition)
		{
			return mItems[pPosition];
		}

		public override CategoryListTableItem this[int position] => mItems[position];
		public override int Count => mItems.Count;
		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var tv = convertView as TextView ?? new TextView(mContext);
			tv.Text = mItems[position].Name;
			return tv;
		}
	}
}
