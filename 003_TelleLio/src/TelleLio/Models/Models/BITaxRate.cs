/*
 * One tax rate with its type, whether it is included and default, and its API ids. Once applied to
 * an item, it also holds the resulting tax, basis, price and discount amounts, a transaction id,
 * prepaid and redeemed flags and an optional balance recalculation amount.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BITaxRate : BaseModel
    {
        public BITaxRate()
        {

        }

        public Int64? TaxId { get; set; }

        public String TaxName { get; set; }

        public String TaxType { get; set; }

        public decimal TaxRate { get; set; }

        public Boolean IsIncluded { get; set; }

		/// <summary>
		/// Starts as true, so a new rate counts as exempted until it is set to false or null.
		/// </summary>
		public Boolean? TaxExempted { get; set; } = true;

		public Boolean IsDefault { get; set; }

		public String APITypeId { get; set; }

		public String APIUID { get; set; }

        public decimal TaxAmount { get; set; }

        public decimal BasisAmount { get; set; }

        public decimal PriceAmount { get; set; }

        public decimal DiscountAmount { get; set; }

        public long TaxTransactionId { get; set; }

        public bool IsPrePaid { get; set; }

        public bool IsRedeemed { get; set; }

        public Decimal? BalanceRecalculationDue { get; set; }
    }
}
