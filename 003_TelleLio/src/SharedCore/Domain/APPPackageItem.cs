/*
 * Stores one package item as a sqlite-net row keyed by ItemId, with Amount and Remaining counts
 * and equality on ItemId.
 */
using System; 
using SQLite; 
using TelleLio.Models.Models;
 
namespace SharedCore.Domain
{
	public class APPPackageItem
	{
		[PrimaryKey]
		public long ItemId { get; set; }
		public string ItemName { get; set; }
		public long MyPackageId { get; set; }
		public int PackageType { get; set; }
		public int Amount { get; set; }
		public int Remaining { get; set; }

		/// <summary>
		/// Sets the numeric fields to zero explicitly; ItemName is left null.
		/// </summary>
		public APPPackageItem()
		{
			this.ItemId = 0;
			this.MyPackageId = 0;
			this.PackageType = 0;
			this.Amount = 0;
			this.Remaining = 0; 
		}
		
		/// <summary>
		/// Hashes by ItemId only, so two items sharing an ItemId land in the same bucket and,
		/// through Equals, count as one.
		/// </summary>
		public override int GetHashCode()
		{
			return this.ItemId.GetHashCode();	
		}
		
		/// <summary>
		/// Passing null or any other type returns false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is APPPackageItem))
            {
                return false;
			}
			var bracket = obj as APPPackageItem;
            if (bracket == null) return false;
            return this.ItemId.Equals(bracket.ItemId);
		}
	}
}
