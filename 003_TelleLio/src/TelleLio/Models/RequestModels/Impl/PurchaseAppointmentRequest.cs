/*
 * Carries appointment, quote, item and service ids, a transaction id, a payment type and token,
 * deposit and no-show flags, optional add-on ids and a card choice for a purchase; signing and
 * validation defer to GetDictionary, GenerateSigningString and the base Validate.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class PurchaseAppointmentRequest : CoreRequestModel
    {

        public PurchaseAppointmentRequest() : base()
        {
        }
        public long AppointmentId { get; set; }
        public long QuoteId { get; set; }
        public long QuoteItemId { get; set; }
        public long ServiceId { get; set; }
            public string TransactionUid { get; set; }
        public long PaymentType { get; set; }
        public string PaymentToken { get; set; }
        public bool IsDeposit { get; set; }

        /// <summary>
        /// Null unless assigned; unlike QuoteRequest and QuoteItemRequest, the constructor creates
        /// no list here.
        /// </summary>
        public List<long>? AddOnIds { get; set; }

        public string? UseCard { get; set; }
        public bool IsForNoShow { get; set; }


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
