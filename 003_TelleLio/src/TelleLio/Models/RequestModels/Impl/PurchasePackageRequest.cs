/*
 * Carries package, location, customer, cart and discount ids, a payment type and token, a
 * transaction id, renewal, charge and form flags, expiry choices and a SessionGuid string for a
 * package purchase; signing and validation defer to GetDictionary, GenerateSigningString and the
 * base Validate.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class PurchasePackageRequest : CoreRequestModel
    {

        public PurchasePackageRequest() : base()
        {
        }
        public long PackageId { get; set; }

        public string TransactionUid { get; set; }

        public long LocationId { get; set; }


        public long PaymentType { get; set; }
        public string PaymentToken { get; set; }

        public long? CustomerId { get; set; }

        public bool IsAutoRenewal { get; set; }
        public bool NoCharge { get; set; }

        /// <summary>
        /// Both expiry values are nullable and stay null unless set.
        /// </summary>
        public bool? RequestAsNoExpiry { get; set; }

        public DateTime? RequestedExpiryDate { get; set; }
        public long? PaidCartId { get; set; }

        public bool RemoveForms { get; set; }
        public string SessionGuid { get; set; }

        public long DiscountId { get; set; }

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
