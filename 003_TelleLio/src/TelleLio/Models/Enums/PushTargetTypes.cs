/*
 * String codes for push targets, all starting with A: A, AB, AF and AR.
 */
namespace TelleLio.Models.Enums
{
    public static class PushTargetTypes
    {
        public const string Appointment = "A";
        public const string AppointmentBooked = "AB";
        public const string AppointmentFollowup = "AF";
        public const string AppointmentRecurring = "AR";
    }
}
