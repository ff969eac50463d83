/*
 * One customer's purchase of a post: ids, purchase time, the transaction, and tax, subtotal and
 * total. Transaction starts as an empty object. The three amounts are plain properties, and
 * nothing here computes Total from SubTotal and Tax.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BIPostPurchase : BaseModel
    {
        public BIPostPurchase() 
        {
            Transaction = new BITransactionHistory();
        }


        public long PostPurchaseId { get; set; }
        public long PostId { get; set; }
        public long CustomerId { get; set; }
        public DateTime PurchasedOn { get; set; }
        public BITransactionHistory Transaction { get; set; }
        public decimal Tax { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }

    }
}
