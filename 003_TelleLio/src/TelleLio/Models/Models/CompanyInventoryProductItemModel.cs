/*
 * Holds one product item with a value, a display-count flag and a sort sequence.
 */
namespace TelleLio.Models.Models
{
	public class CompanyInventoryProductItemModel
	{
		public CompanyInventoryProductItemModel() { }

		public string Value { get; set; }
		public string ProductItem { get; set; }
		public bool DisplayCount { get; set; }
		public long Sequence { get; set; }
	}
}
