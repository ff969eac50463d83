/*
 * Carries the ConsultationId of one in-app consultation; signing passes the key and the
 * GetDictionary result to GenerateSigningString, and Validate adds no rules beyond the base.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetInAppConsultationRequest : CoreRequestModel
    {

        public GetInAppConsultationRequest() : base()
        {
        }
        public long ConsultationId { get; set; }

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
