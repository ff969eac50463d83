/*
 * Carries a CustomerSource string plus optional location and employee ids; signing hands the key
 * and the GetDictionary result to GenerateSigningString, and Validate adds nothing to the base
 * rules.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class DeleteCustomerPaymentMRequest : CoreRequestModel
    {

        public DeleteCustomerPaymentMRequest() : base()
        {
        }
        public string CustomerSource { get; set; }
        /// <summary>
        /// Both ids are nullable and stay null unless set.
        /// </summary>
        public long? LocationId { get; set; }
        public long? EmployeeId { get; set; }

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
