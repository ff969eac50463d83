using TelleLio.Models.Converters;
using TelleLio.Models.Enums;
using Newtonsoft.Json;
using System;

namespace TelleLio.Models.Models
{
	/// <summary>
	/// One block on an employee's schedule at a location, with a date, a start and end time of day,
	/// a description and a BlockType. It can link to a template item and carry recurrence fields.
	/// CompanyId is left out of JSON, so it must be set on the server side after deserialization,
	/// or it stays 0.
	/// </summary>
	public class BIAvailabilityBlock
	{
		[JsonIgnore]
		public long CompanyId { get; set; }
		public long LocationId { get; set; }
		public long EmployeeId { get; set; }
		public DateTime Date { get; set; }
		public string DateStr { get; set; }
		public long BlockId { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Start and end are times of day paired with Date. Both use TimeSpanJsonConverter.
		/// </summary>
		[JsonConverter(typeof(TimeSpanJsonConverter))]
		public TimeSpan StartTime { get; set; }
		[JsonConverter(typeof(TimeSpanJsonConverter))]
		public TimeSpan EndTime { get; set; }
		public string InterfaceLink { get; set; }
		public long TemplateItemId { get; set; }
		public long TemplateId { get; set; }
		public bool Deactivated { get; set; }
		/// <summary>
		/// Nullable: a block with no template range leaves both of these null.
		/// </summary>
		public DateTime? TemplateStartDate { get; set; }
		public DateTime? TemplateEndDate { get; set; }
		public BlockTypeE BlockType { get; set; }
		public string GroupId { get; set; }
		public long RecurrenceInterval { get; set; }
		public string RecurrenceIntervalType { get; set; }
	}
}
