/*
 * Mobile options for a service: an availability flag, a note, an extra price, free and maximum
 * distances, and a type and price for trips past the maximum. All numeric fields default to 0.
 */
namespace TelleLio.Models.Models
{
    public class BIServiceMobileOptions : BaseModel
    {
        public BIServiceMobileOptions()
        {
        }

        public long ServiceId { get; set; }

        public bool MobileAvailable { get; set; }

        public string MobileNote { get; set; }

        public decimal MobileAdditionalPrice { get; set; }

        public long MobileFreeDistance { get; set; }

        public long MobileMaxDistance { get; set; }

        public string MobileOutsideMaxType { get; set; }

        public decimal MobileOutsideMaxPrice { get; set; }
    }
}
