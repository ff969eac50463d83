namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// UpdateFields request: the appointment as the app holds it and what the server should do with it.
    /// </summary>
    public class AppointmentAPIRequest
    {
        public int CurrentPosition { get; set; }
        public object UpdatedAppointment { get; set; }
        /// <summary>
        /// An APIServerActionType value.
        /// </summary>
        public int Action { get; set; }
        public bool IsRecurring { get; set; }
    }

    public enum APIServerActionType
    {
        Book = 1,
        BookAndPay = 2
    }
}
