/*
 * Wait-list notification payload for a class schedule slot.
 */
using System;
using TelleLio.NotificationModels.FormattedNotification.Enums;

namespace TelleLio.NotificationModels.FormattedNotification.Models
{
    public class WaitListNotificationModel : BaseNotificationModel
    {
        public WaitListNotificationModel()
        {
            // This is the only model here whose constructor sets its type. It starts as
            // WaitListBookable (1), and a caller can still overwrite it.
            NotificationType = NotificationTypes.WaitListBookable;
        }

        public long ClassId { get; set; }
        public long WaitListId { get; set; }
        public string ClassName { get; set; }
        public long LocationId { get; set; }
        public long EmployeeId { get; set; }
        public long ClassScheduleMasterId { get; set; }
        public DateTime ClassSchedule { get; set; }
    }
}
