/*
 * Request that searches product pickups at a location by a search term, an optional date range and
 * a customer.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetProductPickupRequest : CoreRequestModel
    {
        public GetProductPickupRequest()
        {
        }

        public long LocationId { get; set; }
        public string SearchTerm { get; set; }
        /// <summary>
        /// SearchStart and SearchEnd are nullable, and nothing here checks that the start comes
        /// before the end.
        /// </summary>
        public DateTime? SearchStart { get; set; }
        public DateTime? SearchEnd { get; set; }
        public long CustomerId { get; set; }

        public override void BuildSigningString(string pApiKey)
        {

            // None of the search fields enter the signature; only AppId, Nonce and UserName are
            // signed.
            Dictionary<string, string> values = base.GetDictionary();

            GenerateSigningString(pApiKey, values);
        }

        public new bool Validate()
        {
            bool parentValidation = base.Validate();
            bool returnValue = parentValidation;

            return returnValue;
        }
    }
}
