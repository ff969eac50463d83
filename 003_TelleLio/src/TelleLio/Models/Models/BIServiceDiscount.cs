using System;

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Discount offered on a class through BIClass.DiscountCodes. The Discounted* amounts are
    /// stored as given; nothing in this class derives them.
    /// </summary>
    public class BIServiceDiscount : BaseModel
    {
        #region Properties

        public long DiscountId { get; set; }
        public string DiscountCode { get; set; }
        public long PointsToRedeem { get; set; }
        public string DiscountType { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal DiscountedTotalPrice { get; set; }
        public decimal DiscountedTaxAmount { get; set; }
        public decimal DiscountedPriceNoTax { get; set; }
        public Boolean IsPromoCode { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Set when the discount redeems a package (with PackageId and PackagePurchaseId); empty for a coupon.
        /// </summary>
        public string VirtualCode { get; set; }
        public long? PackageId { get; set; }
        public long? PackagePurchaseId { get; set; }
        #endregion Properties

        #region Constructors

        public BIServiceDiscount()
        {
        }

        #endregion Constructors

        /// <summary>
        /// The discount as a coupon; the coupon id is the DiscountId.
        /// </summary>
        public BICoupon ToBICoupon()
        {
            return new BICoupon { CouponId = DiscountId, Name = Title, AmountOff = DiscountAmount };
        }
    }
}
