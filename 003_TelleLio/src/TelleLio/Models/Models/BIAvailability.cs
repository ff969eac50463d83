/*
 * Availability slot model for one service, location and employee on a date, with its time-of-day
 * fields serialized through TimeSpanJsonConverter.
 */
using TelleLio.Models.Converters;
using Newtonsoft.Json;
using System;

namespace TelleLio.Models.Models
{
    public class BIAvailability
    {
        /// <summary>
        /// JsonIgnore keeps CompanyId out of Newtonsoft JSON in both directions, so it stays 0
        /// after deserialization until set in code.
        /// </summary>
        [JsonIgnore]
        public long CompanyId { get; set; }

        public long ServiceId { get; set; }

        public long LocationId { get; set; }

        public string LocationName { get; set; }

        public long EmployeeId { get; set; }

        public string EmployeeName { get; set; }

        public DateTime Date { get; set; }

        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan IntStart { get; set; }

        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan IntEnd { get; set; }

        public DateTime LastTouch { get; set; }

        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan Offset { get; set; }

        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan StartTime { get; set; }

        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan EndTime { get; set; }

        public long AliasOrder { get; set; }

        public long? ClassScheduleId { get; set; }

        public Guid? GuestGrouptId { get; set; }

        public string AvailData { get; set; }
    }
}
