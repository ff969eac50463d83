namespace TelleLio.Models.Models
{
using System.Collections.Generic;

    /// <summary>
    /// Service reply to PayForAppointments: one result per booking charged.
    /// </summary>
    public class BIPayForAppointmentsReturn : GenericSvcReturn<BIPayForAppointmentsReturn>
    {
        public BIPayForAppointmentsReturn()
        {
            this.PostBookItemsResults = new List<BasicResponseItem>();
        }

        public List<BasicResponseItem> PostBookItemsResults { get; set; }
    }

    /// <summary>
    /// Result of a payment step. expenseOrderItem is null when no order was made for the booking.
    /// </summary>
    public class BasicResponseItem
    {
        public bool Success { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public string actionPerformed { get; set; }
        public string redirectUrl { get; set; }
        public ExpenseOrderItem expenseOrderItem { get; set; }
    }

    public class ExpenseOrderItem
    {
        public ExpenseOrderBooking booking { get; set; }
    }

    public class ExpenseOrderBooking
    {
        /// <summary>
        /// The AppointmentId of the booking paid.
        /// </summary>
        public long BookingID { get; set; }
    }
}
