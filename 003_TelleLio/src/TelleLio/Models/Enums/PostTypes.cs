/*
 * Post kind ids; Promo is 4 and Push is 5, though they are listed in reverse.
 */
namespace TelleLio.Models.Enums
{
    public class PostTypes
    {
        public static long Photo = 1;
        public static long Video = 2;
        public static long Blog = 3;
        public static long Push = 5;
        public static long Promo = 4;
    }
}
