/*
 * Adds no fields: signing passes the key and the GetDictionary result for the inherited members to
 * GenerateSigningString, and Validate returns the base result unchanged.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetLoyaltyTiersRequest : CoreRequestModel
    {

        public GetLoyaltyTiersRequest() : base()
        {
        }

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
