/*
 * Describes a loyalty or promo discount: its type and amount, the points needed to redeem it, the
 * codes that trigger it, the service ids it covers, a redemption limit, and flags for which item
 * kinds it applies to.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BILoyaltyDiscount : BaseModel
    {
        public BILoyaltyDiscount()
        {
            // DiscountCodes and Services start empty, but DiscountAssignments is not created here
            // and starts null.
            this.DiscountCodes = new List<string>();
            this.Services = new List<long>();
        }

        public long CompanyId { get; set; }
        public long DiscountId { get; set; }
        public string DiscountType { get; set; }
        public decimal DiscountAmount { get; set; }
        public long PointsToRedeem { get; set; }
        public List<string> DiscountCodes { get; set; }
        public bool Include { get; set; }
        public List<long> Services { get; set; }
        public bool Referral { get; set; }
        public long MaxRedemptions { get; set; }
        public bool SelectedServicesIncluded { get; set; }
        public bool SelectedClassesIncluded { get; set; }
        public bool SelectedAddOnsIncluded { get; set; }
        public bool SelectedPackagesIncluded { get; set; }
        public ICollection<BILoyaltyDiscountAssignment> DiscountAssignments { get; set; }
        public bool IsPromoCode { get; set; }
    }
}
