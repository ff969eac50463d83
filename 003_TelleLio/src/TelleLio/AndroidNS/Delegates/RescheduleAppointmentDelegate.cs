using SharedCore.Domain;

namespace TelleLio.AndroidNS.Delegates
{
    /// <summary>
    /// The delegate used when we are allowing customers to reschedule an appointment.
    /// </summary>
    public class RescheduleAppointmentDelegate
    {
        /// <summary>
        /// the original request that the appointment was booked at.
        /// </summary>
        public APPAppointmentItem OriginalRequest { get; set; }
    }
}
