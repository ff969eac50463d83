/*
 * Holds the result of an appointment-related service call: lists of appointments split by state,
 * availability and blocks, discounts, consultations, a class waiting list, a quote, a booking
 * prompt, the service, a location and a booking date window. The constructor creates every list
 * plus the quote and location, so callers can add to or enumerate them without null checks. The
 * static FromCoreReturn methods turn a CoreReturn and a language code into this type by forwarding
 * to GenericSvcReturn.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Collections.Generic;

    public class BIAppointmentReturn : GenericSvcReturn<BIAppointmentReturn>
    {
        /// <summary>
        /// Leaves CanBook and Service null and both booking dates at DateTime.MinValue, so callers
        /// must check those before use.
        /// </summary>
        public BIAppointmentReturn()
        {
            this.Appointments = new List<BIAppointment>();
            this.Reminders = new List<BIAppointment>();
            this.Availability = new List<BIAvailability>();
            this.PendingAppointments = new List<BIAppointment>();
            this.CompleteAppointments = new List<BIAppointment>();
            this.CancelledNoShowAppointments = new List<BIAppointment>();
            this.CancelledAppointments = new List<BIAppointment>();
            this.Discounts = new List<BIServiceDiscount>();
            this.InAppConsultations = new List<BIServiceConsultation>();
            this.AppointmentQuote = new BIQuoteItem();
            this.ClassWaitingList = new List<BIClassWaitList>();
            this.BlockedAvailability = new List<BIAvailabilityBlock>();
            this.UnblockedAvailability = new List<BIAvailabilityBlock>();
            this.Location = new BICompanyLocation();
        }

        public List<BIAppointment> Appointments { get; set; }
        public List<BIAppointment> PendingAppointments { get; set; }
        public List<BIAppointment> CompleteAppointments { get; set; }
        public List<BIAppointment> CancelledNoShowAppointments { get; set; }
        public List<BIAppointment> CancelledAppointments { get; set; }
        public List<BIAvailability> Availability { get; set; }
        public List<BIAppointment> Reminders { get; set; }
        public List<BIServiceDiscount> Discounts { get; set; }
        public List<BIServiceConsultation> InAppConsultations { get; set; }
        public List<BIClassWaitList> ClassWaitingList { get; set; }
        public List<BIAvailabilityBlock> BlockedAvailability { get; set; }
        public List<BIAvailabilityBlock> UnblockedAvailability { get; set; }
        public BIQuoteItem AppointmentQuote { get; set; }
        public BIMessagePrompt CanBook { get; set; }
        public BIService Service { get; set; }
        /// <summary>
        /// Not set in the constructor, so it stays DateTime.MinValue until filled; the same holds
        /// for FirstPossibleBookingDate.
        /// </summary>
        public DateTime LastPossibleBookingDate { get; set; }
        public DateTime FirstPossibleBookingDate { get; set; }
        public BICompanyLocation Location { get; set; }

        /// <summary>
        /// The new modifier hides the inherited static of the same name; the call resolves to the
        /// generic overload below with T fixed to this class.
        /// </summary>
        public static new BIAppointmentReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return FromCoreReturn<BIAppointmentReturn>(pRet, pLang);
        }

        /// <summary>
        /// Hides the inherited generic version and forwards to GenericSvcReturn&lt;T&gt; for the
        /// given T, which must implement ISvcReturn and have a parameterless constructor.
        /// </summary>
        public static new T FromCoreReturn<T>(CoreReturn pRet, String pLang) where T : ISvcReturn, new()
        {
            return GenericSvcReturn<T>.FromCoreReturn<T>(pRet, pLang);
        }
    }
}
