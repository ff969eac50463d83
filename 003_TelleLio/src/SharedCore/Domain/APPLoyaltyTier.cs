/*
 * Represents a loyalty tier with a point range and a display colour, stored in SQLite by TierId.
 * The constructor renames server fields: ColorCode becomes Color, and ShortDesc and LongDesc
 * become ShortDescription and Description. Equality and hashing use TierId only.
 */
using System;
using TelleLio.Models.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SharedCore.Domain
{
	public class APPLoyaltyTier
	{
		public APPLoyaltyTier()
		{
		}
		public APPLoyaltyTier(BILoyaltyTier pRet)
		{
			TierId = pRet.TierId;
			CompanyId = pRet.CompanyId;
			Name = pRet.Name;
			Color = pRet.ColorCode;
			PointsMax = pRet.PointsMax;
			PointsMin = pRet.PointsMin;
			ShortDescription = pRet.ShortDesc;
			Description = pRet.LongDesc;
		}

		[PrimaryKey]
		public long TierId { get; set; }
		public long CompanyId { get; set; }

		public string Name { get; set; }
		public string Color { get; set; }
		public long PointsMax { get; set; }
		public long PointsMin { get; set; }
		public string ShortDescription { get; set; }
		public string Description { get; set; }

		public override int GetHashCode()
		{
			return this.TierId.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			if (!(obj is APPLoyaltyTier))
				return false;

			return TierId.Equals(((APPLoyaltyTier)obj).TierId);
		}

	}
}
