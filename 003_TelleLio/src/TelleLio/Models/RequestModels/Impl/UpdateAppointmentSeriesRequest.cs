/*
 * Request to change an appointment series group from a given date onward. It carries a day shift,
 * an optional new service, times and price, plus archive and customer-notification flags.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class UpdateAppointmentSeriesRequest : CoreRequestModel
    {
        public UpdateAppointmentSeriesRequest()
        {
        }

        public long GroupId { get; set; }
        public DateTime UpdateFrom { get; set; }
        public int DayAdvancement { get; set; }
        /// <summary>
        /// Nullable fields default to null and DayAdvancement to 0; nothing here checks StartTime
        /// against EndTime.
        /// </summary>
        public long? ServiceId { get; set; }
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? EndTime { get; set; }
        public decimal? Price { get; set; }
        public bool ArchiveIfCancelled { get; set; }
        public bool ShouldNotifyCustomer { get; set; }

        public override void BuildSigningString(string pApiKey)
        {

            Dictionary<string, string> values = base.GetDictionary();

            GenerateSigningString(pApiKey, values);
        }

        public new bool Validate()
        {
            bool parentValidation = base.Validate();
            bool returnValue = parentValidation;

            return returnValue;
        }
    }
}
