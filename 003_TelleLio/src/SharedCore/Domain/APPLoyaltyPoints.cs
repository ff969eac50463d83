/*
 * Holds a company's loyalty points record, stored by Id in SQLite, with a title and a point count;
 * equality and hashing use Id alone.
 */
using System;
using TelleLio.Models.Models;
using SQLite;

namespace SharedCore.Domain
{
	public class APPLoyaltyPoints
	{
		[PrimaryKey]
		public long Id { get; set; }

		public long CompanyId { get; set; }
		public string Title { get; set; }
		public long Points { get; set; }
		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			if (!(obj is APPLoyaltyPoints))
				return false;

			return Id.Equals(((APPLoyaltyPoints)obj).Id);
		}

		
	}
}
