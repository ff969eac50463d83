/*
 * Carries a card token, a default flag, an address, a customer id, optional location and employee
 * ids and an optional card to replace; signing and validation defer to GetDictionary,
 * GenerateSigningString and the base Validate.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class UpdateCustomerPaymentMRequest : CoreRequestModel
    {

        /// <summary>
        /// Address starts as a new BIAddress rather than null, so its members can be set right
        /// after construction.
        /// </summary>
        public UpdateCustomerPaymentMRequest() : base()
        {
            Address = new BIAddress();
        }
        public string CardToken { get; set; }
        public bool IsDefault { get; set; }
        public BIAddress Address { get; set; }
        public long CustomerId { get; set; }
        public long? LocationId { get; set; }
        public long? EmployeeId { get; set; }
        public string? ReplaceCardId { get; set; }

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
