/*
 * Inactivity bands 1 to 5 in three-month steps, from under three months to over twelve.
 */
namespace TelleLio.Models.Enums
{
    public class PushInactivityLevels
    {
        public const long LessThan3Months = 1;
        public const long ThreeToSixMonths = 2;
        public const long SixToNineMonths = 3;
        public const long NineToTwelveMonths = 4;
        public const long OverTwelveMonths = 5;
    }
}
