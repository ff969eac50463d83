/*
 * Numeric ids 1 to 6 for account kinds: a registered user and five named external services.
 */
namespace TelleLio.Models.Enums
{
	public static class AccountTypes
    {
        public static long RegisteredUser = 1;
        public static long Instagram = 2;
        public static long Microsoft = 3;
        public static long LinkedIn = 4;
        public static long Google = 5;
        public static long Facebook = 6;
    }
}
