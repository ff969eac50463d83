namespace TelleLio.Models.Models
{
    /// <summary>
    /// Appointment details of one cart item.
    /// </summary>
    public class BICartItemAppointmentDetails
    {
    }
}
