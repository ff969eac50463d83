namespace TelleLio.Models.Models
{
using System.Collections.Generic;

    /// <summary>
    /// Service reply to BookMultipleAppointments: one payload per appointment sent.
    /// </summary>
    public class BIBookMultipleAppointmentsReturn : GenericSvcReturn<BIBookMultipleAppointmentsReturn>
    {
        public BIBookMultipleAppointmentsReturn()
        {
            this.Payloads = new List<BIBookAppointmentPayload>();
        }

        public List<BIBookAppointmentPayload> Payloads { get; set; }
    }

    /// <summary>
    /// Outcome of booking one appointment; Message explains a failure.
    /// </summary>
    public class BIBookAppointmentPayload
    {
        public BIAppointment Appointment { get; set; }
        public bool AppointmentSuccess { get; set; }
        public bool WasAppliedCouponRemoved { get; set; }
        public string Message { get; set; }
    }
}
