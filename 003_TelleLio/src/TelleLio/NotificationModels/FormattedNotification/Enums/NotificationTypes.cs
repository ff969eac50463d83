/*
 * Numeric notification type codes, 1 through 18, held as long constants so they can be assigned to
 * BaseNotificationModel.NotificationType, which is also a long. Because this is a class of
 * constants rather than an enum, any long value fits that property, and nothing restricts it to
 * these codes.
 */
namespace TelleLio.NotificationModels.FormattedNotification.Enums
{
    public class NotificationTypes
    {
        public const long WaitListBookable = 1;
        public const long AppointmentBooked = 2;
        public const long FollowUpReminder = 3;
        public const long RecurringReminder = 4;
        public const long ClassReminder = 5;
        public const long PackageExpiry = 6;
        public const long InAppConsult = 7;
        public const long Loyalty = 8;
        public const long Payment = 9;
        public const long AppointmentComplete = 10;
        public const long AppointmentPaymentMissed = 11;
        public const long NewChat = 12;
        public const long ClassCancelledByAdmin = 13;
        public const long AppointmentReminder = 14;
        public const long ClientArrival = 15;
        public const long FormReminder = 16;
        public const long FormComplete = 17;
        public const long VehicleStatusUpdate = 18;
    }
}
