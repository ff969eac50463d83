/*
 * Ids 1 to 12 for parameter settings, mostly Show or Allow switches for an app section, with Theme
 * at 7. Static fields, not constants, so they can't label switch cases.
 */
namespace TelleLio.Models.Enums
{
    public class ParameterTypes
    {
        public static long ShowPhotos = 1;
        public static long ShowVideos = 2;
        public static long ShowLoyalty = 3;
        public static long ShowShop = 4;
        public static long ShowBlog = 5;
        public static long ShowPromo = 6;
        public static long Theme = 7;
        public static long ShowClasses = 8;
        public static long AllowWidget = 9;
        public static long AllowBooking = 10;
        public static long ShowAppChat = 11;
        public static long ShowReviews = 12;

    }
}
