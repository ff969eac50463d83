/*
 * Address kind ids 1 to 5; the first two fields are int, the rest long.
 */
namespace TelleLio.Models.Enums
{
    public static class AddressTypes
    {
        public static int Company = 1;
        public static int User = 2;
        public static long Location = 3;
        public static long Resource = 4;
        public static long Billing = 5;
    }
}
