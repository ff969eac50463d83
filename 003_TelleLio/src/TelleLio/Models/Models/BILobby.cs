/*
 * One person in a lobby list: the user and name, when they arrived and checked in, their
 * appointment's date and start time, the status text, staff and service names, and whether a
 * client photo exists.
 */
using TelleLio.Models.Converters;
using System;

namespace TelleLio.Models.Models
{
    public class BILobby : BaseModel
    {
        public BILobby()
        {

        }


        public Int64 UserId { get; set; }

        public String FirstName { get; set; }

        public String LastName { get; set; }

        public DateTime? ArrivedOn { get; set; }

        public DateTime? CheckedInOn { get; set; }

        public Int64 AppointmentId { get; set; }

		public DateTime AppointmentDate { get; set; }

		/// <summary>
		/// Serialized through TimeSpanJsonConverter, like the TimeSpan times in
		/// BICachedAppointment.
		/// </summary>
		[Newtonsoft.Json.JsonConverter(typeof(TimeSpanJsonConverter))]
		public TimeSpan AppointmentStartTime { get; set; }

        public String StatusDescription { get; set; }

        public String StaffName { get; set; }

        public String ServiceName { get; set; }

        public Boolean ClientHasPhoto { get; set; }
	}
}
