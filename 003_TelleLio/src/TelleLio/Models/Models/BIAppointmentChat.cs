/*
 * Chat summary models. BIAppointmentChat is one conversation row, with the staff member, client
 * and service it belongs to, its last message and date, and an unread count.
 * BIAppointmentChatReturn groups these rows into appointment chats and consultation chats. It also
 * carries full BIChat messages in a separate list.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BIAppointmentChat : BaseModel
    {
        public long Id { get; set; }
        public string StaffFirstName { get; set; }
        public string StaffLastName { get; set; }
        public string ServiceName { get; set; }
        public long ServiceId { get; set; }
        public string LastMessage { get; set; }
        public DateTime LastMessageDate { get; set; }
        public long UnreadCount { get; set; }
        /// <summary>
        /// A plain flag set by whoever fills the row. Nothing in this class places a row in
        /// AppointmentChats or ConsultationChats based on it.
        /// </summary>
        public bool IsAppointment { get; set; }
        public long StaffId { get; set; }
        public long ClientId { get; set; }
        public string ClientFirstName { get; set; }
        public string ClientLastName {get; set;}

        public BIAppointmentChat(){}
    }

    public class BIAppointmentChatReturn : GenericSvcReturn<BIAppointmentChatReturn>
    {
        public List<BIAppointmentChat> AppointmentChats { get; set; }
        public List<BIAppointmentChat> ConsultationChats { get; set; }
        /// <summary>
        /// Holds full BIChat messages rather than summaries, which is why its element type differs
        /// from the two lists above.
        /// </summary>
        public List<BIChat> ChatBinaryContent { get; set; }

        /// <summary>
        /// All three lists start empty, not null, so an empty result still serializes as empty
        /// arrays.
        /// </summary>
        public BIAppointmentChatReturn()
            : base()
        {
            AppointmentChats = new List<BIAppointmentChat>();
            ConsultationChats = new List<BIAppointmentChat>();
            ChatBinaryContent = new List<BIChat>();
        }

        /// <summary>
        /// Hides any inherited FromCoreReturn so the concrete return type comes back from the
        /// generic factory.
        /// </summary>
        public new static BIAppointmentChatReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return GenericSvcReturn<BIAppointmentChatReturn>.FromCoreReturn<BIAppointmentChatReturn>(pRet, pLang);
        }
    }
}
