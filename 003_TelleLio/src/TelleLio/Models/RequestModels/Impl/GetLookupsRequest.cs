/*
 * Carries a single Type string; signing passes the key and the GetDictionary result to
 * GenerateSigningString, and Validate adds nothing to the base rules.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetLookupsRequest : CoreRequestModel
    {

        public GetLookupsRequest() : base()
        {
        }

        public string Type { get; set; }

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
