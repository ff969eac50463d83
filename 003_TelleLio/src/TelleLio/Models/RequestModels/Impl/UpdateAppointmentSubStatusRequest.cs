using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Confirms, cancels or reports arrival for an appointment; Source says where it came from.
    /// </summary>
    public class UpdateAppointmentSubStatusRequest : CoreRequestModel
    {
        public UpdateAppointmentSubStatusRequest() : base()
        {
        }

        public long AppointmentId { get; set; }
        public bool Confirmed { get; set; }
        public bool Cancelled { get; set; }
        public bool Arrived { get; set; }
        public long Source { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
