/*
 * Request for the availability of a cart's items. The cart is identified by its guid, with an
 * optional customer, item ids, guest group id, multi-book id and requested date.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetCartAvailabilityRequest : CoreRequestModel
    {
        public GetCartAvailabilityRequest()
        {
        }

        public string CartGuid { get; set; }
        /// <summary>
        /// Every filter here is nullable and CartItemIds is not initialized, so an unset list stays
        /// null.
        /// </summary>
        public long? CustomerId { get; set; }
        public List<long> CartItemIds { get; set; }
        public Guid? GuestGroupId { get; set; }
        public Guid? MultiBookId { get; set; }

        public DateTime? RequestedDate { get; set; }

        public override void BuildSigningString(string pApiKey)
        {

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
