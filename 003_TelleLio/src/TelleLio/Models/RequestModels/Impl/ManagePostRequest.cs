/*
 * Carries the content, timing, price, promotion, draft and gallery values for managing a post,
 * signed through GetDictionary and GenerateSigningString; Validate applies only the base rules.
 */
using TelleLio.Models.Converters;
using TelleLio.Models.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class ManagePostRequest : CoreRequestModel
    {

        public ManagePostRequest() : base()
        {
        }
        /// <summary>
        /// Nullable, so an unset PostId stays null and is distinct from 0.
        /// </summary>
        public long? PostId { get; set; }
        public string? Title { get; set; }
        public string? ShortDescr { get; set; }
        public string? Body { get; set; }
        public long PostType { get; set; }
        public DateTime? ActivateOn { get; set; }
        public DateTime? ExpireOn { get; set; }
        public bool IsPublic { get; set; }
        public decimal? Price { get; set; }
        public string? Code { get; set; }
        public string? Link { get; set; }
        public string? VideoLink { get; set; }
        /// <summary>
        /// PromoDiscount and PromoDiscountIsDollar are both nullable, so either can be null
        /// independently of the other.
        /// </summary>
        public decimal? PromoDiscount { get; set; }
        public bool? PromoDiscountIsDollar { get; set; }

        public bool IsDraft { get; set; }

        public long GalleryId { get; set; }
        public string? GalleryName { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<String, String> tAttributes = GetDictionary();
            GenerateSigningString(pApiKey, tAttributes);
        }

        public bool Validate()
        {
            return base.Validate();
        }
    }
}
