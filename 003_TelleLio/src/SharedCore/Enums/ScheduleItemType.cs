/*
 * Schedule entry kinds 0 to 6, where Appointment is 0, so it is the default.
 */
namespace SharedCore.Enums;

public enum ScheduleItemType
{
    Appointment = 0,
    Reminder = 1,
    AppConsultation = 2,
    WaitingList = 3,
    Blocked = 4,
    Other = 5,
    EmptyItem = 6
}
