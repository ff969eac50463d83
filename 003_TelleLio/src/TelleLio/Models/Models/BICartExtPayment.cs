/*
 * Ties a payment amount of a given payment type to a cart by CartId, with an optional transaction
 * date and a description.
 */
using System;

namespace TelleLio.Models.Models
{
	public class BICartExtPayment : BaseModel
	{
        public BICartExtPayment()
        {
        }

        public Int64 CartId { get; set; }

        public Int64 PaymentTypeId { get; set; }

        public String PaymentType { get; set; }
		
        public decimal Amount { get; set; }

        public DateTime? TransactionDate { get; set; }
		
        public String TransactionDescription { get; set; }
	}
}
