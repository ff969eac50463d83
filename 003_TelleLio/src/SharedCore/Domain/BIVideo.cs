/*
 * Builds a video post either from an explicit title, description, date, URL and new-post flag, or
 * by copying a BIPost onto the BIBasePost fields.
 */
using TelleLio.Models.Models;
using System;

namespace SharedCore.Domain
{
    public class BIVideo : BIBasePost
    {
        public string VideoTitle { get; set; }
        public string VideoDescription { get; set; }        
        public string VideoUrl { get; set; }

        public BIVideo() : base() { }

        public BIVideo(
            string vt,
            string vd,
            DateTime vidDt,
            string url,
            bool isNew
        )
        {
            VideoTitle = vt;
            VideoDescription = vd;
            PostDate = vidDt;
            VideoUrl = url;
            IsNewPost = isNew;
        }

		public BIVideo(BIPost post)
        {
            PostId = post.PostId;
            VideoTitle = post.Title;
            // PostDate changes only when the post has a published date; otherwise it keeps its
            // value from base construction.
            if (post.PublishedOn.HasValue)
            {
                PostDate = post.PublishedOn.Value;
            }
            VideoDescription = post.Body;
            // VideoUrl comes from the post's VideoLink, which is kept separate from the general
            // Link copied next.
            VideoUrl = post.VideoLink;
            Link = post.Link;
            Code = post.Code;
            Resources = BIPostResource.TranslateFromBIResource(post.Resources);
            IsLocked = post.IsLocked;
            IsPurchased = post.IsPurchased;
            LockPrice = post.Price;
            LockDescription = "This is available for purchase.";
            PricingDetails = new APPPricingDetails(post);
        }
    }
}
