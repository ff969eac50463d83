/*
 * Carries one nullable Text string; signing passes the key and the GetDictionary result to
 * GenerateSigningString, and Validate returns the base result, adding no check on Text.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class SubmitFeedbackRequest : CoreRequestModel
    {

        public SubmitFeedbackRequest() : base()
        {
        }
        public string? Text { get; set; }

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
