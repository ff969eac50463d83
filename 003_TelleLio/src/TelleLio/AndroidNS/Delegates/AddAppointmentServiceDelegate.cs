using SharedCore.Domain;
using System;
using System.Collections.Generic;
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS.Delegates
{
    /// <summary>
    /// Holds the first appointment request so further services can be booked against the same
    /// store, date and location choice.
    /// </summary>
    public class AddAppointmentServiceDelegate
    {
        /// <summary>
        /// Used to build a cart with multiple appointment requests against the same store in the Appointment booking calendar
        /// </summary>
        public List<long> AllRequestServiceIds { get; set; }
        public long OriginalRequestServiceId { get; set; }
        public BICompanyLocation OriginalRequestStoreLocation { get; set; }
        public bool OriginalRequestIsMobile { get; set; }
        /// <summary>
        /// Used together with OriginalRequestIsMobile for requests served at the customer's
        /// address.
        /// </summary>
        public APPAddress OriginalRequestMobileAddress { get; set; }
        public DateTime OriginalRequestAppointmentDate { get; set; }
    }
}
