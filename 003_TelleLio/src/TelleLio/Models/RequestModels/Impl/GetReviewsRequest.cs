/*
 * Carries a ServiceId and a CustomerId plus nullable Page and Records values for a review listing;
 * signing and validation defer to GetDictionary, GenerateSigningString and the base Validate.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetReviewsRequest : CoreRequestModel
    {

        public GetReviewsRequest() : base()
        {
        }
        public long ServiceId { get; set; }
        public long CustomerId { get; set; }

        /// <summary>
        /// The paging values stay null unless set; the two ids above are 0 when unset.
        /// </summary>
        public int? Page { get; set; }
        public int? Records { get; set; }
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
