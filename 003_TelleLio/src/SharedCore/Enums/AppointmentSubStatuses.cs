/*
 * Appointment sub-status codes 0 to 6, where None (0) is the default.
 */
namespace SharedCore.Enums
{
    public enum AppointmentSubStatuses
    {
        None = 0,
        Cancelled = 1,
        NotConfirmed = 2,
        Confirmed = 3,
        NotArrived = 4,
        Arrived = 5,
        CheckedIn = 6
    }
}
