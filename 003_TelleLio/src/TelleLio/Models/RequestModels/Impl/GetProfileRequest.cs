/*
 * Carries a TargetUserId, 0 unless set; signing passes the key and the GetDictionary result to
 * GenerateSigningString, and Validate returns the base result.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetProfileRequest : CoreRequestModel
    {

        public GetProfileRequest() : base()
        {
        }
        public long TargetUserId { get; set; }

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
