/*
 * Carries the values for a quote: service, location, employee and customer ids, a requested date
 * and time, add-ons, discount and reschedule details, guest and multi-booking flags, and a list of
 * nested QuoteItemRequest lines. Signing passes the key and the GetDictionary result to
 * GenerateSigningString, and Validate applies only the base rules.
 */
using TelleLio.Models.Converters;
using TelleLio.Models.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class QuoteRequest : CoreRequestModel
    {

        /// <summary>
        /// Items and both add-on lists start empty rather than null, so lines and add-ons can be
        /// added right after construction.
        /// </summary>
        public QuoteRequest() : base()
        {
            Items = new List<QuoteItemRequest>();
            AddOnIds = new List<long>();
            AddOns = new List<BIAddOn>();
        }
        public long QuoteId { get; set; }
        public string? QuoteGuid { get; set; }
        public long ItemId { get; set; }
        public long ServiceId { get; set; }
        public bool IsMobile { get; set; }
        public long DistanceInKms { get; set; }
        public long PaddingInMinutes { get; set; }
        public long? PackageId { get; set; }
        public long? PackagePurchaseId { get; set; }
        public long? CouponId { get; set; }
        public long LocationId { get; set; }
        public long? ClosestLocationId { get; set; }
        public long EmployeeId { get; set; }
        public long? CustomerId { get; set; }

        /// <summary>
        /// Read and written through DateTimeJsonConverter; RequestedTime is a separate TimeSpan
        /// field.
        /// </summary>
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime RequestedDate { get; set; }
        public TimeSpan RequestedTime { get; set; }

        public bool AdminOverrideAnySlot { get; set; }

        public bool BypassEquipment { get; set; }

        /// <summary>
        /// Each nested QuoteItemRequest is itself a CoreRequestModel with its own
        /// BuildSigningString and Validate, which this class does not call.
        /// </summary>
        public List<QuoteItemRequest> Items { get; set; }

        public List<long> AddOnIds { get; set; }

        public List<BIAddOn> AddOns { get; set; }
        public long? ServiceConsultId { get; set; }

        public string? DiscountCode { get; set; }

        public bool ForReschedule { get; set; }
        /// <summary>
        /// Nullable, so it stays null unless set, whatever ForReschedule holds.
        /// </summary>
        public long? RescheduleAppointmentId { get; set; }
        public int? Qty { get; set; }
        public long? CartItemId { get; set; }

        public bool IsGuestBooking { get; set; }

        public bool IsMultiBooking { get; set; }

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
