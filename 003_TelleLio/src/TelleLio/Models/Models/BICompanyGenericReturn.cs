/*
 * Basic company facts plus a CanRegister flag. Unlike the other result types, it derives from
 * BaseModel.
 */
namespace TelleLio.Models.Models
{
	public class BICompanyGenericReturn : BaseModel
	{
		public long CompanyId { get; set; }
		public string CompanyName { get; set; }
		public string Country { get; set; }
		public bool CanRegister { get; set; }

		public BICompanyGenericReturn() : base() 
		{

		}
	}
}
