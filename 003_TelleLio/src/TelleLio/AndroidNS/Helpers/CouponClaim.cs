using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.DataServices;
using SQLite;

namespace TelleLio.AndroidNS.Helpers
{
	/// How often this device has used a coupon, kept locally.
	public class CouponClaim
	{
		[PrimaryKey]
		public int CouponId { get; set; }
		public long CompanyId { get; set; }
		public int? UseCount { get; set; }
		public DateTime LastUseTime { get; set; }
	}

	/// <summary>
	/// The local coupon claims. Edits and inserts are queued and written by SaveChanges.
	/// </summary>
	public class IATCouponClaim : SharedCore.DataServices.Data<CouponClaim>
	{
		readonly List<CouponClaim> mEdits = new List<CouponClaim>(), mInserts = new List<CouponClaim>();

		public static async Task<IATCouponClaim> NewService()
		{
			var service = new IATCouponClaim();
			await service.Init();
			service.CreateTable<CouponClaim>("CouponClaim");
			return service;
		}

		public Task<CouponClaim> GetByPrimaryKey(long pCouponId)
		{
			return GetById(pCouponId);
		}

		public void ApplyEdits(CouponClaim pItem) { mEdits.Add(pItem); }
		public void ApplyInserts(CouponClaim pItem) { mInserts.Add(pItem); }

		public async Task SaveChanges()
		{
			foreach (var item in mEdits) { await InsertOrReplace(item); }
			foreach (var item in mInserts) { await InsertOrReplace(item); }
			mEdits.Clear();
			mInserts.Clear();
		}
	}
}
