/*
 * One person on a class: either booked through an appointment or waiting on the waitlist, with a
 * position, a booking permission and an expiry. It also holds payment state and notification
 * tracking.
 */
using System;
using TelleLio.Models.Enums;

namespace TelleLio.Models.Models
{
    public class BIClassParticipant : BaseSchedulableModel
    {
        public BIClassParticipant(){}

        public long AppointmentId { get; set; }
        public long CustomerId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsLate { get; set; }
        public bool IsNoShow { get; set; }
        /// <summary>
        /// WaitListId and WaitListPosition apply to waitlist entries. ExpiresOn is nullable and
        /// stays null when no expiry applies.
        /// </summary>
        public long WaitListId { get; set; }
        public long WaitListPosition { get; set; }
        public bool CanBook { get; set; }
        public DateTime? ExpiresOn { get; set; }
        public bool IsPaid { get; set; }
        public decimal PaidAmount { get; set; }

        /// <summary>
        /// Balance, IsPaid and PaidAmount are independent values. Nothing in this class derives one
        /// from another.
        /// </summary>
        public decimal Balance { get; set; }

        #region Notification Trackers
        /// <summary>
        /// Each tracker pairs a bool with a nullable timestamp. The pair is set by callers, and no
        /// code here keeps them consistent.
        /// </summary>
        public bool ReminderSent { get; set; }
        public DateTime? ReminderSentOn { get; set; }
        public bool ConfirmationReceived { get; set; }
        public DateTime? ConfirmationReceivedOn { get; set; }
        public bool CancellationReceived { get; set; }
        public DateTime? CancellationReceivedOn { get; set; }
        public bool ArrivalReceived { get; set; }
        public DateTime? ArrivalReceivedOn { get; set; }
        public bool CheckedIn { get; set; }
        public DateTime? CheckedInOn { get; set; }
        /// <summary>
        /// Qty sits in this region but is a count, not a notification tracker.
        /// </summary>
        public int Qty { get; set; }
        #endregion
    }
}
