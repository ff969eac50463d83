/*
 * Describes a product group tier with pricing, ordering and its tier prices and plans, whose lists
 * the constructor creates empty. HasProduct reports whether the tier includes an active price
 * entry for a given product code.
 */
namespace TelleLio.Models.Models
{
using TelleLio.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

    public class BIGlobalProductGroupTier : BaseModel
    {
        public BIGlobalProductGroupTier()
        {
            this.TierPrices = new List<BIGlobalTierPrice>();
            this.TierPlans = new List<BIGlobalTierPlan>();
        }

        public string GroupTierCode { get; set; }
        public string GroupTier { get; set; }
        public string Currency { get; set; }
        public decimal Price { get; set; }
        public Boolean Special { get; set; }
        public Boolean Active { get; set; }
        public String GroupTierDescription { get; set; }
        public Int64 Sequence { get; set; }
        public List<BIGlobalTierPrice> TierPrices { get; set; }
        public List<BIGlobalTierPlan> TierPlans { get; set; }

        /// <summary>
        /// Returns false for a null list; otherwise true when any active entry's AppCode matches,
        /// ignoring case under the current culture. Unlike BICompany.HasProduct, it never checks
        /// Quantity.
        /// </summary>
        public Boolean HasProduct(String pProduct)
        {
            return TierPrices == null ?
                 0 > 0 : TierPrices
                .Where(r => r.Active && r.AppCode.Equals(pProduct, StringComparison.CurrentCultureIgnoreCase)).Count() > 0;
        }
    }
}
