/*
 * Builds the display state for one appointment sub-status. The constructor picks an icon, a colour
 * and a localized label for the given status. For statuses that record a moment, it also takes the
 * matching timestamp from the dates object, which StatusDateString then formats for display.
 */
using System;
using TelleLio.Models.Models;
using BookItCore.AppLocalization;
using SharedCore.Enums;

namespace SharedCore.Domain
{
    public class AppointmentSubtStatus
    {
        public AppointmentSubtStatus()
        {
            StatusEnum = AppointmentSubStatuses.None;
        }
        /// <summary>
        /// pItem is read only for Confirmed, Arrived and CheckedIn. NotConfirmed and NotArrived get
        /// no date, NotArrived gets an empty label, and any other status leaves all the display
        /// fields null.
        /// </summary>
        public AppointmentSubtStatus(APPApptSubStatusDates pItem, AppointmentSubStatuses pType)
        {
            StatusEnum = pType;
            switch (pType)
            {
                case AppointmentSubStatuses.NotConfirmed:
                    IconColorHex = "#ff9500";
                    IconName = "Warning_Icon";
                    StatusLabel = Labels.substatus_notConfirmed;
                    break;
                case AppointmentSubStatuses.Confirmed:
                    IconColorHex = "#43b02a";
                    IconName = "Confirmed_Icon";
                    StatusLabel = Labels.substatus_confirmed;
                    StatusDate = pItem.ConfirmationReceivedOn;
                    break;
                case AppointmentSubStatuses.Arrived:
                    IconColorHex = "#43b02a";
                    IconName = "Arrived_Icon";
                    StatusLabel = Labels.substatus_arrived;
                    StatusDate = pItem.ArrivalReceivedOn;
                    break;
                case AppointmentSubStatuses.NotArrived:
                    IconColorHex = "#b0bec5";
                    IconName = "Arrived_Icon";
                    StatusLabel = "";
                    break;
                case AppointmentSubStatuses.CheckedIn:
                    IconColorHex = "#43b02a";
                    IconName = "Arrived_Icon";
                    StatusLabel = Labels.subsatus_checkedIn;
                    StatusDate = pItem.CheckedInOn;
                    break;
                default:
                    break;
            }
        }


        public AppointmentSubStatuses StatusEnum {get;set;}
        public string IconColorHex { get; set; }
        public string IconName { get; set; }
        public string StatusLabel { get; set; }

        public DateTime? StatusDate { get; set; }
        public string StatusDateString
        {
            // A date on today's local calendar day shows as a time, e.g. "3:05 PM". Any other day
            // shows the abbreviated month and a two-digit day, and no date gives an empty string.
            // Formatting follows the current culture.
            get
            {
                var pDate = "";
                if (StatusDate != null)
                {
                    if (StatusDate.Value.Date == DateTime.Now.Date)
                        pDate = StatusDate.Value.ToString("h:mm tt");
                    else
                        pDate = StatusDate.Value.ToString("MMM dd");
                }
                return pDate;
            }
        }
    }
}
