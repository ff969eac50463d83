/*
 * Pairs a date with a flag telling whether it has an appointment.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BICalendarItem
    {
        public BICalendarItem()
        {
        }

        public BICalendarItem(DateTime pDate, bool pHasAppt)
        {
            this.AvailableDate = pDate;
            this.HasAppointment = pHasAppt;
        }

        /// <summary>
        /// These are public fields, not properties; the parameterless constructor leaves them at
        /// their default values.
        /// </summary>
        public DateTime AvailableDate;

        public bool HasAppointment;
    }
}
