using TelleLio.AndroidNS.Helpers;
using TelleLio.NotificationModels.FormattedNotification.Enums;

namespace TelleLio.AndroidNS
{
	/// Admin upload pages that HomeActivity.SetCurrentPage opens.
	public enum PageType
	{
		UploadPopup = NavigationHelper.PAGE_ADMIN_UPLOAD,
		Upload = NavigationHelper.PAGE_ADMIN_POST
	}

	public static class Constants
	{
		/// A draft's MediaType: the ResourceType its file is uploaded as, NA for a text post.
		public enum MediaTypes
		{
			NA = 0,
			Pic = SharedCore.Enums.ResourceType.Image,
			Vid = SharedCore.Enums.ResourceType.Video
		}
	}

	/// The pType of the booking site's Book/VariablePricing page.
	public enum VariablePriceType
	{
		Services = 1,
		ADDON = 2
	}

	/// The push types that BIMessagingService handles itself, by their NotificationTypes numbers.
	public enum NotificationTypeEnum : long
	{
		AppointmentBooked = NotificationTypes.AppointmentBooked,
		AppointmentChanged = NotificationTypes.ClassCancelledByAdmin,
		InAppVideoConsultation = NotificationTypes.InAppConsult,
		NewMessage = NotificationTypes.NewChat
	}
}
