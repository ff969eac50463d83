/*
 * Carries optional post id, post type, page, type and resource width values for a post listing;
 * signing and validation defer to GetDictionary, GenerateSigningString and the base Validate.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetPostsRequest : CoreRequestModel
    {

        public GetPostsRequest() : base()
        {
        }
        /// <summary>
        /// Every field here is nullable and stays null unless set.
        /// </summary>
        public long? PostId { get; set; }
        public long? PostType { get; set; }
        public int? Page { get; set; }
        public int? Type { get; set; }
        public int? ResourceWidth { get; set; }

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
