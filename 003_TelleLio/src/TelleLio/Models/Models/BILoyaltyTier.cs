/*
 * Describes one loyalty tier of a company: name, short and long descriptions, a display color code
 * and a point range from PointsMin to PointsMax.
 */
namespace TelleLio.Models.Models
{
    public class BILoyaltyTier : BaseModel
    {
        #region Properties

        public long TierId { get; set; }
        public long CompanyId { get; set; }
        public string Name { get; set; }
        public string ShortDesc { get; set; }
        public string LongDesc { get; set; }
        /// <summary>
        /// ColorCode is a plain string, and no format is enforced here.
        /// </summary>
        public string ColorCode { get; set; }
        public long PointsMin { get; set; }
        public long PointsMax { get; set; }

        #endregion Properties

        #region Constructors

        public BILoyaltyTier()
        {
        }

        #endregion Constructors
    }
}
