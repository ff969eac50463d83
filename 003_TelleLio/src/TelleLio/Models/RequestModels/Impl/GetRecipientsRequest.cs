/*
 * Carries two string lists, ServiceTypes and InactivityTypes, for a recipient lookup; signing and
 * validation defer to GetDictionary, GenerateSigningString and the base Validate.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetRecipientsRequest : CoreRequestModel
    {

        /// <summary>
        /// Both lists start empty rather than null, so entries can be added right after
        /// construction.
        /// </summary>
        public GetRecipientsRequest() : base()
        {
            ServiceTypes = new List<string>();
            InactivityTypes = new List<string>();
        }
        public List<string> ServiceTypes { get; set; }

        public List<string> InactivityTypes { get; set; }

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
