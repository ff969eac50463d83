/*
 * Appointment enums: activity kinds, block kinds, a flags set of changed fields, status aliases,
 * and client filter kinds.
 */
using System;

namespace TelleLio.Models.Enums
{
    /// <summary>
    /// Numbered 1 to 16, so a default value of 0 has no name.
    /// </summary>
    public enum AppointmentActivityType
    {
        Booked = 1,
        Requested = 2,
        RequestConfirmed = 3,
        Cancelled = 4,
        RequestCancelled = 5,
        ConfirmedEdited = 6,
        RequestEdited = 7,
        Rescheduled = 8,
        Completed = 9,
        CompleteLate = 10,
        CancelNoShow = 11,
        SCustomerConfirmed = 12,
        SCustomerCancelled = 13,
        SCustomerArrived = 14,
        SCheckedIn = 15,
        SReminderSent = 16
    }

    public enum BlockTypeE
    {
        /// <summary>
        /// BlockSlot is 0, the default value.
        /// </summary>
        BlockSlot = 0,
        RemoveTime = 1,
        AddTime = 2
    }

    /// <summary>
    /// Each member is one bit, so changes combine: StartTime | EndTime is 0b110, or 6. Test one
    /// with HasFlag or a bitwise AND. Qty, the highest member, is 32768.
    /// </summary>
    [Flags]
    public enum AppointmentChanges
    {
        AppointmentDate = 0b1,
        StartTime = 0b10,
        EndTime = 0b100,
        Service = 0b1000,
        Location = 0b10000,
        Employee = 0b100000,
        IsMobile = 0b1000000,
        MobileAddress = 0b10000000,
        Points = 0b100000000,
        Price = 0b1000000000,
        Discount = 0b10000000000,
        DepositRequired = 0b100000000000,
        DepositValue = 0b1000000000000,
        Status = 0b10000000000000,
        Package = 0b100000000000000,
        Qty = 0b1000000000000000
    }

    /// <summary>
    /// Appointment states by their AppointmentStatus codes.
    /// </summary>
    public enum eAppointmentStatus : long
    {
        Pending = AppointmentStatus.Requested,
        Confirmed = AppointmentStatus.Booked,
        AwaitingClientApproval = AppointmentStatus.InProgress_C,
        AwaitingAdminApproval = AppointmentStatus.InProgress_E,
        Completed = AppointmentStatus.Complete
    }

    /// <summary>
    /// Kinds of client filter, numbered as SharedCore's ClientFilterTypes.
    /// </summary>
    public enum BIAppFilterTypesEnum : long
    {
        /// <summary>
        /// Values pair by number with ClientFilterTypes: Tier shares 2 with ByLoyalty,
        /// MissedAppointments shares 3 with ByInactivity, and Recent shares 4 with
        /// ByRegistrationDate.
        /// </summary>
        Service = 1,
        Tier = 2,
        MissedAppointments = 3,
        Recent = 4
    }
}
