/*
 * Holds a local SQLite copy of one form sent to a customer, keyed by TrackingId, with its status,
 * reminder history and any linked appointment. The constructor copies a server BIFormExt field by
 * field and flattens the nullable customer id and the assigned appointment into plain values.
 * Equals compares records by TrackingId alone.
 */
using System;
using SQLite;

namespace SharedCore.Domain
{
    public class APPFormExt
    {
        [PrimaryKey]
        public long TrackingId { get; set; }
        public long CompanyId { get; set; }
        public long CustomerId { get; set; }
        public long FormId { get; set; }
        public string FormGuid { get; set; }
        public long? AnswerId { get; set; }
        public string AnswerGuid { get; set; }
        public string ViewerUrl { get; set; }
        public DateTime InitiatedOn { get; set; }
        public string Status { get; set; }
        public DateTime? ExpireOn { get; set; }
        public DateTime? RenewOn { get; set; }
        public string FormDescription { get; set; }
        public DateTime? CompletedOn { get; set; }
        public bool CanSendReminder { get; set; }
        public bool IsNotificationSent { get; set; }
        public DateTime? LastReminderOn { get; set; }
        public bool LastReminderBySms { get; set; }
        public bool LastReminderByEmail { get; set; }
        public bool LastReminderByPush { get; set; }
        public long AppointmentId { get; set; }
        public string AppointmentDescription { get; set; }
        public bool CanViewForm { get; set; }
        /// This is for the native application only
        public bool RequiredBeforeAppointment { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        public string PDFFileName { get; set; }
        public APPFormExt()
        {
        }
        public APPFormExt(TelleLio.Models.Models.BIFormExt pItem)
        {
            TrackingId = pItem.TrackingId;
            CompanyId = pItem.CompanyId;
            // A null CustomerId leaves CustomerId at 0, because the local property is not
            // nullable.
            if (pItem.CustomerId.HasValue)
            {
                CustomerId = pItem.CustomerId.Value;
            }
            FormId = pItem.FormId;
            FormGuid = pItem.FormGuid;
            AnswerId = pItem.AnswerId;
            AnswerGuid = pItem.AnswerGuid;
            ViewerUrl = pItem.ViewerUrl;
            InitiatedOn = pItem.InitiatedOn;
            Status = pItem.Status;
            ExpireOn = pItem.ExpireOn;
            RenewOn = pItem.RenewOn;
            FormDescription = pItem.FormDescription;
            CompletedOn = pItem.CompletedOn;
            CanSendReminder = pItem.CanSendReminder;
            IsNotificationSent = pItem.IsNotificationSent;
            LastReminderOn = pItem.LastReminderOn;
            LastReminderBySms = pItem.LastReminderBySms;
            LastReminderByEmail = pItem.LastReminderByEmail;
            LastReminderByPush = pItem.LastReminderByPush;
            // Without an assigned appointment, AppointmentId stays 0 and AppointmentDescription
            // stays null.
            if (pItem.AppointmentAssigned != null)
            {
                AppointmentId = pItem.AppointmentAssigned.AppointmentId;
                // The text is the service name, a dash, then the date as full month name, day and
                // 12-hour time with AM/PM, then "with" and the employee's first name. Month names
                // and the AM/PM marker follow the current culture. A null Employee throws
                // NullReferenceException here.
                AppointmentDescription = string.Format("{0} - {1} with {2}",
                    pItem.AppointmentAssigned.ServiceName,
                    pItem.AppointmentAssigned.AppointmentDate.ToString("MMMM d, h:mm tt"),
                    pItem.AppointmentAssigned.Employee.FirstName);
            }
            CanViewForm = pItem.CanViewForm;
            RequiredBeforeAppointment = pItem.RequiredBeforeAppointment;
            CustomerFirstName = pItem.CustomerFirstName;
            CustomerLastName = pItem.CustomerLastName;
            PDFFileName = pItem.PDFFileName;
        }

        /// <summary>
        /// Two records are equal when their TrackingId values match. Null or any other type gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var appFormExt = obj as APPFormExt;
            return (appFormExt != null) &&
                   Equals(this.TrackingId, appFormExt.TrackingId);
        }

    }
}
