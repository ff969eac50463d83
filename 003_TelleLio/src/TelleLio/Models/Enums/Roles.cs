/*
 * Role ids: 1 customer user, 2 global admin, 3 company user.
 */
namespace TelleLio.Models.Enums
{
	public static class Roles
    {
        public static long CustomerUser = 1;
        public static long GlobalAdmin = 2;
        public static long CompanyUser = 3;
    }
}
