/*
 * String keys for notification categories, grouped by a prefix naming the area. Appt_ covers
 * appointment items, including Email and SMS; Class_ covers classes; Chat_, IAC_, Payment_, Form_
 * and Customer_ cover the rest. Being const, they can serve as switch labels. Changing a value
 * changes the key itself, and AppointmentEdits maps to Appt_Edit, without the trailing s that most
 * of its neighbours carry.
 */
namespace TelleLio.Models.Enums
{
    public class AdminNotificationTypes
    {
        public const string AppointmentEmail = "Appt_Email";
        public const string AppointmentSMS = "Appt_SMS";
        public const string AppointmentRequests = "Appt_Requests";
        public const string AppointmentBookings = "Appt_Bookings";
        public const string AppointmentNoShows = "Appt_NoShows";
        public const string AppointmentCompleted = "Appt_Completed";
        public const string AppointmentReschedule = "Appt_Reschedule";
        public const string AppointmentEdits = "Appt_Edit";
        public const string AppointmentEditRequests = "Appt_EditRequests";
        public const string AppointmentCancel = "Appt_Cancel";
        public const string AppointmentCancelRequests = "Appt_CancelRequests";
        public const string AppointmentReminders = "Appt_Reminders";
        public const string AppointmentFollowupReminders = "Appt_FollowupReminders";
        public const string ClassBookings = "Class_Bookings";
        public const string ClassFull = "Class_Full";
        public const string ChatNewMessage = "Chat_NewMessage";
        public const string InAppConsultRequests = "IAC_Requests";
        public const string PaymentsPurchased = "Payment_Purchased";
        public const string FormCompletion = "Form_Completion";
        public const string CustomerArrived = "Customer_Arrived";

    }
}
