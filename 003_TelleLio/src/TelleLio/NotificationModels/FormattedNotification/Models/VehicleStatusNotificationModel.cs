/*
 * Vehicle status payload adding a decimal RONumber and an external location id.
 */
namespace TelleLio.NotificationModels.FormattedNotification.Models
{
    public class VehicleStatusNotificationModel : BaseNotificationModel
    {
        public decimal RONumber { get; set; }
        public long ExternalLocationId { get; set; }
    }
}
