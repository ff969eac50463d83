/*
 * Gathers, as string constants, the names under which the app stores its latest content lists,
 * cached schedule and admin data, local calendar events and update markers. Each value is const,
 * so it is compiled into the code that uses it. Renaming one means data saved under the old name
 * is no longer found under the new name.
 */
namespace SharedCore.Enums
{
	public class FileNames
	{
		public const string LatestPhotos = "latest_photos.txt";
		public const string LatestVideos = "latest_videos.txt";
		public const string LatestBlogs = "latest_blogs.txt";
		public const string LatestPromos = "latest_promos.txt";

		/// <summary>
		/// These cache names carry no extension, unlike the .txt names above and the last-update
		/// names below.
		/// </summary>
		public const string CachedPendingNotifications = "cached_notif";
		public const string CachedClientAllScheduledItems = "cached_client_scheduled";
		public const string CachedAdminAppointments = "cached_appointments";
		public const string CachedAdminConsultation = "cached_consultations";
		public const string CachedAdminRequests = "cached_requests";
		public const string CachedAdminCompleted = "cached_completed";

		public const string CachedAdminBlockedSlots = "cached_blocks";
		public const string CachedAdminAppointmentEmployees = "cached_appt_employees";
		public const string CachedAdminAppointmentCustomers = "cached_appt_customers";
		public const string CachedAdminAppointmentServices = "cached_appt_services";
		public const string CachedAdminAppointmentLocations = "cached_appt_locations";

		public const string CachedHistoricalMonthList = "cached_history_months";
		public const string CachedNotificationSettings = "cached_notifSettings";

		public const string CachedClassSchedules = "cached_class_schedules";

		public const string CachedLocalCalendarEvents = "cached_local_calendar_events";
		public const string RemovedLocalCalendarEvents = "removed_local_calendar_events";

		public const string VehicleStatusData = "vehicle_status_data";
		public const string LastUpdates = "last_updates.txt";
		public const string LastLocalUpdates = "last_local_updates.txt";


	}
}
