/*
 * Carries only a nullable CustomerId, which stays null unless set; signing passes the key and the
 * GetDictionary result to GenerateSigningString, and Validate returns the base result.
 */
using TelleLio.Models.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetCustomerPaymentMRequest : CoreRequestModel
    {

        public GetCustomerPaymentMRequest() : base()
        {
        }
        public long? CustomerId { get; set; }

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
