namespace TelleLio.Models.Models
{
    /// <summary>
    /// The recurring group an appointment belongs to.
    /// </summary>
    public class BIAppointmentRecurringGroup
    {
    }
}
