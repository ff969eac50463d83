/*
 * Each value is the length of the period in days, so FourMonths counts as 120 days.
 */
namespace TelleLio.Models.Enums
{
    public class CustomerActivityFilter
    {
        public static long SevenDays = 7;
        public static long FourteenDays = 14;
        public static long ThirtyDays = 30;
        public static long SixtyDays = 60;
        public static long NinetyDays = 90;
        public static long FourMonths = 120;
    }
}
