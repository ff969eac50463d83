/*
 * Carries a PostId, a transaction id, a payment type and token and a deposit flag for a post
 * purchase; signing and validation defer to GetDictionary, GenerateSigningString and the base
 * Validate.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class PurchasePostRequest : CoreRequestModel
    {

        public PurchasePostRequest() : base()
        {
        }
        /// <summary>
        /// Unset ids are 0 and unset strings are null.
        /// </summary>
        public long PostId { get; set; }
        public string TransactionUid { get; set; }
        public long PaymentType { get; set; }
        public string PaymentToken { get; set; }
        public bool IsDeposit { get; set; }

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
