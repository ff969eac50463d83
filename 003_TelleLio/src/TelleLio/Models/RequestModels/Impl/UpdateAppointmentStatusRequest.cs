using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Changes an appointment's date and times, with the quote that prices the change.
    /// </summary>
    public class UpdateAppointmentStatusRequest : CoreRequestModel
    {
        public UpdateAppointmentStatusRequest() : base()
        {
        }

        public long AppointmentId { get; set; }
        public long? QuoteId { get; set; }
        public DateTime AppointmentDate { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
