/*
 * Carries one GetResources flag, false unless set; signing passes the key and the GetDictionary
 * result to GenerateSigningString, and Validate returns the base result.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetGalleryRequest : CoreRequestModel
    {

        public GetGalleryRequest() : base()
        {
        }
        public bool GetResources { get; set; }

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
