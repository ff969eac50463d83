/*
 * Follow-up notification payload with the same appointment, service, location, employee and date
 * fields as ClassNotificationModel. NotificationType stays 0 unless the caller sets it.
 */
using System;

namespace TelleLio.NotificationModels.FormattedNotification.Models
{
    public class FollowUpNotificationModel : BaseNotificationModel
    {
        public long ServiceId { get; set; }
        public string ServiceName { get; set; }
        public long AppointmentId { get; set; }
        public string AppointmentStatus { get; set; }
        public long LocationId { get; set; }
        public string LocationName { get; set; }
        public long EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public DateTime AppointmentDate { get; set; }
    }
}
