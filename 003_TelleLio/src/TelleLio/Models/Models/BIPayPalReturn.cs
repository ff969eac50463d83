/*
 * Carries the outcome of a PayPal call as a transaction id, status, authorization URL, success
 * flag and message.
 */
namespace TelleLio.Models.Models
{
	public class BIPayPalReturn
	{
		public BIPayPalReturn()
		{
		}

		public string TransactionId { get; set; }
		public string Status { get; set; }
		public string AuthUrl { get; set; }
		public bool Success { get; set; }
		public string Message { get; set; }
	}
}
