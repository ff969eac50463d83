/*
 * Six independent feature flags, all false by default, with no logic of their own.
 */
namespace SharedCore.Domain
{
    public class BIUserSettings
    {
        public bool AllowPhotos { get; set; }
        public bool AllowVideos { get; set; }
        public bool AllowBlog { get; set; }
        public bool AllowLoyalty { get; set; }
        public bool AllowShop { get; set; }
        public bool AllowPromos { get; set; }
    }
}
