/*
 * Flat data shapes for a cached appointment view. BICachedAppointmentReturn holds a list of
 * appointments beside separate lists of customers, employees, services, locations, blocked
 * availabilities and in-app consultations. Each appointment carries ids such as CustomerId,
 * EmployeeId, ServiceId and LocationId, and the entries in those lists have matching id fields.
 * Statuses is not filled by callers; the constructor builds it by reflection as name and numeric
 * id pairs from the AppointmentStatus constants. TimeSpan properties are serialized through
 * TimeSpanJsonConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelleLio.Models.Converters;

namespace TelleLio.Models.Models
{
	/// <summary>
	/// Used for both the Customers and the Employees lists in BICachedAppointmentReturn.
	/// </summary>
	public class BICachedAppointmentUser
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }

		public long Id { get; set; }
		public bool HasPhoto { get; set; }
		public bool HasMembership { get; set; }
		public DateTime LastChangedOn { get; set; }
	}

	/// <summary>
	/// One entry for each AppointmentStatus constant, produced by the return's constructor.
	/// </summary>
	public class BICachedAppointmentStatus
	{
		public string Status { get; set; }
		public long StatusId { get; set; }
	}

	public class BICachedAppointmentService
	{
		public string Colour { get; set; }
		public string ServiceName { get; set; }
		public long ServiceId { get; set; }
	}

	public class BICachedAppointmentLocation
	{
		public long? LocationId { get; set; }
		public string LocationName { get; set; }
	}

    public class BICachedAppointmentConsultation
    {
        public long ServiceConsultationId { get; set; }
        public DateTime CreatedOn { get; set; }
        public long StatusId { get; set; }
        public long? SuggestedServiceId { get; set; }
        public long ServiceId { get; set; }
        public long LocationId { get; set; }
        public long CompanyId { get; set; }
        public long CustomerId { get; set; }
        public long SelectedEmployeeId { get; set; }
        public long UnreadChatCount { get; set; }
    }

	public class BICachedAppointment
	{
		public DateTime AppointmentDate { get; set; }
		public string AppointmentDateStr { get; set; }
		public string TimeZone { get; set; }
		public long AppointmentId { get; set; }
		public bool? ArrivalReceived { get; set; }
		public DateTime? ArrivalReceivedOn { get; set; }
		public bool? CancellationReceived { get; set; }
		public DateTime? CancellationReceivedOn { get; set; }
		public long? CancelledBy { get; set; }
		public DateTime? CancelledOn { get; set; }
		public long CompanyId { get; set; }
		public long CustomerId { get; set; }
		public long? EmployeeId { get; set; }
		public long? LocationId { get; set; }
		public long StatusId { get; set; }
		public bool Paid { get; set; }
		public decimal Price { get; set; }
		public decimal Balance { get; set; }
		public bool IsMobile { get; set; }
		public string MobileAddress { get; set; }
		public bool IsClassAppointment { get; set; }
		public long MaxParticipants { get; set; }
		public long NumberOfParticipants { get; set; }
		public long ServiceId { get; set; }
		public bool IsLate { get; set; }
		public bool IsNoShow { get; set; }

		public bool? ConfirmationReceived { get; set; }
		public DateTime? ConfirmationReceivedOn { get; set; }
		public bool? ReminderSent { get; set; }
		public DateTime? ReminderSentOn { get; set; }

		public bool? CheckedIn { get; set; }
		public DateTime? CheckedInOn { get; set; }
		public string Currency { get; set; }

		public bool? IsDelinquent { get; set; }
		public long? ClassScheduleMasterId { get; set; }

		public int NumberOfRequiredForms { get; set; }
		public int NumberOfCompletedForms { get; set; }

		public string AddOnsSummary { get; set; }
		public bool SpecificEmployeeSelected { get; set; }
		public int? Qty { get; set; }
		public long? RecurringGroupId { get; set; }

		public bool? ReviewSkipped { get; set; }
		public string ServiceColorHex { get; set; }
		public bool HasProcessingTime { get; set; }
		public DateTime? ProcessingStart { get; set; }
		public string ProcessingStartStr { get; set; }
		public DateTime? ProcessingEnd { get; set; }
		public string ProcessingEndStr { get; set; }

		public bool? IsFailedBooking { get; set; }

		/// <summary>
		/// StartTime and EndTime pass through TimeSpanJsonConverter instead of Newtonsoft's default
		/// TimeSpan handling.
		/// </summary>
		[Newtonsoft.Json.JsonConverter(typeof(TimeSpanJsonConverter))]
		public TimeSpan StartTime { get; set; }

		[Newtonsoft.Json.JsonConverter(typeof(TimeSpanJsonConverter))]
		public TimeSpan EndTime { get; set; }

		/// <summary>
		/// Only populated if the appointment date has moved since HasProcessingTime was set to true
		/// </summary>
		[Newtonsoft.Json.JsonConverter(typeof(TimeSpanJsonConverter))]
		public TimeSpan? ProcessingStartTime { get; set; }

		/// <summary>
		/// Only populated if the appointment date has moved since HasProcessingTime was set to true
		/// </summary>
		[Newtonsoft.Json.JsonConverter(typeof(TimeSpanJsonConverter))]
		public TimeSpan? ProcessingEndTime { get; set; }

	}

	public class BICachedAppointmentReturn : GenericSvcReturn<BICachedAppointmentReturn>
	{
		/// <summary>
		/// Statuses has a private setter, and within this class only this constructor assigns it.
		/// </summary>
		public BICachedAppointmentReturn()
		{
			// Static|Public selects the public static fields, and FlattenHierarchy also takes in
			// static members of base types. IsLiteral && !IsInitOnly keeps const fields and drops
			// static readonly ones. GetValue ignores its argument for a static field, so passing s
			// makes no difference. The cast to long throws unless each constant's boxed value
			// unboxes to long. Select is deferred, so the reflection runs again and new status
			// objects are created each time Statuses is enumerated.
			Statuses = typeof(Enums.AppointmentStatus).GetFields(
							System.Reflection.BindingFlags.Static |
							System.Reflection.BindingFlags.Public |
							System.Reflection.BindingFlags.FlattenHierarchy)
						.Where(fi => fi.IsLiteral && !fi.IsInitOnly)
						.Select(s => new BICachedAppointmentStatus
						{
							Status = s.Name,
							StatusId = (long)s.GetValue(s)
						});
		}

		/// <summary>
		/// Every list starts empty rather than null, so callers can enumerate or add to it
		/// directly.
		/// </summary>
		public IList<BICachedAppointmentUser> Customers { get; set; } = new List<BICachedAppointmentUser>();
		public IList<BICachedAppointmentUser> Employees { get; set; } = new List<BICachedAppointmentUser>();
		public IList<BICachedAppointmentService> Services { get; set; } = new List<BICachedAppointmentService>();
		public IList<BICachedAppointmentLocation> Locations { get; set; } = new List<BICachedAppointmentLocation>();
		public IList<BICachedAppointment> Appointments { get; set; } = new List<BICachedAppointment>();
		public IEnumerable<BICachedAppointmentStatus> Statuses { get; private set; }
		public IList<BIAvailabilityBlock> BlockedAvailabilities { get; set; } = new List<BIAvailabilityBlock>();

        /// <summary>
        /// Consultations are kept apart from Appointments and have their own ids, service, location
        /// and unread chat count.
        /// </summary>
        public IList<BICachedAppointmentConsultation> InAppConsultations { get; set; } = new List<BICachedAppointmentConsultation>(); 
	}
}
