/*
 * Records one payment transaction for a company, with amount, date, description and how it was
 * paid.
 */
namespace TelleLio.Models.Models
{
using System;

	public class BITransactionHistory : BaseModel
	{
		public long TransactionId { get; set; }
		public long CompanyId { get; set; }
		public string TransactionUid { get; set; }
		public string PaymentType { get; set; }
		public string PaidWith { get; set; }
		public decimal AmountPaid { get; set; }
		public DateTime TransactionDate { get; set; }
		public string TransactionDescription { get; set; }
		/// <summary>
		/// Not created by the constructor, so it is null unless a caller sets it.
		/// </summary>
		public BIUserPayment PaymentSource { get; set; }

		public BITransactionHistory()
		{
		}
	}
}
