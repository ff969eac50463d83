/*
 * Names a PostId and a ResourceId for a resource deletion; both are plain longs that default to 0,
 * and signing and validation defer to GetDictionary, GenerateSigningString and the base Validate.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class DeleteResourceRequest : CoreRequestModel
    {
        public long PostId { get; set; }
        public long ResourceId { get; set; }
        public DeleteResourceRequest() : base()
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
