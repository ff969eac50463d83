/*
 * Holds a coupon's validity, name, amount off and currency, a percentage flag, its duration,
 * redemption counts, an optional redeem-by date and a message.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BICoupon : BaseModel
    {
        #region Properties

        public long CouponId { get; set; }
        public Boolean IsValid { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public Decimal AmountOff { get; set; }
        public String Currency { get; set; }
        public Boolean IsPct { get; set; }
        public String Duration { get; set; }
        /// <summary>
        /// MaxRedemptions and RedeemBy are nullable, so an unset limit or date is kept apart from
        /// zero or a real date.
        /// </summary>
        public Int64? MaxRedemptions { get; set; }
        public Int64 TimesRedeemed { get; set; }
        public DateTime? RedeemBy { get; set; }
        public String Message { get; set; }

        #endregion Properties

        #region Constructors

        #endregion Constructors
    }
}
