/*
 * Names a product group with a sort sequence. Equality and hashing use only the group name without
 * regard to case, so hash-based sets and dictionaries treat such names as one group.
 */
namespace TelleLio.Models.Models
{
	public class CompanyInventoryProductGroupModel
	{
		public CompanyInventoryProductGroupModel() { }

		public CompanyInventoryProductGroupModel(string ProductGroup)
		{
			this.ProductGroup = ProductGroup;
		}

		public string ProductGroup { get; set; }
		public long Sequence { get; set; }

		/// <summary>
		/// Compares ProductGroup with ordinal case-insensitive rules and ignores Sequence; for
		/// example, "Hair" with sequence 1 equals "HAIR" with sequence 5.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is CompanyInventoryProductGroupModel))
			{
				return false;
			}
			var model = ((CompanyInventoryProductGroupModel)obj);
			return System.StringComparer.OrdinalIgnoreCase.Equals(
				this.ProductGroup, model.ProductGroup);
		}

		/// <summary>
		/// Uses the same case-insensitive comparer as Equals, so equal groups produce equal hash
		/// codes.
		/// </summary>
		public override int GetHashCode()
		{
			return System.StringComparer.OrdinalIgnoreCase.GetHashCode(
				this.ProductGroup);

		}

	}
}
