/*
 * Appointment notification payload. On top of the base subject and body, it adds service, status,
 * location, employee, client, date and time, card, pre-tax total and processing-window fields.
 */
using TelleLio.Models.Converters;
using Newtonsoft.Json;
using System;

namespace TelleLio.NotificationModels.FormattedNotification.Models
{
    public class AppointmentNotificationModel: BaseNotificationModel
    {
        public long ServiceId { get; set; }
        public string ServiceName { get; set; }
        public long AppointmentId { get; set; }
        public string AppointmentStatus { get; set; }
        public long AppointmentStatusId { get; set; }
        public long LocationId { get; set; }
        public string LocationName { get; set; }
        public long EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public long ClientId { get; set; }
        public string ClientFirstName { get; set; }
        public string ClientLastName { get; set; }
        public DateTime AppointmentDate { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public string CardId { get; set; }
        public decimal TotalBeforeTax { get; set; }
        public bool CanCancel { get; set; }
        public bool HasProcessingTime { get; set; }
        public DateTime? ProcessingStart { get; set; }
        public DateTime? ProcessingEnd { get; set; }

        /// <summary>
        /// Newtonsoft.Json uses TimeSpanJsonConverter for these two nullable TimeSpan properties.
        /// The other TimeSpan properties, StartTime and EndTime, use the serializer's default
        /// handling.
        /// </summary>
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan? ProcessingStartTime { get; set; }
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan? ProcessingEndTime { get; set; }
        /// <summary>
        /// The processing window appears in DateTime?, TimeSpan? and string forms. Nothing here
        /// keeps them in step, so whoever fills the model must set each one.
        /// </summary>
        public string ProcessingStartStr { get; set; }
        public string ProcessingEndStr { get; set; }
    }
}
