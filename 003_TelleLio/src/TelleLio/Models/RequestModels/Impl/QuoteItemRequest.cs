/*
 * Describes one quote line: quote and item ids, a service, a mobile flag with distance and
 * padding, optional package, purchase, coupon, cart and class schedule ids, a location, an
 * employee, a requested date, a quantity and add-ons; signing and validation defer to the base
 * members.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class QuoteItemRequest : CoreRequestModel
    {

        /// <summary>
        /// Both add-on lists start empty rather than null, so entries can be added right after
        /// construction.
        /// </summary>
        public QuoteItemRequest() : base()
        {
            AddOnIds = new List<long>();
            AddOns = new List<BIAddOn>();
        }
        public long QuoteId { get; set; }
        public string QuoteGuid { get; set; }
        public long ItemId { get; set; }
        public long ServiceId { get; set; }

        public bool IsMobile { get; set; }
        /// <summary>
        /// Named PaddingInMins here but PaddingInMinutes on QuoteRequest, so their serialized names
        /// differ under default naming.
        /// </summary>
        public long PaddingInMins { get; set; }
        public long DistanceInKms { get; set; }
        public long? PackageId { get; set; }
        public long? PackagePurchaseId { get; set; }
        public long? CouponId { get; set; }
        public long LocationId { get; set; }
        public long EmployeeId { get; set; }
        /// <summary>
        /// Has no DateTimeJsonConverter attribute, unlike QuoteRequest.RequestedDate.
        /// </summary>
        public DateTime RequestedDate { get; set; }

        public List<long> AddOnIds { get; set; }
            public List<BIAddOn> AddOns { get; set; }
        public int? Qty { get; set; }
        public long? CartItemId { get; set; }
        public long? ClassScheduleId { get; set; }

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
