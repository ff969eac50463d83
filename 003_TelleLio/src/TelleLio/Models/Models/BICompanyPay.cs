/*
 * A company's payment settings: CloverPk and StripePk values, a PayPal email, a Stripe account and
 * an IsConnect flag.
 */
namespace TelleLio.Models.Models
{
	public class BICompanyPay : BaseModel
	{
		public string CloverPk { get; set; }

		public string StripePk { get; set; }
		public string PayPalEmail { get; set; }
		public string StripeAcct { get; set; }

		public bool IsConnect { get; set; }

		public BICompanyPay() { }
	}
}
