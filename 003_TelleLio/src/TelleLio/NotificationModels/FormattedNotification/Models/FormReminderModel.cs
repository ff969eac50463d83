/*
 * Empty class with no fields; it does not derive from BaseNotificationModel.
 */
namespace TelleLio.NotificationModels.FormattedNotification.Models
{
    public class FormReminderModel
	{
	}
}
