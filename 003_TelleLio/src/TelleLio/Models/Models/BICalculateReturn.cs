/*
 * Wraps a price calculation result: the tier plan and price, per-product BICalculate lines in
 * Details, tax, coupon discount, and pre-discount, discounted and total prices. It extends
 * GenericSvcReturn and is built from a CoreReturn by the base class's generic FromCoreReturn.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BICalculateReturn : GenericSvcReturn<BICalculateReturn>
    {
        public BICalculateReturn()
        {
            // Details starts empty, so callers can add lines without a null check.
            Details = new List<BICalculate>();
        }

        public BIStripePlan TierPlan { get; set; }
        public Decimal TierPrice { get; set; }
        public List<BICalculate> Details { get; set; }
        public Decimal Tax { get; set; }
        public Decimal CouponDiscount { get; set; }
        public Decimal PreDiscountPrice { get; set; }
        public Decimal DiscountedPrice { get; set; }
        public Decimal TotalPrice { get; set; }
        public BICoupon Coupon { get; set; }
        public String Currency { get; set; }
        public BIGlobalProductGroupTier Tier { get; set; }

        public static BICalculateReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            // The base method's result is cast to this type, and the cast throws
            // InvalidCastException if the object is of another type.
            return (BICalculateReturn)FromCoreReturn<BICalculateReturn>(pRet, pLang);
        }
    }
}
