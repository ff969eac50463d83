/*
 * Flattened appointment record for calendar sync, with customer, employee, location and service
 * details copied in as plain fields rather than object references.
 */
using TelleLio.Models.Converters;
using Newtonsoft.Json;
using System;

namespace TelleLio.Models.Models
{
    public class BICalSyncAppointment : BaseSchedulableModel
    {
        public BICalSyncAppointment() { }

        public long AppointmentId { get; set; }
        public DateTime AppointmentDate { get; set; }
        /// <summary>
        /// StartTime and EndTime are held apart from AppointmentDate as TimeSpans and go through
        /// TimeSpanJsonConverter instead of the default JSON TimeSpan handling; LocationTimeZone is
        /// a separate string, and nothing here combines them.
        /// </summary>
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan StartTime { get; set; }
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan EndTime { get; set; }
        public long CustomerId { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        public string CustomerPhoneCountryCode { get; set; }
        public string CustomerPhone { get; set; }
        public string CustomerEmail { get; set; }
        public long EmployeeId { get; set; }
        public string EmployeeFirstName { get; set; }
        public string EmployeeLastName { get; set; }
        public long LocationId { get; set; }
        public string LocationName { get; set; }
        public string LocationTimeZone { get; set; }
        public string SpecialRequests { get; set; }
        public string ServiceName { get; set; }
        public int? Qty { get; set; }
    }
}
