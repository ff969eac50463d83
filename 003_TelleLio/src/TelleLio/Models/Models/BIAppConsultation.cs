/*
 * Carries a consultation request's status, its service and location ids, and whether mobile
 * service was chosen.
 */
namespace TelleLio.Models.Models
{
    public class BIAppConsultation : BaseModel
    {
        #region Properties

        public int Status { get; set; }
        public long ServiceId { get; set; }
        public long LocationId { get; set; }
        public bool OptedMobileService { get; set; }
        public BIAddress MobileAddress { get; set; }

        #endregion Properties

        #region Constructors

        public BIAppConsultation()
        {
            // MobileAddress starts as an empty BIAddress, so it is not null after construction.
            MobileAddress = new BIAddress();
        }

        #endregion Constructors
    }
}
