/*
 * Carries the data for a consultation request on a service: instructions, how many photos are
 * required, the photo bytes, and flags for enabling booking or suggesting another service.
 */
using System.Collections.Generic;

namespace SharedCore.Domain
{
    public class APPConsultation
    {
        public APPConsultation() { }

        public long ServiceId { get; set; }
        public string ServiceName { get; set; }
        public string Instructions { get; set; }

        public long PhotosRequiredCount { get; set; }

        public List<byte[]> PhotosRequired { get; set; }

        public bool EnableBooking { get; set; }

        public bool SuggestedOtherService { get; set; }

    }
}
