/*
 * Carries the CustomerId of the profile to delete and a free-text Reason; signing hands the key
 * and the GetDictionary result to GenerateSigningString, and Validate adds no rules beyond the
 * base.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class DeleteProfileRequest : CoreRequestModel
    {

        public DeleteProfileRequest() : base()
        {
        }
        public long CustomerId { get; set; }

        public string Reason { get; set; }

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
