/*
 * Returns a company's loyalty tiers, per-service point entries and a referral point count, built
 * from a CoreReturn by the base generic FromCoreReturn.
 */
using TelleLio.Models.Models;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BILoyaltyTierReturn : GenericSvcReturn<BILoyaltyTierReturn>
    {
        public BILoyaltyTierReturn()
        {
            // Both lists start empty, so a return with no tiers has an empty Tiers list, not null.
            this.Tiers = new List<BILoyaltyTier>();
            this.Services = new List<BIServicePoints>();
        }

        public List<BILoyaltyTier> Tiers { get; set; }
        public List<BIServicePoints> Services { get; set; }
        public long ReferralPoints { get; set; }

        public static BILoyaltyTierReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return (BILoyaltyTierReturn)FromCoreReturn<BILoyaltyTierReturn>(pRet, pLang);
        }
    }
}
