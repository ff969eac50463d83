/*
 * Carries id lists, a LastChange time, an ActiveOnly flag and a SearchTerm for a customer listing;
 * signing and validation defer to GetDictionary, GenerateSigningString and the base Validate.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetCustomersRequest : CoreRequestModel
    {

        /// <summary>
        /// The four lists start empty rather than null, so callers can Add ids right after
        /// construction.
        /// </summary>
        public GetCustomersRequest() : base()
        {
            Services = new List<long>();
            Loyalty = new List<long>();
            Inactivity = new List<long>();
            Registration = new List<long>();
        }
        public List<long> Services { get; set; }

        public List<long> Loyalty { get; set; }

        public List<long> Inactivity { get; set; }

        public List<long> Registration { get; set; }

        public DateTime? LastChange { get; set; }


        public bool ActiveOnly { get; set; }

        public string SearchTerm { get; set; }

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
