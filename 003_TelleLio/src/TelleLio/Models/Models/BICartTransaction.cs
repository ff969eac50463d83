/*
 * Links a transaction to a cart by CartId, with its type as text, the amount, an optional date and
 * a description.
 */
using System;

namespace TelleLio.Models.Models
{
	public class BICartTransaction : BaseModel
	{
        public BICartTransaction()
        {
           
        }

        public Int64 CartId { get; set; }
        
        public Int64 TransactionId { get; set; }
		
        public String TransactionType { get; set; }
		
        public decimal Amount { get; set; }
		
        public DateTime? TransactionDate { get; set; }
		
        public String TransactionDescription { get; set; }
	}
}
