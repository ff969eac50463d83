/*
 * Holds a service's cancellation rules: the time window in hours, the cancellation and no-show
 * charges, acceptance flags and a message.
 */
namespace TelleLio.Models.Models
{
    public class BIServiceCancellationOptions : BaseModel
    {
        #region Properties

        public decimal CancellationTimeHrs { get; set; }
        /// <summary>
        /// BIClass.IsCreditCardRequired treats any CancellationCharge above 0 as needing a card,
        /// even when no payment is required.
        /// </summary>
        public decimal CancellationCharge { get; set; }
        public decimal NoShowCharge { get; set; }
        public bool CancellationAcceptanceRequired { get; set; }
        public bool CancellationToBeAgreed { get; set; }
        public string CancellationMessage { get; set; }
        public long ServiceId { get; set; }

        #endregion Properties

        #region Constructors

        public BIServiceCancellationOptions()
        {
        }

        #endregion Constructors
    }
}
