/*
 * A request to book one appointment. It holds the customer and user, location, service and staff,
 * the slot as a date with start and end times, a mobile address, a discount or package, add-ons,
 * the price and an optional payment in PurchaseRequest. It is signed through CoreRequestModel like
 * the other requests.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Books one appointment; a payment may travel with it in PurchaseRequest.
    /// </summary>
    public class BookAppointmentRequest : CoreRequestModel
    {
        public BookAppointmentRequest() : base()
        {
            // AddOns is an empty list after construction, never null.
            AddOns = new List<BIAddOn>();
        }

        public long CustomerId { get; set; }
        public long UserId { get; set; }
        public long AppointmentId { get; set; }
        public long QuoteHeaderId { get; set; }
        public long QuoteItemId { get; set; }
        public long LocationId { get; set; }
        public long ServiceId { get; set; }
        public long EmployeeId { get; set; }
        /// <summary>
        /// AppointmentDate gives the day, and StartTime and EndTime are TimeSpans within that day,
        /// for example 09:30 to 10:15.
        /// </summary>
        public DateTime AppointmentDate { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public bool MobileService { get; set; }
        /// <summary>
        /// MobileAddress and ClosestLocation go with MobileService.
        /// </summary>
        public BIAddress MobileAddress { get; set; }
        public long? ClosestLocation { get; set; }
        public string SpecialRequest { get; set; }
        public long? DiscountId { get; set; }
        public long? PackageId { get; set; }
        public long? PackagePurchaseId { get; set; }
        public bool SelectedSpecificEmployee { get; set; }
        public List<BIAddOn> AddOns { get; set; }
        /// <summary>
        /// The price is a decimal, so it stays exact in currency.
        /// </summary>
        public decimal Price { get; set; }
        public long ClassScheduleMasterId { get; set; }
        public long? InAppConsultId { get; set; }
        /// <summary>
        /// When this is null, the booking goes without a payment.
        /// </summary>
        public PurchaseAppointmentRequest PurchaseRequest { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            // The values from GetDictionary are signed with pApiKey as they are.
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
