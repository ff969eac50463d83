/*
 * Turns a server BIPost into the app's blog model by copying its fields onto BIBlog and the
 * inherited post properties.
 */
using TelleLio.Models.Models;

namespace SharedCore.Domain
{
    public class BIBlog : BIBasePost
    {
        public string BlogTitle { get; set; }
        public string BlogDescription { get; set; }
        public string BlogContent { get; set; }

        public BIBlog() : base() { }

        /// <summary>
        /// Builds a blog from a server post: the short description is the summary, the body the content.
        /// </summary>
        public BIBlog(BIPost post)
        {
            PostId = post.PostId;
            BlogTitle = post.Title;
            // PostDate is set only when the post has a publish date; otherwise it keeps whatever
            // the base constructor left.
            if (post.PublishedOn.HasValue)
            {
                PostDate = post.PublishedOn.Value;
            }
            BlogDescription = post.ShortDescription;
            BlogContent = post.Body;
            Link = post.Link;
            Code = post.Code;
            Resources = BIPostResource.TranslateFromBIResource(post.Resources);
            IsLocked = post.IsLocked;
            IsPurchased = post.IsPurchased;
            LockPrice = post.Price;
            // The same fixed text for every post, locked or not; the price itself comes from
            // post.Price.
            LockDescription = "This is available for purchase.";
            PricingDetails = new APPPricingDetails(post);
        }
    }
}
