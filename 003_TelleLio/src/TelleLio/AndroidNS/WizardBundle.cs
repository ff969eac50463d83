/*
 * Declares plain data types with no logic. WizardBundle is a set of public fields callers fill in
 * to carry selections and delegates. BroadcastKeys and NotificationHandlerKeys hold string keys.
 * ToastMessageStatus picks the toast background color in ActivityExtensions.ToastMessage.
 */
using System;
using System.Collections.Generic;
using SharedCore.Domain;
using SharedCore.Enums;

namespace TelleLio.AndroidNS
{
    /// <summary>
    /// Every field is public and optional; nothing here sets defaults or checks values, so readers
    /// must handle nulls.
    /// </summary>
    public class WizardBundle
    {
        public AWStates State;
        public long CategoryId;
        public long BookFromConsultId;
        public APPCompanyLocation PreSelectedBookingLocation;
        public Nullable<long> PreSelectedDiscountId;
        public Nullable<DateTime> PreSelectedBookingDate;
        public List<Type> SkipPages;
        public TelleLio.Models.Models.BIService PreSelectedService;
        public Delegates.AddAppointmentServiceDelegate MultiServiceDelegate;
        public Delegates.RescheduleAppointmentDelegate RescheduleDelegate;
        public TelleLio.Models.Models.BIClass PreSelectedClass;
        public APPClassSchedule PreSelectedClassSchedule;
        public APPUserPackages RedeemFromPackage;
        public APPAppointmentItem PreSelectedAppointment;
        public List<APPService> Services;
    }

    /// <summary>
    /// The values are static but not readonly, so code can reassign them at runtime.
    /// </summary>
    public static class BroadcastKeys
    {
        public static string NewChat = "NewChat";
        public static string AppointmentBooked = "AppointmentBooked";
        public static string InAppConsultation = "InAppConsultation";
        public static string SilentAppointmentRefresh = "SilentAppointmentRefresh";
    }

    public class NotificationHandlerKeys
    {
        public NotificationHandlerKeys()
		{
		}
        public static string notificationData = "notificationData";
        public static string fireNotificationAction = "fireNotificationAction";
    }

    /// <summary>
    /// Default uses the BGDefault color, and so does any value ToastMessage does not list.
    /// </summary>
    public enum ToastMessageStatus
    {
        Info,
        Warning,
        Error,
        Success,
        Default,
    }
}
