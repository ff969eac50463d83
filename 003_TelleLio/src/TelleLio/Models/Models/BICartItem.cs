/*
 * Cart line model holding an item's type, quantity, prices, discounts, deposit and payment flags,
 * appointment and requested times, quote, guest, multi-booking and add-on data. Only Products is
 * created by the constructor; Guests, AddOns, PackagesAvailableIn, DiscountCodes and the other
 * reference properties start null, so callers must check them before use.
 */
using TelleLio.Models.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BICartItem : BasePricedModel
    {
        public BICartItem()
        {
            Products = new List<BIProduct>();
        }

        public long CartId { get; set; }
        public long ItemId { get; set; }
        public long ItemRefId { get; set; }
        public long ItemTypeId { get; set; }
        public string ItemType { get; set; }
        public string Description { get; set; }
        public long Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal ActualPrice { get; set; }
        public bool HidePrice { get; set; }
        public bool SkipCartPay { get; set; }
        public decimal Amount { get; set; }
        public long? TimeInMinutes { get; set; }
        public long StatusId { get; set; }
        public string Status { get; set; }
        public bool Late { get; set; }
        public long? EmployeeId { get; set; }
        public string EmployeeFirstName { get; set; }
        public string EmployeeLastName { get; set; }
        public DateTime? AppointmentDate { get; set; }
        /// <summary>
        /// AppointmentTime is a nullable time kept apart from AppointmentDate and serialized
        /// through TimeSpanJsonConverter; null leaves the time unset.
        /// </summary>
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan? AppointmentTime { get; set; }
        public long? PackageId { get; set; }
        public long? PackagePurchaseId { get; set; }
        public string AppliedPackageName { get; set; }
        public string AppliedPackageType { get; set; }
        public string DiscountCode { get; set; }
        public long? DiscountId { get; set; }
        /// <summary>
        /// DiscountedItemPrice is nullable, so null can be told apart from a discounted price of
        /// zero.
        /// </summary>
        public decimal? DiscountedItemPrice { get; set; }
        public string DiscountMessage { get; set; }
        public long? LocationId { get; set; }
        public bool ItemQuantityAdjusted { get; set; }
        /// <summary>
        /// RequestedQuantity is stored separately from Quantity, so the two can differ;
        /// ItemQuantityAdjusted and QuantityMessage are separate fields, and nothing here sets them
        /// from that difference.
        /// </summary>
        public long RequestedQuantity { get; set; }
        public string QuantityMessage { get; set; }
        public decimal Balance { get; set; }
        public string ExternalId { get; set; }
        public List<BIProduct> Products { get; set; }
        public bool IsSubscriptionItem { get; set; }
        public DateTime? SubscriptionUsableStart { get; set; }
        public bool HasCancellationPolicy { get; set; }
        public bool IsFullyPrepaid { get; set; }
        public bool IsRedeemed { get; set; }
        public bool IsDepositRequired { get; set; }
        public bool IsFullPaymentRequired { get; set; }
        public bool IsDepositPaid { get; set; }
        public decimal DepositAmount { get; set; }
        public string DiscountTypeOverride { get; set; }
        public decimal? DiscountTypeValueOverride { get; set; }
        public DateTime? RequestedDate { get; set; }
        /// <summary>
        /// RequestedDate and RequestedTime are separate from AppointmentDate and AppointmentTime
        /// and use the same pair of a nullable date and a converted TimeSpan.
        /// </summary>
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan? RequestedTime { get; set; }
        public long? QuoteItemId { get; set; }
        public bool IsQuoteValid { get; set; }
        public long? SpecialPriceId { get; set; }
        public bool IsForGuest { get; set; }
        public List<BIGuestInformation> Guests { get; set; }
        /// <summary>
        /// GuestGroupId and MultiBookId are nullable Guids, while MultiBookSequence is an int that
        /// stays zero when unset.
        /// </summary>
        public Guid? GuestGroupId { get; set; }
        public Guid? MultiBookId { get; set; }
        public int MultiBookSequence { get; set; }
        public List<BICartAddOn> AddOns { get; set; }
        public BIAddress MobileAddress { get; set; }
        public List<BIPackage> PackagesAvailableIn { get; set; }
        public List<BIServiceDiscount> DiscountCodes { get; set; }
        public bool IsRequestDetailsRequired { get; set; }
        public int? SelectionSequence { get; set; }
        /// <summary>
        /// The properties from here down are skipped by Newtonsoft JSON in both directions, so a
        /// cart item read from JSON has them at false, zero or null whatever the text held.
        /// </summary>
        [JsonIgnore]
        public bool IsConfirmationRequired { get; set; }
        [JsonIgnore]
        public string SpecialRequest { get; set; }
        [JsonIgnore]
        public List<string> SpecialRequestPhotos { get; set; }
        [JsonIgnore]
        public string ItemPhoto { get; set; }
        [JsonIgnore]
        public bool AllowQtySelection { get; set; }
        [JsonIgnore]
        public int MinQtySelection { get; set; }
        [JsonIgnore]
        public int MaxQtySelection { get; set; }
        [JsonIgnore]
        public decimal BasePrice { get; set; }
    }
}
