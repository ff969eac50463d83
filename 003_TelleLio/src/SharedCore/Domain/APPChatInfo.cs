/*
 * Turns a BIAppointmentChat into a flat view object for a chat list, holding staff, client,
 * service and last-message fields. The constructor copies the fields one to one and renames
 * LastMessageDate to LastMessageSentOn. StaffPhoto, ClientPhoto and ServiceStatus are never set
 * here, so they keep their defaults of null, null and 0.
 */
using System;
using TelleLio.Models.Models;

namespace SharedCore.Domain
{
    public class APPChatInfo
    {        
        public long StaffId { get; set; }
        public string StaffFirstName { get; set; }
        public string StaffLastName { get; set; }
        public string StaffPhoto { get; set; }
        public long ClientId { get; set; }
        public string ClientFirstName { get; set; }
        public string ClientLastName { get; set; }
        public byte[] ClientPhoto { get; set; }
        public long ServiceId { get; set; }
        public string ServiceName { get; set; }
        public long ServiceStatus { get; set; }
        public DateTime LastMessageSentOn { get; set; }
        public string LastMessage { get; set; }
        public bool IsAppointment { get; set; }
        public long Id { get; set; }
        public long UnreadCount { get; set; }

        /// <summary>
        /// Copies only the fields the source provides; StaffPhoto, ClientPhoto and ServiceStatus
        /// must be set by the caller if needed.
        /// </summary>
        public APPChatInfo(BIAppointmentChat pItem) {
            ClientId = pItem.ClientId;
            ClientFirstName = pItem.ClientFirstName;
            ClientLastName = pItem.ClientLastName;
            StaffId = pItem.StaffId;
            StaffFirstName = pItem.StaffFirstName;
            StaffLastName = pItem.StaffLastName;
            ServiceName = pItem.ServiceName;
            LastMessage = pItem.LastMessage;
            LastMessageSentOn = pItem.LastMessageDate;
            UnreadCount = pItem.UnreadCount;
            IsAppointment = pItem.IsAppointment;
            Id = pItem.Id;
            ServiceId = pItem.ServiceId;
        }
    }
}
