/*
 * A single chat message tied to a company, and optionally to an appointment or a consultation. It
 * has a sender, a target user, a send time, the text, and optional binary content with its flag.
 * ToString gives a multi-line dump for logging.
 */
using System;
using System.Linq;
using System.Text;

namespace TelleLio.Models.Models
{
	public class BIChat : BaseModel
	{
		public System.Guid MessageGuid { get; set; }
		public long CompanyId { get; set; }
		public long? AppointmentId { get; set; }
		public long? ConsultId { get; set; }
		public long TargetUserId { get; set; }
		public long SentById { get; set; } 
        public BIUser SentBy { get; set; }
		public DateTime SentOn { get; set; }
		public string Message { get; set; }
        public string BinaryContent { get; set; }
        public bool HasBinaryContent { get; set; }

		public BIChat() { }

		/// <summary>
		/// Builds a header line, then one tab-indented line per field. It covers MessageGuid,
		/// CompanyId, AppointmentId, ConsultId, TargetUserId, SentById, SentOn and Message. SentBy,
		/// BinaryContent and HasBinaryContent are not included. A null AppointmentId, ConsultId or
		/// Message formats as an empty value.
		/// </summary>
		public override string ToString()
		{
			StringBuilder str = new StringBuilder();

			str.Append("BIChat() {");
			str.AppendLine();
			str.AppendFormat("\tMessageGuid = {0}", MessageGuid.ToString());
			str.AppendLine();
			str.AppendFormat("\tCompanyId = {0}", CompanyId);
			str.AppendLine();
			str.AppendFormat("\tApointmentId = {0}", AppointmentId);
			str.AppendLine();
			str.AppendFormat("\tConsultId = {0}", ConsultId);
			str.AppendLine();
			str.AppendFormat("\tTargetUserId = {0}", TargetUserId);
			str.AppendLine();
			str.AppendFormat("\tSentById= {0}", SentById);
			str.AppendLine();
			str.AppendFormat("\tSentOn = {0}", SentOn);
			str.AppendLine();
			str.AppendFormat("\tMessage = {0}", Message);

			return str.ToString();
		}
	}
}
