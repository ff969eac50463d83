/*
 * Resource kind ids 1 to 3, the same numbers PostTypes uses.
 */
namespace TelleLio.Models.Enums
{
    public class ResourceTypes
    {
        public static long Photo = 1;
        public static long Video = 2;
        public static long Blog = 3;
    }
}
