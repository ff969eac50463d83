/*
 * Adds no fields: it signs the inherited members by passing the given key and the GetDictionary
 * result to GenerateSigningString, and Validate returns the base result unchanged.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetMyProfileRequest : CoreRequestModel
    {

        public GetMyProfileRequest() : base()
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
