/*
 * Form notification payload identifying the appointment, customer, tracked form and optional
 * answer. It also holds a description, a viewer URL and a flag for notifying about multiple forms.
 */
namespace TelleLio.NotificationModels.FormattedNotification.Models
{
	public class FormNotificationModel : BaseNotificationModel
	{
		public long  AppointmentId { get; set; }
		public long  CustomerId { get; set; }
		public long  TrackingId { get; set; }
        public long? AnswerId { get; set; }

		public string AnswerGuid { get; set; }
		public string FormDescription { get; set; }
		public string ViewerUrl { get; set; }

		public bool   NotifyForMultiple { get; set; }

    }
}
