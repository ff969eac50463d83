/*
 * Builds a photo post either from a title, a date and a new-post flag, or by copying a BIPost's
 * content, lock and pricing values onto the BIBasePost fields.
 */
using TelleLio.Models.Models;
using System;

namespace SharedCore.Domain
{
    public class BIPhoto : BIBasePost
    {
        public string PhotoTitle { get; set; }
        public string PhotoData { get; set; }
        public string PhotoBlurb { get; set; }

        public BIPhoto() : base() { }

        public BIPhoto(
            string pt,
            DateTime phtDt,
            bool isNew
        )
        {
            PhotoTitle = pt;
            PostDate = phtDt;
            // This constructor sets both text fields to empty strings instead of leaving them
            // null.
            PhotoData = "";
            IsNewPost = isNew;
            PhotoBlurb = "";
        }

        public BIPhoto(BIPost post)
        {
            this.PostId = post.PostId;
            PhotoTitle = post.Title;
            // Without a published date, PostDate keeps whatever value it had after base
            // construction.
            if (post.PublishedOn.HasValue)
            {
                PostDate = post.PublishedOn.Value;
            }
            PhotoBlurb = post.Body;
            Link = post.Link;
            Code = post.Code;
            Resources = BIPostResource.TranslateFromBIResource(post.Resources);
            IsLocked = post.IsLocked;
            IsPurchased = post.IsPurchased;
            LockPrice = post.Price;
            // The same fixed text is set whether or not the post is locked.
            LockDescription = "This is available for purchase.";
            PricingDetails = new APPPricingDetails(post);
        }
    }
}
