/*
 * Form completion states, where Required is 0, so an unset status reads as Required.
 */
namespace SharedCore.Enums;

public enum FormStatus
{
    Required = 0,
    Inprocess = 1,
    Complete = 2,
    Expired = 3
}
