/*
 * Appointment status ids 1 to 6, as constants so they can be used as switch labels.
 */
namespace TelleLio.Models.Enums
{
    public class AppointmentStatus
    {
        public const long Requested = 1;
        public const long Booked = 2;
        public const long InProgress_C = 3;
        public const long InProgress_E = 4;
        public const long Cancelled = 5;
        public const long Complete = 6;
    }
}
