/*
 * Product model extending BITaxableItem with price, stock, source, discount and tax fields; the
 * constructor sets the inherited TaxRates to an empty list.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIProduct : BITaxableItem
    {
        public BIProduct()
        {
            TaxRates = new List<BITaxRate>();
        }

        public long ProductId { get; set; }
        public long CompanyId { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// PricePerUnit is nullable, unlike Price, so null marks it as unset rather than zero.
        /// </summary>
        public decimal? PricePerUnit { get; set; }
        public bool IsLeftOverPrice { get; set; }
        public decimal Deposit { get; set; }
        public bool Active { get; set; }
        public string Code { get; set; }
        public string SKU { get; set; }
        public int PriceType { get; set; }
        /// <summary>
        /// QuantityInStock is a decimal while StockCount is a long, so stock can be held as a
        /// fraction in one and as a whole count in the other; RequestedQuantity is also a decimal.
        /// </summary>
        public decimal QuantityInStock { get; set; }
        public long StockCount { get; set; }
        public bool Available { get; set; }
        public bool Automanaged { get; set; }
        public decimal Cost { get; set; }
        public bool IsExternal { get; set; }
        public int Source { get; set; }
        public string ExternalId { get; set; }
        public bool Hidden { get; set; }
        public decimal RequestedQuantity { get; set; }
        public decimal TaxToDeduct { get; set; }
        public bool NegativeOk { get; set; }
        public bool NotRevenue { get; set; }
        public decimal DiscountAmount { get; set; }
        public bool HasDiscountOverride { get; set; }
        public bool HasExternalDiscount { get; set; }
        public decimal Weight { get; set; }
        public decimal Prepaid { get; set; }
        public bool IsDefaultTaxRates { get; set; }
    }
}
