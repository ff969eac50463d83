namespace TelleLio.Models.Enums;

/// <summary>
/// These values must stay equal to the constants in PaymentType below. They are declared as long so
/// they match the long constants.
/// </summary>
public enum PaymentTypeEnum : long
{
    Stripe = 1,
    PayPal = 2,
    Clover = 3,
    TD = 4
}

// To allow outside libraries to make constant references to these values
//  swith case statements do not permit nesting for care thus this pattern
public static class PaymentType
{
    /// <summary>
    /// These are const, unlike the enum members cast to long, so they can be used directly as
    /// switch case labels. Keep each one equal to its PaymentTypeEnum member.
    /// </summary>
    public const long Stripe = 1;
    public const long PayPal = 2;
    public const long Clover = 3;
    public const long TD = 4;
}
