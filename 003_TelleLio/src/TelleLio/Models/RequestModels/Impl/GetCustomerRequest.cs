/*
 * Carries a CustomerId and a GetPaymentMethods flag for fetching one customer; signing hands the
 * key and the GetDictionary result to GenerateSigningString, and Validate adds nothing to the base
 * rules.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetCustomerRequest : CoreRequestModel
    {

        public GetCustomerRequest() : base()
        {
        }
        public long CustomerId { get; set; }

        public bool GetPaymentMethods { get; set; }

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
