/*
 * Status id paired with its display text for an appointment.
 */
namespace TelleLio.Models.Models
{
    public class BIAppointmentStatus : BaseModel
    {
        public long StatusId { get; set; }

        public string Status { get; set; }
    }
}
