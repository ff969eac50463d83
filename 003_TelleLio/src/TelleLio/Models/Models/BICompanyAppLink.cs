/*
 * A titled link for a company, grouped by a link type id.
 */
namespace TelleLio.Models.Models
{
	public class BICompanyAppLink : BaseModel
	{
		public long CompanyId { get; set; }
		public long LinkTypeId { get; set; }
		public string AppLink { get; set; }
		public string AppLinkTitle { get; set; }

		public BICompanyAppLink() { }
	}
}
