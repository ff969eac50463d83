namespace TelleLio.Models.Models
{
    /// <summary>
    /// One appointment of a recurring series.
    /// </summary>
    public class BIAppointmentSeries
    {
    }
}
