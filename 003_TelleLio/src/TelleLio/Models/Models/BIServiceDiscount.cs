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
        #endregion Properties

        #region Constructors

        public BIServiceDiscount()
        {
        }

        #endregion Constructors
    }
}
