/*
 * Holds a package's redemption settings: a redeemable flag and one redeem flag per weekday, which
 * BIPackage.IsAvailableOn reads by day number.
 */
namespace TelleLio.Models.Models
{
    public class BIPackageOptions : BaseModel
    {
        #region Properties

        public long PackageId { get; set; }
        public bool IsRedeemable { get; set; }
        /// <summary>
        /// All day flags default to false, so a new instance allows no day until the flags are set.
        /// </summary>
        public bool RedeemSunday { get; set; }
        public bool RedeemMonday { get; set; }
        public bool RedeemTuesday { get; set; }
        public bool RedeemWednesday { get; set; }
        public bool RedeemThursday { get; set; }
        public bool RedeemFriday { get; set; }
        public bool RedeemSaturday { get; set; }

        #endregion Properties

        #region Constructors

        public BIPackageOptions()
        {
        }

        #endregion Constructors
    }
}
