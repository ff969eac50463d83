/*
 * Describes a company post with its text, authoring and publishing details, activation window,
 * pricing, links, gallery, resources, purchase state and extra charges. The constructor creates
 * the resource and charge lists and an empty purchase object, so those are never null after
 * construction. Nullable dates and amounts separate an unset value from a real one.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Collections.Generic;

    public class BIPost : BaseModel
    {
        /// <summary>
        /// Creates a Purchase object even for posts not yet purchased, so IsPurchased is what tells
        /// whether a purchase happened.
        /// </summary>
        public BIPost()
        {
            this.Resources = new List<BIResource>();
            this.Purchase = new BIPostPurchase();
            this.AdditionalCharges = new List<BIServiceCharge>();
        }

        public long PostId { get; set; }
        public long CompanyId { get; set; }
        public string Title { get; set; }
        public string ShortDescription { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// Null until the post is first updated, while CreatedOn is non-nullable and defaults to
        /// DateTime.MinValue when unset.
        /// </summary>
        public DateTime? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }
        public long PostType { get; set; }
        /// <summary>
        /// Both bounds are nullable, so either end of the activation window can be left open.
        /// </summary>
        public DateTime? ActivateOn { get; set; }
        public DateTime? ExpireOn { get; set; }
        public Boolean IsPublic { get; set; }
        public Boolean IsLocked { get; set; }
        /// <summary>
        /// Nullable so a post with no price is told apart from a price of zero; Tax, SubTotal and
        /// FinalPrice are plain decimals that default to 0.
        /// </summary>
        public decimal? Price { get; set; }
        public decimal Tax { get; set; }
        public decimal SubTotal { get; set; }
        public decimal FinalPrice { get; set; }
        public string Code { get; set; }
        public string Link { get; set; }
        public string VideoLink { get; set; }
        public long GalleryId { get; set; }
        public string GalleryName { get; set; }
        public Boolean IsDraft { get; set; }
        public DateTime? PublishedOn { get; set; }
        public string PublishedBy { get; set; }
        /// <summary>
        /// Both promo fields are nullable, so no promotion is told apart from a zero discount.
        /// </summary>
        public decimal? PromoDiscount { get; set; }
        public bool? PromoDiscountDollar { get; set; }
        public List<BIResource> Resources { get; set; }
        public Boolean IsPurchased { get; set; }
        public BIPostPurchase Purchase { get; set; }
        public List<BIServiceCharge> AdditionalCharges { get; set; }
    }
}
