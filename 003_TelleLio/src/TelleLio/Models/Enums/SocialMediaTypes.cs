/*
 * Keys for social media entries, each string equal to its field name. Blank lines split them into
 * three groups: the LikeUs and ReviewUs pair, plain site and network names, and Profile or Handle
 * entries. Instagram and InstagramProfile, Facebook and FacebookProfile, and TikTok and
 * TikTokProfile are distinct keys. Static fields, so not switch labels.
 */
namespace TelleLio.Models.Enums
{
	public class SocialMediaTypes
    {
        public static string FacebookLikeUs = "FacebookLikeUs";
        public static string GoogleReviewUs = "GoogleReviewUs";

        public static string Website = "Website";
        public static string Twitter = "Twitter";
        public static string Instagram = "Instagram";
        public static string Facebook = "Facebook";
        public static string YouTube = "YouTube";
        public static string Vimeo = "Vimeo";
        public static string Pinterest = "Pinterest";
        public static string Yelp = "Yelp";
        public static string Groupon = "Groupon";

        public static string FacebookProfile = "FacebookProfile";
        public static string InstagramProfile = "InstagramProfile";
        public static string TwitterHandle = "TwitterHandle";
        public static string YouTubeHandle = "YouTubeHandle";
        public static string TikTok = "TikTok";
        public static string TikTokProfile = "TikTokProfile";

    }

}
