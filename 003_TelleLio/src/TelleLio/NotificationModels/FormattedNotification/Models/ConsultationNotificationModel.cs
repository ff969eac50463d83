/*
 * Consultation notification payload with service, consult status, location and employee fields,
 * plus an InApp flag. NotificationType is left for the caller to set.
 */
namespace TelleLio.NotificationModels.FormattedNotification.Models
{
	public class ConsultationNotificationModel : BaseNotificationModel
	{
		public long ServiceId { get; set; }
		public string ServiceName { get; set; }
		public long ConsultId { get; set; }
		public string ConsultStatus { get; set; }
		public long ConsultStatusId { get; set; }
		public long LocationId { get; set; }
		public string LocationName { get; set; }
		public long EmployeeId { get; set; }
		public string EmployeeName { get; set; }

		public bool InApp { get; set; }
	}
}
