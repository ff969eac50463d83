/*
 * Service return wrapper holding a list of product group tiers, plus a separate tier price model.
 * FromCoreReturn converts a CoreReturn through the generic base helper.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIGlobalProductGroupTierReturn : GenericSvcReturn<BIGlobalProductGroupTierReturn>
    {
        /// <summary>
        /// Tiers starts empty so callers can enumerate it without a null check.
        /// </summary>
        public BIGlobalProductGroupTierReturn()
        {
            Tiers = new List<BIGlobalProductGroupTier>();
        }

        public List<BIGlobalProductGroupTier> Tiers { get; set; }

        /// <summary>
        /// The static new modifier hides the inherited FromCoreReturn so callers get a
        /// BIGlobalProductGroupTierReturn; it passes pRet and pLang to the generic overload.
        /// </summary>
        public static new BIGlobalProductGroupTierReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIGlobalProductGroupTierReturn>(pRet, pLang);
        }
    }

    public class BIGlobalTierPrice
    {
        public string GroupTierCode { get; set; }

        public string AppCode { get; set; }

        public bool Unlimited { get; set; }

        public long? Quantity { get; set; }

        public long? Maximum { get; set; }

        public decimal? AdditionalPrice { get; set; }

        public bool Optional { get; set; }

        public bool Fixed { get; set; }

        public long Sequence { get; set; }

        public string ProductItem { get; set; }

        public string ProductGroup { get; set; }

        public bool Active { get; set; }

        public decimal? AddDollarWithNewLoc { get; set; }

        public int? QtyIncWithNewLoc { get; set; }
    }
}
