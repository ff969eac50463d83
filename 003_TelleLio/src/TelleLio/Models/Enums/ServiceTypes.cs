/*
 * Service kind ids 1 to 5, from Single through Membership, as static fields.
 */
namespace TelleLio.Models.Enums
{
	public class ServiceTypes
    {
        public static long Single = 1;
        public static long Class = 2;
        public static long Package = 3;
        public static long AddOn = 4;
        public static long Membership = 5;
    }
}
