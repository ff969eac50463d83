/*
 * Ids 1 to 9 for app areas, from Packages through Promos; static, not const, so they cannot be
 * switch labels.
 */
namespace TelleLio.Models.Enums
{
    public class BIAppAreas
    {
        public static long Packages = 1;
        public static long Services = 2;
        public static long Classes = 3;
        public static long Staff = 4;
        public static long Clients = 5;
        public static long Photos = 6;
        public static long Videos = 7;
        public static long Blogs = 8;
        public static long Promos = 9;
    }
}
