/*
 * A flags enum for user permissions, plus plain enums for service return codes, location radius
 * choices and external payment kinds.
 */
using System;

namespace TelleLio.Models.Enums
{
    /// <summary>
    /// Each of the 23 members is one bit, from 1 through 4194304, so all fit in an int. Leading
    /// zeros in the literals don't change the values. Permissions combine with |, for example
    /// CreateAppointment | EditAppointment = 2 + 262144 = 262146. Test one with HasFlag or (perms
    /// &amp; flag) != 0.
    /// </summary>
    [Flags]
    public enum UserPermissions
    {
        CompanyAdministrator = 0b000000000000000000000001,
        CreateAppointment = 0b0000000000000000000000010,
        RescheduleAppointment = 0b00000000000000000000000100,
        CancelAppointment = 0b000000000000000000000001000,
        ViewAllAppointments = 0b0000000000000000000000010000,
        CreateService = 0b00000000000000000000000100000,
        EditService = 0b000000000000000000000001000000,
        UploadPhotos = 0b0000000000000000000000010000000,
        UploadVideos = 0b00000000000000000000000100000000,
        UploadBlog = 0b000000000000000000000001000000000,
        UploadPromo = 0b0000000000000000000000010000000000,
        SendPushSms = 0b00000000000000000000000100000000000,
        ViewReports = 0b000000000000000000000001000000000000,
        ViewOnlyMyClients = 0b0000000000000000000000010000000000000,
        ViewAllClients = 0b00000000000000000000000100000000000000,
        CreateStaffMember = 0b000000000000000000000001000000000000000,
        EditStaffMember = 0b0000000000000000000000010000000000000000,
        BookForOtherStaff = 0b00000000000000000000000100000000000000000,
        EditAppointment = 0b000000000000000000000001000000000000000000,
        WidgetOnly = 0b0000000000000000000000010000000000000000000,
        ViewClientDetails = 0b00000000000000000000000100000000000000000000,
        FastBookAppointment = 0b000000000000000000000001000000000000000000000,
        UseAppointmentDateOverride = 0b0000000000000000000000010000000000000000000000
    }

    public enum ReturnCodes
    {
        /// <summary>
        /// Success is 0, so an unset ReturnCodes reads as Success; the codes run without gaps up to
        /// 16.
        /// </summary>
        Success = 0,
        Failure = 1,
        Unauthorized = 2,
        NotActivated = 3,
        NotEnabled = 4,
        NotFound = 5,
        OutOfDate = 6,
        GenericAppNotAllowed = 7,
        AccountAlreadyExists = 8,
        NoSlots = 9,
        TokenExpired = 10,
        NoServices = 11,
        InActiveService = 12,
        InActiveServiceNoStaff = 13,
        RequireValidEmail = 14,
        CannotReschedule = 15,
        NotSupported = 16
    }

    public enum LocationRadiusTypes
    {
        /// <summary>
        /// Each value equals the number in its name, so casting gives the radius directly:
        /// (int)TwentyFive is 25.
        /// </summary>
        Five = 5,
        Ten = 10,
        TwentyFive = 25,
        ThirtyFive = 35,
        Fifty = 50
    }

    public enum ExternalPaymentCategory
    {
        /// <summary>
        /// Cash is 0 and so the default category.
        /// </summary>
        Cash = 0,
        GiftCard = 1,
        Other = 2
    }
}
