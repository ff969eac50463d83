/*
 * A request for one service's open slots over a range of days. It is narrowed by location, staff,
 * package, consult and add-ons, and it is signed through CoreRequestModel.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Asks for open slots of a service from StartDate for NumberOfDays.
    /// </summary>
    public class AvailabilityRequest : CoreRequestModel
    {
        public AvailabilityRequest() : base()
        {
            // The add-on list starts empty, so the request can be sent with no add-ons.
            AddOns = new List<BIAddOn>();
        }

        public long ServiceId { get; set; }
        public long LocationId { get; set; }
        public long EmployeeId { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Days are counted from StartDate; for example, a Monday StartDate with 7 covers that
        /// whole week.
        /// </summary>
        public int NumberOfDays { get; set; }
        public bool IsMobile { get; set; }
        public long PaddingInMinutes { get; set; }
        /// <summary>
        /// These nullable ids, and the ones below, may be left unset.
        /// </summary>
        public long? ClosestLocationId { get; set; }
        public long? PackagePurchaseId { get; set; }
        public List<BIAddOn> AddOns { get; set; }
        public bool BypassCanBook { get; set; }
        public long? ServiceConsultId { get; set; }
        public int? BookQty { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            // The values from GetDictionary are signed with pApiKey as they are.
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
