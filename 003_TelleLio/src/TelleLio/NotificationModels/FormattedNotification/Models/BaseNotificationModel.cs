/*
 * Common notification fields: the company, a numeric type code matching NotificationTypes, and
 * subject and body text.
 */
namespace TelleLio.NotificationModels.FormattedNotification.Models
{
    public class BaseNotificationModel
    {
        public long CompanyId { get; set; }
        public long NotificationType { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
