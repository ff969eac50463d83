/*
 * Holds the per-appointment sub-status record (reminder, confirmation, cancellation, arrival and
 * check-in flags, each with an optional timestamp) plus a small set of display flags for that
 * sub-status. The dates object is copied field by field from either a full appointment or a cached
 * appointment. Schedule list items build it this way from the same source they are built from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TelleLio.Models.Models;

namespace SharedCore.Domain
{
    /// <summary>
    /// Each bool/DateTime? pair records whether an event happened and, if known, when it happened.
    /// </summary>
    public class APPApptSubStatusDates
    {
        public long AppointmentId { get; set; }
        public long StatusId { get; set; }
        public DateTime AppointmentDate { get; set; }
        public TimeSpan StartTime { get; set; }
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


        public APPApptSubStatusDates() { }
        /// <summary>
        /// Copies every field from a full appointment. A non-blank AppointmentDateStr takes
        /// precedence over AppointmentDate.
        /// </summary>
        public APPApptSubStatusDates(BIAppointment pRet)
        {
            StatusId = pRet.StatusId;
            AppointmentId = pRet.AppointmentId;
            AppointmentDate = pRet.AppointmentDate;
            // The string is parsed with the invariant culture, so the stored date does not depend
            // on the device locale. Text that Convert.ToDateTime cannot parse throws here.
            if (!String.IsNullOrWhiteSpace(pRet.AppointmentDateStr))
            {
                AppointmentDate = Convert.ToDateTime(pRet.AppointmentDateStr, CultureInfo.InvariantCulture);
            }
            StartTime = pRet.StartTime;
            ReminderSent = pRet.ReminderSent;
            ReminderSentOn = pRet.ReminderSentOn;
            ConfirmationReceived = pRet.ConfirmationReceived;
            ConfirmationReceivedOn = pRet.ConfirmationReceivedOn;
            CancellationReceived = pRet.CancellationReceived;
            CancellationReceivedOn = pRet.CancellationReceivedOn;
            ArrivalReceived = pRet.ArrivalReceived;
            ArrivalReceivedOn = pRet.ArrivalReceivedOn;
            CheckedIn = pRet.CheckedIn;
            CheckedInOn = pRet.CheckedInOn;
        }
        /// <summary>
        /// Unlike the other constructor, this one does not apply a date-string override.
        /// </summary>
        public APPApptSubStatusDates(BICachedAppointment pRet)
        {
            StatusId = pRet.StatusId;
            AppointmentId = pRet.AppointmentId;
            AppointmentDate = pRet.AppointmentDate;
            StartTime = pRet.StartTime;
            // The cached source's flags are nullable, and GetValueOrDefault turns a missing value
            // into false, so null reads as "not happened".
            ReminderSent = pRet.ReminderSent.GetValueOrDefault();
            ReminderSentOn = pRet.ReminderSentOn;
            ConfirmationReceived = pRet.ConfirmationReceived.GetValueOrDefault();
            ConfirmationReceivedOn = pRet.ConfirmationReceivedOn;
            CancellationReceived = pRet.CancellationReceived.GetValueOrDefault();
            CancellationReceivedOn = pRet.CancellationReceivedOn;
            ArrivalReceived = pRet.ArrivalReceived.GetValueOrDefault();
            ArrivalReceivedOn = pRet.ArrivalReceivedOn;
            CheckedIn = pRet.CheckedIn.GetValueOrDefault();
            CheckedInOn = pRet.CheckedInOn;
        }

    }
    /// <summary>
    /// UI-facing flags for showing an appointment's sub-status; nothing in this class sets them
    /// from the dates.
    /// </summary>
    public class ApptSubStatusFlags
    {
        public bool ShouldShowStatus { get; set; }
        public bool ClientCancelled { get; set; }
        public string ClientCancelLabel { get; set; }
        public AppointmentSubtStatus Status1 { get; set; }
        public AppointmentSubtStatus Status2 { get; set; }
        public bool PromptCheckIn { get; set; }
        public string CheckInButtonText { get; set; }

        /// <summary>
        /// Only the button text gets a default, taken from the localized labels; every other flag
        /// starts false or null.
        /// </summary>
        public ApptSubStatusFlags()
        {
            CheckInButtonText = BookItCore.AppLocalization.Labels.substatus_checkIn;
        }
    }
}
