using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using TelleLio.Models.Converters;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Request model for redeeming a discount on an e-commerce cart.
    /// </summary>
    public class RedeemEcomCartRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes RedeemEcomCartRequest.
        /// </summary>
        public RedeemEcomCartRequest() : base()
        { }

        /// <summary>
        /// Gets or sets the cart ID.
        /// </summary>
        /// <value>ID of the cart.</value>
        public long CartId { get; set; }

        /// <summary>
        /// Gets or sets the cart guid.
        /// </summary>
        /// <value>Cart guid.</value>
        public string CartGuid { get; set; }

        /// <summary>
        /// Gets or sets the optional package ID.
        /// </summary>
        /// <value>ID of the package.</value>
        public long? PackageId { get; set; }

        /// <summary>
        /// Gets or sets the optional package purchase ID.
        /// </summary>
        /// <value>ID of the package purchase.</value>
        public long? PackagePurchaseId { get; set; }

        /// <summary>
        /// Gets or sets the optional discount ID.
        /// </summary>
        /// <value>ID of the discount.</value>
        public long? DiscountId { get; set; }

        /// <summary>
        /// Gets or sets the discount code to redeem.
        /// </summary>
        /// <value>Discount code.</value>
        public string DiscountCode { get; set; }

        /// <summary>
        /// Gets or sets the optional cart item ID.
        /// </summary>
        /// <value>ID of the cart item.</value>
        public long? ItemId { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // Signing works on the dictionary captured here. Set every property, including the
            // optional IDs and DiscountCode, before calling, because later changes are not part of
            // this signing input.
            Dictionary<string, string> valueDictionary = GetDictionary();

            // The API key is passed straight through and is not stored on the request by this
            // method. A different key gives a different signature over the same values.
            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This method hides the base Validate and does not override it, so a call through a
            // CoreRequestModel reference runs only the base check. It adds no rules of its own for
            // the cart, discount or item IDs.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for updating appointment details of cart items.
    /// </summary>
    public class UpdateCartAppointmentDetailsRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes UpdateCartAppointmentDetailsRequest.
        /// </summary>
        public UpdateCartAppointmentDetailsRequest() : base()
        {
            // The list starts empty rather than null, so Items.Add works at once and serialization
            // writes an empty array instead of null.
            Items = new List<BICartItemAppointmentDetails>();
        }

        /// <summary>
        /// Gets or sets the cart ID.
        /// </summary>
        /// <value>ID of the cart.</value>
        public long CartId { get; set; }

        /// <summary>
        /// Gets or sets the cart guid.
        /// </summary>
        /// <value>Cart guid.</value>
        public string CartGuid { get; set; }

        /// <summary>
        /// Gets or sets the customer ID.
        /// </summary>
        /// <value>ID of the customer.</value>
        public long CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the appointment details of the cart items.
        /// </summary>
        /// <value>List of appointment details.</value>
        public List<BICartItemAppointmentDetails> Items { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // Signing uses the values present at this moment, so every entry in Items must be
            // filled in before the call. Items added afterwards are not covered by this signing
            // input.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. Through a base-typed
            // reference only the base check runs, and nothing here checks CustomerId or Items.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for updating cart package subscription.
    /// </summary>
    public class UpdatePackageSubscriptionRequest : CoreRequestModel
    {
        /// <summary>
        /// No fields are initialised here. PaymentType starts at 0, both flags start false, and
        /// PaymentDate starts null until the caller sets them.
        /// </summary>
        public UpdatePackageSubscriptionRequest() : base() { }

        /// <summary>
        /// Gets or sets ID of the package purchase.
        /// </summary>
        /// <value>ID of existing package purchase.</value>
        public long PackagePurchaseId { get; set; }

        /// <summary>
        /// Gets or sets PaymentType.
        /// </summary>
        /// <value>0 Outside Payment, 1 Brick Payment, 2 Gift Card</value>
        public long PaymentType { get; set; }

        /// <summary>
        /// Gets or sets token to be used for brick payment.
        /// </summary>
        /// <value>Square payment token retried from payment SDK.</value>
        public string PaymentToken { get; set; }

        /// <summary>
        /// Gets or sets value indicating if subscription should be cancelled.
        /// </summary>
        /// <value>True if subscription should be cancelled, false otherwise.</value>
        public bool CancelAtEndCycle { get; set; }

        /// <summary>
        /// Gets or sets value indicating if API skip payment gateway updating the subscription in Square.
        /// </summary>
        /// <value>True if update should be executed on Square, false otherwise.</value>
        public bool SkipPaymentGateway { get; set; }

        /// <summary>
        /// Gets or sets the date that will charge the customer with the subscription update.
        /// </summary>
        /// <value>date to charge customer.</value>
        public DateTime? PaymentDate { get; set; }

        /// <summary>
        /// Gets or sets the message (if any) entered during the subscription update.
        /// </summary>
        /// <value>Update message.</value>
        public string UpdateMessage { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // PaymentToken, PaymentDate and UpdateMessage may be null. The dictionary is built
            // from whatever is set at this point, so assign them before signing.
            Dictionary<string, string> valueDictionary = GetDictionary();

            // Dictionary for value pairs

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. Nothing here checks that
            // PaymentType holds one of the values listed in its doc comment.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting availability for a recurring appointment.
    /// </summary>
    public class RecurringAvailabilityRequest : CoreRequestModel
    {
        public RecurringAvailabilityRequest() : base()
        {
            // A bool already defaults to false, so removing this assignment changes nothing. It
            // keeps the default visible next to the list setup.
            BypassCanBook = false; // default can book to false
            // AddOns starts empty rather than null, so callers can append to it directly and the
            // request serializes an empty list when there are no add-ons.
            AddOns = new List<BIAddOn>();
        }

        /// <summary>
        /// Gets or sets the date of the appointment to check availability date for.
        /// </summary>
        /// <value>Appointment date to check.</value>
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end recurring date for the time period to get availability in.
        /// </summary>
        /// <value>Appointment recurring end date.</value>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets the start time of the requested hour range to get availability for.
        /// </summary>
        /// <value>Time span of start time of day to get availability for.</value>
        public TimeSpan StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time of the requested hour range to get availability for.
        /// </summary>
        /// <value>Time span of end time of day to get availability for.</value>
        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// Gets or sets the location id for the booking.
        /// </summary>
        /// <value>ID of the location for the booking, null to retrieve for all locations.</value>
        public long? LocationId { get; set; }

        /// <summary>
        /// Gets or sets ID of "Closest Location" as defined on given service in Tellelio. If provided, service availability for employees at closest location is compared against employee availability at checkout location, for determining pass/fail of possible bookings.
        /// </summary>
        /// <value>Provide same as LocationId for home service / perform services at current location, or id of closest TelleLio location if home service / performing at remote location.</value>
        public long? ClosestLocationId { get; set; }

        /// <summary>
        /// Gets or sets the employee id for the booking.
        /// </summary>
        /// <value>ID of the employee for the booking.</value>
        public long EmployeeId { get; set; }

        /// <summary>
        /// Gets or sets the service id for the booking.
        /// </summary>
        /// <value>ID of the service for the booking.</value>
        public long ServiceId { get; set; }

        /// <summary>
        /// Gets or sets the package id for the booking.
        /// </summary>
        /// <value>ID of the package for the booking if applicable, null if not apart of a package.</value>
        public long? PackageId { get; set; }

        /// <summary>
        /// Gets or sets the package purchase id for the booking.
        /// </summary>
        /// <value>ID of the package purchase for the booking if applicable, null if not apart of a package.</value>
        public long? PackagePurchaseId { get; set; }

        /// <summary>
        /// Gets or sets a flag for whether this is a customer mobile booking.
        /// </summary>
        /// <value>True if customer mobile booking, false if not.</value>
        public bool IsMobile { get; set; }

        /// <summary>
        /// Gets or sets any padding or gap time to add to the range of availability to return.
        /// </summary>
        /// <value>Forces ranges of availability to be broken up in this number of minutes.</value>
        public long PaddingInMinutes { get; set; }

        /// <summary>
        /// Gets or sets the existing or new customer id to load availability sessions/slots for.
        /// Required for use in proper session/slot/pass checking and itineraries, but not required if just getting standard range of availability for entire calendar.
        /// </summary>
        public long CustomerId { get; set; }

        /// <summary>
        /// Gets or sets indiciation that admin can book. Default is False
        /// </summary>
        public bool BypassCanBook { get; set; }

        /// <summary>
        /// Gets or sets equipment bypass.  When true, any equipment that is set as "DoNotAllowBooking" (VisibilityType) will be ignored and the blocked time not enforced.
        /// </summary>
        public bool BypassEquipment { get; set; }

        /// <summary>
        /// Because the constructor creates this list, it is never null unless a caller assigns null
        /// on purpose.
        /// </summary>
        public List<BIAddOn> AddOns { get; set; }

        /// <summary>
        /// Gets or sets BookQty (quantity) to get availability for when using service or package using capacity/seating and URL does not supply/override RequestQty.
        /// </summary>
        public int? BookQty { get; set; }

        /// <summary>
        /// Time between each recurrence. 
        /// Important distinction: RecurrenceTimeInt = 7 and RecurrenceTimeFrame = "Day" indicates
        /// the appointment begins every 7 days.    RecurrenceTimeInt = 1 and RecurrenceTimeFrame = "Week" indicates the same
        /// </summary>
        public int RecurrenceTimeInt { get; set; }

        /// <summary>
        /// "Day", "Week", "Month", "Year". Time between recurrences
        /// </summary>
        public string RecurrenceTimeFrame { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // StartDate, EndDate, the time window and the recurrence fields are all taken at this
            // point. Change any of them after signing and the signing input no longer matches the
            // request.
            Dictionary<string, string> valueDictionary = GetDictionary();

            // Dictionary for value pairs

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. No check here makes EndDate
            // later than StartDate, EndTime later than StartTime, RecurrenceTimeInt greater than
            // zero, or RecurrenceTimeFrame one of the documented words.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting available packages.
    /// </summary>
    public class GetAvailablePackagesRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetAvailablePackagesRequest.
        /// </summary>
        public GetAvailablePackagesRequest() : base()
        {
            // AddOns starts empty rather than null, so the request can be sent without add-ons and
            // still serialize an empty list.
            AddOns = new List<BIAddOn>();
        }

        /// <summary>
        /// Gets or sets the service ID to get packages availability for.
        /// </summary>
        /// <value>ID of the service.</value>
        public long ServiceId { get; set; }

        /// <summary>
        /// Gets or sets an optional existing customer ID to include customer packages for, if any.
        /// </summary>
        /// <value>ID of the customer.</value>
        public long? CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the location ID for the package availability.
        /// </summary>
        /// <value>ID of the location.</value>
        public long? LocationId { get; set; }

        /// <summary>
        /// Gets or sets the requested date to retrieve availability for included packages.
        /// </summary>
        /// <value>Requested date.</value>
        public DateTime? RequestedDate { get; set; }

        /// <summary>
        /// Gets or sets requested quantity if service is capacity / seat based and qty is relevant to packages.
        /// </summary>
        /// <value>Requested qty.</value>
        public int? Qty { get; set; }

        /// <summary>
        /// Gets or sets selected addons for the request
        /// </summary>
        /// <value>Selected addons.</value>
        public List <BIAddOn> AddOns { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // The nullable CustomerId, LocationId, RequestedDate and Qty are passed as whatever
            // they hold at this point, null included.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. ServiceId is not checked here
            // and may still be 0.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for redeeming promo code.
    /// </summary>
    public class RedeemPromoCodeRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes RedeemPromoCodeRequest.
        /// </summary>
        public RedeemPromoCodeRequest() : base()
        { }

        /// <summary>
        /// Gets or sets the discount code to redeem.
        /// </summary>
        /// <value>Discount code.</value>
        public string DiscountCode
        {
            // The code is sent as given. This class does not trim it or change its case.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ID of this customer that would be applying the promo code to a booking or package purchase.
        /// </summary>
        /// <value>ID of the customer.</value>
        public long CustomerId
        {
            // CustomerId is a plain long, so a caller who forgets it sends 0, not a missing value.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the optional service id for the booking, service addition, consult/waiver, service addon, or product.
        /// Advised to be provided if AppointmentId not provided (providing both service and appointment may throw error).
        /// </summary>
        /// <value>ID of the service.</value>
        public long? ServiceId
        {
            // This is left null unless set. Its doc comment advises sending either it or
            // AppointmentId, but not both.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the optional appointment id to redeem the code for, which implies an added service to this appointment, or voucher applied to a pass or session item of the appointment.
        /// Advised to be provided if ServiceId not provided (providing both service and appointment may throw error).
        /// </summary>
        /// <value>ID of the appointment.</value>
        public long? AppointmentId
        {
            // Nothing in this class stops ServiceId and AppointmentId from both being set at once.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the optional requested date for the booking, service addition or service addon to redeem the code for. Advised to be provided with ServiceId so that services booked or specific addons can be accommodated within the discount parameters (such as if requested days or category limitations)
        /// </summary>
        /// <value>Requested date.</value>
        public DateTime? RequestDate
        {
            // This is nullable, so when left unset the request carries no date rather than
            // DateTime.MinValue.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the optional requested start time for the booking, service addition or service addon to redeem the code for. Advised to be provided with ServiceId so that services booked or specific addons can be accommodated within the discount parameters (such as if requested days or category limitations)
        /// </summary>
        /// <value>Requested start time.</value>
        public TimeSpan? RequestStartTime
        {
            // The start time is nullable and independent of RequestDate. Nothing here pairs the
            // two.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the optional requested end time for the booking, service addition or service addon to redeem the code for. Advised to be provided with ServiceId so that services booked or specific addons can be accommodated within the discount parameters (such as if requested days or category limitations)
        /// </summary>
        /// <value>Requested end time.</value>
        public TimeSpan? RequestEndTime
        {
            // No check here requires this end time to be later than RequestStartTime.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the optional requested quantity for the booking, service addition or service addon to redeem the code for. Advised to be provided with ServiceId so that services booked or specific addons can be accommodated within the discount parameters (such as if requested days or category limitations)
        /// </summary>
        /// <value>Requested quantity.</value>
        public int? RequestQty
        {
            // When left null, no quantity is sent. A value of 0 is sent as 0.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the optional package ID to redeem the code for, which is applied to the package purchase (or pre sold package for integrations). 
        /// </summary>
        /// <value>ID of the package.</value>
        public long PackageId
        {
            // This property is not nullable, unlike most of the optional IDs in this class, so "no
            // package" is sent as 0.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the optional selected addons for the request
        /// </summary>
        /// <value>Selected addons.</value>
        public List<long> SelectedAddOnIds { get; set; }

        /// <summary>
        /// Gets or sets the optional flag denoting true/false whether we are using this promo for class or not.
        /// </summary>
        /// <value>flag describing whether we are using this promo for class or not.</value>
        public bool IsClass { get; set; }

        /// <summary>
        /// Gets or sets the optional selected employee ID for the request.
        /// </summary>
        /// <value>ID for employee.</value>
        public long? SelectedEmployeeId { get; set; }

        /// <summary>
        /// Gets or sets the optional location ID to use for the request.
        /// </summary>
        /// <value>ID for location.</value>
        public long? LocationId { get; set; }

        /// <summary>
        /// Gets or sets the optional quote item ID to use for the request.
        /// </summary>
        /// <value>ID for quote item.</value>
        public long QuoteItemId { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // SelectedAddOnIds is never created by the constructor. It stays null unless the
            // caller assigns a list before signing.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. The ServiceId and
            // AppointmentId combination is not checked here.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting current cart item availability.
    /// </summary>
    public class GetCartItemAvailabilityRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetCartItemAvailabilityRequest.
        /// </summary>
        public GetCartItemAvailabilityRequest():base()
        { }

        /// <summary>
        /// Gets or sets the cart guid to retrieve information for.
        /// </summary>
        /// <value>Cart guid.</value>
        public string CartGuid
        {
            // CartGuid is a string and is not initialised, so it is null until set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the location ID of the cart where the current customer would be checking out.
        /// </summary>
        /// <value>ID of the checkout location.</value>
        public long CheckoutLocationId
        {
            // CheckoutLocationId is a plain long, so an unset value goes out as 0.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the customer ID of the current customer.
        /// </summary>
        /// <value>ID of the customer.</value>
        public long? CustomerId
        {
            // A null CustomerId is valid here. Its type lets the request go out without a
            // customer.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ID of the cart item to retrieve availability for.
        /// </summary>
        /// <value>ID of the cart item.</value>
        public long CartItemId
        {
            // The availability lookup is for the single cart item named by this ID. A value of 0
            // means it was not set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets an optional requested date for the item availability (for example wanting to move a cart item appointment to specific day/time).
        /// </summary>
        /// <value>Requested date.</value>
        public DateTime? RequestedDate
        {
            // When this is null, no specific date is requested.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag to indicate that all items in the cart are part of a group booking and should be assigned to the same employee if multiple items are processed.
        /// </summary>
        /// <value>Flag for group booking.</value>
        public bool IsGroupBooking
        {
            // This is false unless set, which means items are treated as not part of a group
            // booking.
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // The cart fields are captured as set at this point. Assign CartGuid and CartItemId
            // before calling.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. The cart fields are not
            // checked here.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for redeeming a discount code for a pass on an active appointment.
    /// </summary>
    public class RedeemDiscountAppointmentRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes RedeemDiscountAppointmentRequest.
        /// </summary>
        public RedeemDiscountAppointmentRequest()
            : base()
        { }

        /// <summary>
        /// Gets or sets the appointment ID to redeem discount code for.
        /// </summary>
        /// <value>ID of the appointment.</value>
        public long AppointmentId
        {
            // An unset AppointmentId is 0.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the discount code to redeem.
        /// </summary>
        /// <value>Discount code.</value>
        public string DiscountCode
        {
            // The code is sent exactly as given.
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // Both values must be assigned before this call to be part of the signing input.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. There are no extra checks
            // here.
            return base.Validate();
        }
    }

    /// <summary>
    /// Requets model for deleting a resource.
    /// </summary>
    public class DeleteNoteResourceRequest : CoreRequestModel
    {
        /// <summary>
        /// ID of the note
        /// </summary>
        public long NoteId { get; set; }

        /// <summary>
        /// ID of the resource to be deleted.
        /// </summary>
        public long ResourceId { get; set; }

        /// <summary>
        /// Initializes DeleteNoteResourceRequest.
        /// </summary>
        public DeleteNoteResourceRequest()
            : base()
        { }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // NoteId and ResourceId both default to 0 until set.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }



    /// <summary>
    /// Request model for checking validity of R/O
    /// </summary>
    public class ROValidityRequest : CoreRequestModel
    {  /// <summary>
       /// Initializes ROValidityRequest.
       /// </summary>
        public ROValidityRequest()
            : base()
        { }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // LocationId, UserId and RONum are declared below this method but are included just
            // the same, as long as they are set before the call.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. RONum is a decimal and is not
            // checked here for being a whole number.
            return base.Validate();
        }
        // The external system location ID provided by the integrated company.
        public long LocationId { get; set; }

        // The unique user id that the appointment will be booked with.
        public long UserId { get; set; }

        // The R/O Number attempting to be booked with.
        public decimal RONum { get; set; }
    }

    /// <summary>
    /// Request model for searching for tag based offerings.
    /// </summary>
    public class SearchRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes SearchRequest.
        /// </summary>
        public SearchRequest() : base()
        {
            // A bool already defaults to false, so this line only makes the default explicit.
            BypassCanBook = false; // default can book to false
            // All three lists start empty rather than null, so each filter can be left out or
            // appended to without a null check.
            AddOnIds = new List<long>();
            AddOns = new List<BIAddOn>();
            // An empty LocationIds list is sent as an empty array, not as null.
            LocationIds = new List<long>();
        }

        /// <summary>
        /// Gets or sets the tag category ID to search for.
        /// </summary>
        /// <value>All values in MasterLiterals where ListType = Tags category.</value>
        public long TagCategoryId { get; set; }

        /// <summary>
        /// Gets or sets the specific tag ID to search for.
        /// </summary>
        /// <value>ID of the specific tag to search for.</value>
        public long? TagId { get; set; }

        // Optional search specific employee

        /// <summary>
        /// Gets or sets optional parameter that when provided only services associated with the employee are returned.
        /// </summary>
        /// <value>ID of the employee.</value>
        public long? SearchEmployeeId { get; set; }

        // Optional search specific company

        /// <summary>
        /// Gets or sets optional parameter that when provided only services associated with the company are returned.
        /// </summary>
        /// <value>ID of the company.</value>
        public long? SearchCompanyId { get; set; }

        // Optional locations id's to narrow results by (browser might have it handy on their own profile).
        /// <summary>
        /// Gets or sets locations ID's to filter the list of offerings by.
        /// </summary>
        /// <value>List of locations.</value>
        public List<long> LocationIds { get; set; }

        // Example passes in a start date, say, today – so within the next 7 (or X) days,
        // which days or spans have availiablility that can support this service?

        /// <summary>
        /// Gets or sets DEPRECATED
        /// </summary>
        /// <value>Requested date.</value>
        public DateTime? RequestedDate { get; set; }

        /// <summary>
        /// Gets or sets the date of the appointment to check availability date for.
        /// </summary>
        /// <value>Appointment date to check.</value>
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end date for the time period to get availability in.
        /// </summary>
        /// <value>Appointment end date.</value>
        public long NumberOfDays { get; set; }

        /// <summary>
        /// Gets or sets the location id for the booking.
        /// </summary>
        /// <value>ID of the location for the booking, null to retrieve for all locations.</value>
        public long? LocationId { get; set; }

        /// <summary>
        /// Gets or sets ID of "Closest Location" as defined on given service in Tellelio. If provided, service availability for employees at closest location is compared against employee availability at checkout location or request doing search, for determining pass/fail of possible bookings.
        /// </summary>
        /// <value>Provide same as LocationId for home service / perform services at current location, or id of closest TelleLio location if home service / performing at remote location.</value>
        public long? ClosestLocationId { get; set; }

        /// <summary>
        /// Gets or sets the employee id for the booking.
        /// </summary>
        /// <value>ID of the employee for the booking.</value>
        public long? EmployeeId { get; set; }

        /// <summary>
        /// Gets or sets the service id for the booking.
        /// </summary>
        /// <value>ID of the service for the booking.</value>
        public long ServiceId { get; set; }

        /// <summary>
        /// Gets or sets the package id for the booking.
        /// </summary>
        /// <value>ID of the package for the booking if applicable, null if not apart of a package.</value>
        public long? PackageId { get; set; }

        /// <summary>
        /// Gets or sets the package purchase id for the booking.
        /// </summary>
        /// <value>ID of the package purchase for the booking if applicable, null if not apart of a package.</value>
        public long? PackagePurchaseId { get; set; }

        /// <summary>
        /// Gets or sets a flag for whether this is a customer mobile booking.
        /// </summary>
        /// <value>True if customer mobile booking, false if not.</value>
        public bool IsMobile { get; set; }

        /// <summary>
        /// Gets or sets any padding or gap time to add to the range of availability to return.
        /// </summary>
        /// <value>Forces ranges of availability to be broken up in this number of minutes.</value>
        public long PaddingInMinutes { get; set; }

        /// <summary>
        /// Gets or sets the existing or new customer id to load availability sessions/slots for.
        /// Required for use in proper session/slot/pass checking and itineraries, but not required if just getting standard range of availability for entire calendar.
        /// </summary>
        public long? CustomerId { get; set; }

        /// <summary>
        /// Gets or sets indiciation that admin can book. Default is False
        /// </summary>
        public bool BypassCanBook { get; set; }

        /// <summary>
        /// Gets or sets equipment bypass.  When true, any equipment that is set as "DoNotAllowBooking" (VisibilityType) will be ignored and the blocked time not enforced.
        /// </summary>
        public bool BypassEquipment { get; set; }

        /// <summary>
        /// Gets the list of selected addon ids
        /// </summary>
        public List<long> AddOnIds { get; set; }

        /// <summary>
        /// Gets the list of selected addons
        /// </summary>
        public List<BIAddOn> AddOns { get; set; }

        /// <summary>
        /// (optional) The ServiceConsultId
        /// </summary>
        public long? ServiceConsultId { get; set; }


        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // StartDate goes through DateTimeJsonConverter when serialized. Whether signing sees
            // the same text depends on GetDictionary and is not controlled here.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. NumberOfDays and ServiceId
            // are not checked here.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for blocking employee availability group.
    /// </summary>
    public class BlockAvailabilityGroupRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes BlockAvailabilityGroupRequest.
        /// </summary>
        public BlockAvailabilityGroupRequest() : base()
        {
        }

        /// <summary>
        /// Gets or sets the location ID of this blocked time. Null can be sent if available employee worked a person so schedule is appropriately impacted. Also use if employee is a home service employee. If external calendar (Google) event has location, that will be utilized. 
        /// </summary>
        /// <value>ID of the location (unless an external calendar event has a location, which will be utilized).</value>
        public long? LocationId { get; set; }

        /// <summary>
        /// Gets or sets the employee ID of this blocked time. ID of the employee.
        /// </summary>
        /// <value>ID of the employee.</value>
        public long EmployeeId { get; set; }

        /// <summary>
        /// Gets or sets the start block date.
        /// Applied with start and end time, the date to block an employee's availability.
        /// </summary>
        /// <value>Start block date.</value>
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end block date. 
        /// Applied with start and end time, the date to block an employee's availability.
        /// </summary>
        /// <value>End block date.</value>
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets the start time of block according to ClientTimeZone.
        /// </summary>
        /// <value>Start time of block.</value>
        public TimeSpan BlockStart { get; set; }

        /// <summary>
        /// Gets or sets the end time of block according to ClientTimeZone.
        /// </summary>
        /// <value>End time of block.</value>
        public TimeSpan BlockEnd { get; set; }

        /// <summary>
        /// Gets or sets the type of blocking to perform (@see BlockTypeE).
        /// </summary>
        /// <value>Type of blocking.</value>
        public BlockTypeE BlockType { get; set; }

        /// <summary>
        /// Gets or sets the description of the block.
        /// </summary>
        /// <value>Description of block.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets optional identifier for the group of blocked slots entered.
        /// </summary>
        /// <value>ID of group to be returned/utilized in the availabilities returned for entered blocked times.</value>
        public string GroupIdentifier { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // A null LocationId is allowed and is passed along as null. BlockStart, BlockEnd and
            // BlockType must be set before this call.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. Nothing here requires EndDate
            // to be on or after StartDate, or BlockEnd to be after BlockStart.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for blocking employee availability and returning a template for blocking time off.
    /// </summary>
    public class BlockSlotTemplateRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes BlockSlotTemplateRequest.
        /// </summary>
        public BlockSlotTemplateRequest() : base()
        {
            // Items starts empty rather than null. Per the TemplateId doc, 0 and -1 have special
            // meanings, so leave TemplateId at 0 only when a new template is intended.
            Items = new List<BIBlockSlotTemplateItem>();
        }

        /// <summary>
        /// Gets or sets the blocktemplate id you are viewine
        /// </summary>
        /// If id==0 A new blocktemplate is created
        /// If id==-1 existing slots, for the employee and location, are updated
        public long TemplateId { get; set; }

        /// <summary>
        /// Gets or sets the location ID of this blocked time. Null can be sent if available employee worked a person so schedule is appropriately impacted. Also use if employee is a home service employee. If external calendar (Google) event has location, that will be utilized. 
        /// </summary>
        /// <value>ID of the location (unless an external calendar event has a location, which will be utilized).</value>
        public long LocationId { get; set; }

        /// <summary>
        /// Gets or sets the employee ID of this blocked time. ID of the employee.
        /// </summary>
        /// <value>ID of the employee.</value>
        public long EmployeeId { get; set; }

        /// <summary>
        /// Gets or sets the items of time to block. "slots"
        /// </summary>
        /// List of BIBlockSlotTemplateItem
        /// <value>
        /// The start date, end date and time to block
        /// </value>
        public List<BIBlockSlotTemplateItem> Items { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // TemplateId defaults to 0. Per its doc, sending the request unchanged asks for a new
            // template.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. The meaning of TemplateId is
            // not checked here.
            return base.Validate();
        }
    }


    /// <summary>
    /// Request model for blocking employee availability.
    /// </summary>
    public class BlockAvailabilitiesRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes BlockAvailabilitiesRequest.
        /// </summary>
        public BlockAvailabilitiesRequest() : base()
        {
            // BlockedSlots starts empty. Each entry is itself a full request model with its own
            // BuildSigningString.
            BlockedSlots = new List<BlockAvailabilityRequest>();
        }

        // Can contain one or more dates/times etc.etc.to block off availability

        /// <summary>
        /// BlockAvailabilityRequest
        /// Gets or sets the requests of block availability.
        /// Contains the date span to block off availability.
        /// </summary>
        /// <value>List of block requests.</value>
        public List<BlockAvailabilityRequest> BlockedSlots { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // Only this outer request is signed here. This method does not call BuildSigningString
            // on the items in BlockedSlots.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. The entries in BlockedSlots
            // are not validated by this call.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for blocking employee availability.
    /// </summary>
    public class BlockAvailabilityRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes BlockAvailabilityRequest.
        /// </summary>
        public BlockAvailabilityRequest() : base()
        {
        }

        /// <summary>
        /// Gets or sets the NumberOfDays BlockStart
        /// Using BlockStart, delineate what date to start from for what you are querying.
        /// </summary>
        /// <value>Block start date.</value>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end date for the time period to get block information in.
        /// </summary>
        /// <value>Appointment end date.</value>
        public long NumberOfDays { get; set; }

        /// <summary>
        /// Gets or sets the location id for the booking.
        /// </summary>
        /// <value>ID of the location for the booking, null to retrieve for all locations.</value>
        public long? LocationId { get; set; }

        /// <summary>
        /// Gets or sets the employee id for the booking.
        /// </summary>
        /// <value>ID of the employee for the booking.</value>
        public long EmployeeId { get; set; }

        /// <summary>
        /// Gets or sets the blocked time database ID.
        /// Employee blocked time entry ID for existing availabilities where block time worked.
        /// If unsure of BlockId: Pass true for "IncludeInternalData" on call, with ServiceId = 0 (for all), and rely on BIBlock.Period.Data.BlockId, pass this BlockId, to update block info.
        /// </summary>
        /// <value>ID of blocked time In DB.</value>
        public long BlockId { get; set; }

        /// <summary>
        /// Gets or sets the date for the block.
        /// Applied with start and end time, the date to block an employee's availability.
        /// </summary>
        /// <value>Block date.</value>
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime BlockDate { get; set; }

        /// <summary>
        /// Gets or sets the start time of block according to ClientTimeZone.
        /// </summary>
        /// <value>Start time of block.</value>
        public TimeSpan BlockStart { get; set; }

        /// <summary>
        /// Gets or sets the end time of block according to ClientTimeZone.
        /// </summary>
        /// <value>End time of block.</value>
        public TimeSpan BlockEnd { get; set; }

        /// <summary>
        /// Gets or sets the location for this block. This does not filter the availability, it indicates
        /// where the block time was updated.
        /// </summary>
        /// <value>Location of block.</value>
        public long? BlockLocationId { get; set; }

        /// <summary>
        /// Gets or sets the description of the block.
        /// Used to associate a name value or description of the block so that the employee can tell what this block is being used for.
        /// </summary>
        /// <value>Description of block.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the interface code of the block.
        /// If a company has an external system that is essentially taking the same block times for multiple employees,
        /// they can reference an interface code which can be used to understand what grouping that block falls under,
        /// such as the resource that is being booked within an appointment.
        /// </summary>
        /// <value>Interface code of block.</value>
        public string InterfaceCode { get; set; }

        /// <summary>
        /// Gets or sets the type of blocking to perform (@see BlockTypeE).
        /// </summary>
        /// <value>Type of blocking.</value>
        public BlockTypeE BlockType { get; set; }

        /// <summary>
        /// Gets or sets optional identifier for the group of blocked slots entered.
        /// </summary>
        /// <value>ID of group to be returned/utilized in the availabilities returned for entered blocked times.</value>
        public string GroupIdentifier { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // BlockId defaults to 0. Per its doc, an existing block is updated only when the real
            // BlockId is supplied.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. BlockStart and BlockEnd are
            // not checked against each other here.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for booking appointments.
    /// </summary>
    public class BookAppointmentsRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes BookAppointmentsRequest.
        /// </summary>
        public BookAppointmentsRequest() : base()
        {
            // Both lists start empty rather than null, so the request can go out without receipts.
            Appointments = new List<BookAppointmentRequest>();
            // Receipts and Appointments are independent lists. Nothing here ties an entry in one
            // to an entry in the other.
            Receipts = new List<BIAppointmentIntReceipt>();
        }

        /// <summary>
        /// Gets or sets the list of appointments being requested to via the Cart API.
        /// </summary>
        /// <value>List of requests.</value>
        public List<BookAppointmentRequest> Appointments { get; set; }

        /// <summary>
        /// Gets or sets the list of receipt information associated with the transaction passed in.
        /// </summary>
        /// <value>Information for receipt(s).</value>
        public List<BIAppointmentIntReceipt> Receipts { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // The appointments in the list are not signed one by one here. Only this outer request
            // goes through the signing step.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. An empty Appointments list is
            // not rejected here.
            return base.Validate();
        }
    }

    /// <summary>
    /// This request carries a device event for a cart. It has no doc comments, so the meaning of
    /// each field comes only from its name.
    /// </summary>
    public class CartDeviceEventRequest : CoreRequestModel
    {
        /// <summary>
        /// This constructor does not write `: base()`, but C# still calls the parameterless base
        /// constructor implicitly, so it behaves the same as the others.
        /// </summary>
        public CartDeviceEventRequest()
        {
        }

        public long CartId { get; set; }

        public string TerminalId { get; set; }

        public string EventId { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            // CartId, TerminalId and EventId are taken as they stand at this point.
            Dictionary<string, string> valueDictionary = GetDictionary(); // Dictionary for value pairs

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// This hides the base Validate and does not override it.
        /// </summary>
        public bool Validate()
        {
            return base.Validate();
        }
    }

    /// <summary>
    /// This request carries a device transaction for a cart, together with any tips.
    /// </summary>
    public class CartDeviceTransactionRequest : CoreRequestModel
    {
        /// <summary>
        /// Tips starts empty rather than null, so a transaction without tips serializes an empty
        /// list.
        /// </summary>
        public CartDeviceTransactionRequest() : base()
        {
            Tips = new List<BICartGratuity>();
        }

        public long CartId { get; set; }

        /// <summary>
        /// This holds JSON text as a single string. It is sent as-is and is not parsed here.
        /// </summary>
        public string TransactionJson { get; set; }

        /// <summary>
        /// Amount is a decimal, so currency values keep their exact cents with no floating-point
        /// rounding.
        /// </summary>
        public decimal Amount { get; set; }

        public long TransactionSource { get; set; }

        public List<BICartGratuity> Tips { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            // TransactionJson is passed to signing as the raw string it holds.
            Dictionary<string, string> valueDictionary = GetDictionary(); // Dictionary for value pairs

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// This hides the base Validate and does not override it. Amount is not checked here for
        /// being positive.
        /// </summary>
        public bool Validate()
        {
            return base.Validate();
        }
    }

    /// <summary>
    /// This request completes a cart. The constructor sets nothing, so all flags start false and
    /// all strings start null.
    /// </summary>
    public class CompleteCartRequest : CoreRequestModel
    {
        public CompleteCartRequest()
        {
        }

        public long CartId { get; set; }

        /// <summary>
        /// PayUsingCardOnFile and PayUsingCard are separate fields. Nothing here stops both from
        /// being set.
        /// </summary>
        public bool PayUsingCardOnFile { get; set; }

        public string PayUsingCard { get; set; }

        public bool IsWebrezproCharge { get; set; }

        public string WebrezproResponse { get; set; }

        public string WebrezproVerifyRoomResponse { get; set; }

        public string RoomId { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            // The payment fields are taken as they stand at this point, null strings included.
            Dictionary<string, string> valueDictionary = GetDictionary(); // Dictionary for value pairs

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// This hides the base Validate and does not override it.
        /// </summary>
        public bool Validate()
        {
            return base.Validate();
        }
    }

    /// <summary>
    /// Check version request model
    /// </summary>
    public class CheckVersionRequest : BaseNoAuthRequestModel
    {
        /// <summary>
        /// Initializes CheckVersionRequest.
        /// </summary>
        public CheckVersionRequest()
            : base()
        { }

        /// <summary>
        /// Gets or sets the company ID.
        /// </summary>
        /// <value>ID of the company.</value>
        public long CompanyId { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            // This request derives from BaseNoAuthRequestModel and has no signing step. Any code
            // path that signs every request before sending must skip this type, or the call ends
            // in NotSupportedException.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Request model for saving customer note.
    /// </summary>
    public class CustomerNoteRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes CustomerNoteRequest.
        /// </summary>
        public CustomerNoteRequest()
            : base()
        {
            // DeletedResourceIds starts empty rather than null. CustomerNote is not created here
            // and stays null until assigned.
            DeletedResourceIds = new List<long>();
        }

        /// <summary>
        /// Gets or sets the Customer Note.
        /// </summary>
        /// <value>Customer Note.</value>
        public BICustomerNote CustomerNote { get; set; }

        /// <summary>
        /// Gets or sets the deleted resource Ids.
        /// </summary>
        /// <value>Deleted resource Ids.</value>
        public List<long> DeletedResourceIds { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // CustomerNote is a nested object. Whether its contents reach the signing input
            // depends on GetDictionary.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. A null CustomerNote is not
            // rejected here.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting appointments.
    /// </summary>
    public class GetAppointmentsRequestInt : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetAppointmentsRequestInt.
        /// </summary>
        public GetAppointmentsRequestInt() : base()
        {
            // Both filter lists start empty rather than null, so "no filter" is sent as an empty
            // array.
            Services = new List<long>();
            Employees = new List<long>();
        }

        /// <summary>
        /// Gets or sets the date of the appointment to check availability date for.
        /// </summary>
        /// <value>Appointment date to check.</value>
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end date for the time period to get availability in.
        /// </summary>
        /// <value>Appointment end date.</value>
        public long NumberOfDays { get; set; }

        /// <summary>
        /// Gets or sets the optional location id for the booking. Pass 0 if looking for all locations.
        /// </summary>
        /// <value>ID of the location for the booking, null to retrieve for all locations.</value>
        public long? LocationId { get; set; }

        /// <summary>
        /// Gets or sets the optional employee id for the employee's appointments.
        /// </summary>
        /// <value>ID of the employee for the booking.</value>
        public long? EmployeeId { get; set; }

        /// <summary>
        /// Gets or sets optional ID filter for customer's appointments.
        /// </summary>
        public long? CustomerId { get; set; }

        /// <summary>
        /// Gets or sets optional ID filter for service appointments.
        /// </summary>
        public long? ServiceId { get; set; }

        /// <summary>
        /// Gets or sets the future date to fetch till which appointments need to be pulled.
        /// </summary>
        public long? ServiceFutureRange { get; set; }

        /// <summary>
        /// Gets or sets the last cycle date.
        /// </summary>
        public DateTime LastCycle { get; set; }

        /// <summary>
        /// Gets or sets the selected Services.
        /// </summary>
        public List<long> Services { get; set; }

        /// <summary>
        /// Gets or sets the selected Employees.
        /// </summary>
        public List<long> Employees { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // LastCycle is a plain DateTime. When it is not set, DateTime.MinValue is sent.
            Dictionary<string, string> valueDictionary = GetDictionary();

            // Dictionary for value pairs

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. NumberOfDays is not checked
            // here.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for canceling a cart.
    /// </summary>
    public class CancelCartRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes CancelCartRequest.
        /// </summary>
        public CancelCartRequest()
            : base()
        { }

        /// <summary>
        /// Gets or sets the cart ID to cancel.
        /// </summary>
        /// <value>ID of the cart.</value>
        public long CartId
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // Only CartId and the inherited fields take part in signing here.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. A CartId of 0 is not rejected
            // here.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting a form.
    /// </summary>
    public class GetFormRequest : CoreRequestModel
    {
        /// <summary>
        /// There is no `: base()` here, but the base constructor still runs implicitly.
        /// </summary>
        public GetFormRequest()
        { }

        public long AnswerId
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // AnswerId is the only field this class declares.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for accessing information for the RecoverAccountCode API method.
    /// </summary>
    public class RecoverAccountCodeRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes RecoverAccountCodeRequest.
        /// </summary>
        public RecoverAccountCodeRequest()
            : base()
        { }

        /// <summary>
        /// Gets or sets the account recovery method (RA_METHOD_USERNAME, RA_METHOD_PASSWORD or RA_METHOD_TEXT).
        /// </summary>
        /// <value>Recovery method.</value>
        public string RecoverAccountMethod
        {
            // The recovery method is a free string. It is not checked against the three names
            // listed in its doc comment.
            get;
            set;
        }

        /// <summary>
        /// When RecoverAccountMethod = RA_METHOD_USERNAME of the supplied recover codes, set this to the email address you wish the username (if already exists) sent to.
        /// When RecoverAccountMethod = RA_METHOD_PASSWORD of the supplied recover codes, set this to the email address of the given username account you wish the code sent to.
        /// </summary>
        /// <value>Email address.</value>
        public string Email
        {
            // Per its doc comment, whether Email or Phone with CountryCode is used depends on
            // RecoverAccountMethod. This class does not enforce that pairing.
            get;
            set;
        }

        /// <summary>
        /// When RecoverAccountMethod = RA_METHOD_TEXT, this is the mobile phone number associated with the varlid account.
        /// </summary>
        /// <value>Mobile phone number.</value>
        public string Phone
        {
            get;
            set;
        }

        /// <summary>
        /// When RecoverAccountMethod = RA_METHOD_TEXT, this is the string ID of the country associated with the mobile phone number.
        /// </summary>
        /// <value>Country string ID.</value>
        public string CountryCode
        {
            get;
            set;
        }

        /// <summary>
        /// If true, AccountRecoveryCode will be set in returned customer profile record and can be applied to ResetPasswordRequest.AccountRecoveryCode. Otherwise, a code for one time login is set in the CustomerProfile.AccountRecoveryCode property (this is returned to end-user's email or via ShortMessageService, when calling RecoverAccountPassword, in place of a one time password).
        /// </summary>
        /// <value>Flag indicating usernotnull code usage.</value>
        public bool IsCodeForRecoverAccount
        {
            get;
            set;
        }

        /// <summary>
        /// Signing is not supported for this request.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // Unlike the other CoreRequestModel types in this file, this one refuses to sign. Code
            // that signs every CoreRequestModel generically gets NotSupportedException here and
            // must send this request without calling BuildSigningString.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Request model for sending A reminder to selected forms in cart.
    /// </summary>
    public class SendFormRemindersRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes SendFormRemindersRequest.
        /// </summary>
        public SendFormRemindersRequest()
            : base()
        { }

        /// <summary>
        /// Gets or sets the TrackingId for the form.
        /// </summary>
        /// <value>Cart to send form reminder for.</value>
        public long TrackingId { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // TrackingId defaults to 0 until set.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting forms.
    /// </summary>
    public class GetFormsRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetFormsRequest.
        /// </summary>
        public GetFormsRequest()
            : base()
        { }

        /// <summary>
        /// Gets or sets the appointment id to retrieve forms for.
        /// </summary>
        /// <value>ID of the appointment.</value>
        public long AppointmentId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the customer id to retrieve forms for.
        /// </summary>
        /// <value>ID of the customer.</value>
        public long CustomerId
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // AppointmentId and CustomerId both default to 0 when not set.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting lobby display
    /// </summary>
    public class GetLobbyRequest : CoreRequestModel
    {
        public GetLobbyRequest()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the location ID of the lobby
        /// </summary>
        public long? LocationId
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // A null LocationId is sent as null.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting carts.
    /// </summary>
    public class GetCartsRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetCartsRequest.
        /// </summary>
        public GetCartsRequest()
            : base()
        { }

        /// <summary>
        /// Gets or sets the customer ID of carts to retrieve.
        /// </summary>
        /// <value>ID of the customer.</value>
        public long? CustomerId
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // A null CustomerId is passed along as null.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting customer profiles.
    /// </summary>
    public class GetProfilesRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetProfilesRequest.
        /// </summary>
        public GetProfilesRequest() : base()
        {
            // TargetUserIds starts empty rather than null. An empty list is sent as an empty
            // array.
            TargetUserIds = new List<long>();
        }

        /// <summary>
        /// Gets or sets the target customer IDs.
        /// </summary>
        /// <value>IDs of the target users.</value>
        public List<long> TargetUserIds
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // The ID list is taken as it stands when this is called.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. An empty TargetUserIds list
            // is not rejected here.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for GetPurchasableCartItems Cart API method.
    /// </summary>
    public class GetPurchasableCartItemsRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetPurchasableCartItemsRequest.
        /// </summary>
        public GetPurchasableCartItemsRequest()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the cart ID to retrieve items for.
        /// </summary>
        /// <value>Cart ID of data to propagate.</value>
        public long CartId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the customer ID.
        /// </summary>
        /// <value>ID of the customer.</value>
        public long CustomerId
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or sets the text to match.
        /// </summary>
        /// <value>The text to match.</value>
        public string MatchText
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the maximum results per type.
        /// </summary>
        /// <value>The maximum results per type.</value>
        public int MaxResultsPerType
        {
            // When the caller never sets this property, the request carries 5. An explicit 0 is
            // sent as 0 and does not fall back to 5.
            get; set;
        } = 5;

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // MatchText may be null. MaxResultsPerType keeps its default of 5 unless a caller
            // changes it.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. A zero or negative
            // MaxResultsPerType is not rejected here.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for retrieving equipment.
    /// </summary>
    public class GetEquipmentRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetEquipmentRequest.
        /// </summary>
        public GetEquipmentRequest()
            : base()
        {

        }

        /// <summary>
        /// Gets or sets the location ID to retrieve equipment for.
        /// </summary>
        /// <value>ID of the location.</value>
        public long LocationId
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // LocationId is a plain long, so an unset value goes out as 0.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting customer form images.
    /// </summary>
    public class GetCustomerFormImagesRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetCustomerFormImagesRequest.
        /// </summary>
        public GetCustomerFormImagesRequest()
            : base()
        { }

        /// <summary>
        /// Gets or sets the customer id to retrieve images form data for.
        /// </summary>
        /// <value>ID of the customer.</value>
        public long CustomerId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the customer form data id to retrieve images for.
        /// </summary>
        /// <value>ID of the form data.</value>
        public long FormDataId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the question id to retrieve images for.
        /// </summary>
        /// <value>ID of the question.</value>
        public long QuestionId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the answer id to retrieve images for.
        /// </summary>
        /// <value>ID of the answer.</value>
        public long AnswerId
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // All four IDs default to 0 when not set.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Get genders request model
    /// </summary>
    public class GetGendersRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetGendersRequest.
        /// </summary>
        public GetGendersRequest()
            : base()
        { }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // This request adds no fields, so only the inherited values take part in signing.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for carts request.
    /// </summary>
    public class GetCartRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetCartRequest.
        /// </summary>
        public GetCartRequest()
            : base()
        { }

        /// <summary>
        /// Gets or sets the cart ID to retrieve items for.
        /// </summary>
        /// <value>Cart ID of data to propagate.</value>
        public long CartId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the cart guid to retrieve items for.
        /// </summary>
        /// <value>Cart guid of data to propagate.</value>
        public string CartGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ID of the location where this cart is checking out. This helps determine
        /// payment processor information for Square.
        /// </summary>
        /// <value>ID of the checkout location.</value>
        public long? CheckoutLocationId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the existing or new customer id to attach to the cart (generally the logged in user).
        /// </summary>
        /// <value>ID of customer logged in.</value>
        public long? CustomerId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets inidication to refetch items with applicable taxes based on customer id provided.
        /// </summary>
        /// <value>Indication to refetch tax items.</value>
        public bool GetForPayment
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets indication to model for receipt.
        /// </summary>
        public bool GetForReceipt
        {
            // GetForReceipt is independent of GetForPayment. Both may be true at once, and nothing
            // here prevents it.
            get;
            set;
            // if GetForPayment = true, you can restrict cart items that do not have associated banner or
            // other attributes set that would make them purchaseable, such as preventing pass from being pushed to cart from recommended services if pass is at max
            // limit of quantity for the customer.
        }

        /// <summary>
        /// This is false unless set. It has no doc comment, so its meaning comes only from its
        /// name.
        /// </summary>
        public bool IsAfterSave
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // CartId and CartGuid may both be set. This class does not prefer one over the other.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting vehicle status.
    /// </summary>
    public class GetVehicleStatusRequest : CoreRequestModel
    {
        public GetVehicleStatusRequest()
            : base()
        {
        }

        /// <summary>
        /// The external system location ID provided by the integrated company.
        /// </summary>
        public long ExternalLocationId
        {
            get;
            set;
        }

        /// <summary>
        /// The R/O Number that you want to query status information on.
        /// </summary>
        public decimal RO
        {
            // The R/O number is a decimal, matching RONum in ROValidityRequest.
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // CustomerId is declared after this method but is included just the same, as long as
            // it is set before the call.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }

        /// <summary>
        /// Gets or sets The unique customer ID in the system.
        /// </summary>
        public long CustomerId { get; set; }
    }

    /// <summary>
    /// Request model for integration availabilities to save.
    /// </summary>
    public class IntAvailabilityRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes IntAvailabilityRequest.
        /// </summary>
        public IntAvailabilityRequest() : base()
        {
            // Availabilities starts empty rather than null, so an empty save sends an empty array.
            Availabilities = new List<BIAvailability>();
        }

        /// <summary>
        /// Gets or sets the employee ID of availabilities being sent in.
        /// </summary>
        /// <value>ID of the employee.</value>
        public long EmployeeId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the location ID of availabilities being sent in.
        /// </summary>
        /// <value>ID of the location.</value>
        public long LocationId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of availabilities being sent in.
        /// </summary>
        /// <value>List of availabilities.</value>
        public List<BIAvailability> Availabilities
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // The availability list is taken as it stands when this is called.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for cart errors.
    /// </summary>
    public class CartErrorRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes CartErrorRequest.
        /// </summary>
        public CartErrorRequest() : base()
        { }

        /// <summary>
        /// Gets or sets the cart ID to save device error for.
        /// </summary>
        /// <value>ID of the cart.</value>
        public long CartId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the order ID sent to device.
        /// </summary>
        /// <value>Order ID of transaction.</value>
        public string OrderId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the transaction JSON.
        /// </summary>
        /// <value>Transaction JSON.</value>
        public string TransactionJson
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the complete request JSON.
        /// </summary>
        /// <value>Complete request JSON.</value>
        public string CompleteJson
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ID of the device reporting the error.
        /// </summary>
        /// <value>Device ID.</value>
        public string TerminalId
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // TransactionJson and CompleteJson are sent as raw strings and are not parsed here.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for mobile calendar syncing.
    /// </summary>
    public class MobileCalendarSyncRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes MobileCalendarSyncRequest.
        /// </summary>
        public MobileCalendarSyncRequest() : base()
        { }

        /// <summary>
        /// Gets or sets the number of days for appointments to sync.
        /// </summary>
        /// <value>Number of days.</value>
        public long NumberOfDays
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value for limiting calendar items to be sent to mobile calendar sync.
        /// </summary>
        /// <value>Toggle for limiting calendar items.</value>
        public bool LimitToNumberOfDays
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // NumberOfDays is sent even when LimitToNumberOfDays is false. This class does not
            // clear it.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for storing integration log entries.
    /// </summary>
    public class SaveIntegrationLogEntriesRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes SaveIntegrationLogEntriesRequest.
        /// </summary>
        public SaveIntegrationLogEntriesRequest() : base()
        {
            // Entries starts empty rather than null. Each entry is its own request model and is
            // not signed by this outer call.
            Entries = new List<SaveIntegrationLogEntryRequest>();
        }

        /// <summary>
        /// Gets or sets the list of integration log entries to save.
        /// </summary>
        /// <value>List of log entries to save.</value>
        public List<SaveIntegrationLogEntryRequest> Entries
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // Only the outer request is signed here. This method does not call BuildSigningString
            // on the entries.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for calling integration heartbeat API method.
    /// </summary>
    public class IntegrationHeartbeatRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes IntegrationHeartbeatRequest.
        /// </summary>
        public IntegrationHeartbeatRequest()
        : base()
        { }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // This request adds no fields, so only the inherited values take part in signing.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for reporting a buy now failure.
    /// </summary>
    public class BuyNowFailureRequest : BaseNoAuthRequestModel
    {
        /// <summary>
        /// Initializes BuyNowFailureRequest.
        /// </summary>
        public BuyNowFailureRequest() : base()
        {
            
        }

        /// <summary>
        /// Session id of the current web user
        /// </summary>
        /// <value>Session Id.</value>
        public string SessionId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user IP.
        /// </summary>
        /// <value>User IP address.</value>
        public string IpAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Signing is not supported for this request.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // This request derives from BaseNoAuthRequestModel and has no signing step. Calling
            // BuildSigningString on it always throws NotSupportedException.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Request model for submitting customer forms from cart.
    /// </summary>
    public class SubmitCustomerFormRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes SubmitCustomerFormRequest.
        /// </summary>
        public SubmitCustomerFormRequest()
            : base()
        {

        }

        /// <summary>
        /// Gets or sets the customer ID.
        /// </summary>
        /// <value>The customer ID.</value>
        public long CustomerId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the form data ID.
        /// </summary>
        /// <value>The form data ID.</value>
        public long FormDataId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value indicating whether to submit the customer form.
        /// </summary>
        /// <value>The flag indicating whether to submit form or not.</value>
        public bool Submit { get; set; }

        /// <summary>
        /// Gets or sets the form to be submitted.
        /// </summary>
        /// <value>The form to be submitted.</value>
        public BIForm Form { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // Form is a nested object and stays null until assigned.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. A null Form is not rejected
            // here, even when Submit is true.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for getting customer forms.
    /// </summary>
    public class GetCustomerFormRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes GetCustomerFormRequest.
        /// </summary>
        public GetCustomerFormRequest()
            : base()
        {

        }

        /// <summary>
        /// Gets or sets the customer ID.
        /// </summary>
        /// <value>The customer ID.</value>
        public long CustomerId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the form data ID.
        /// </summary>
        /// <value>The form data ID.</value>
        public long FormDataId
        {
            get;
            set;
        }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // CustomerId and FormDataId default to 0 when not set.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it.
            return base.Validate();
        }
    }

    /// <summary>
    /// Request model for associating an external service's id code with a TelleLio ID.
    /// </summary>
    public class LinkIntegrationItemRequest : CoreRequestModel
    {
        /// <summary>
        /// Initializes LinkIntegrationItemRequest.
        /// </summary>
        public LinkIntegrationItemRequest() : base()
        {
            // IntegrationItems starts empty rather than null, so a single-link request can leave
            // it untouched.
            IntegrationItems = new List<BIIntegrationItem>();
        }

        /// <summary>
        /// Gets or sets the link type must be one of the IntegrationItemTypeE named values such as IntegrationItemTypeE.ISiteService.GetStringValue(), IntegrationItemTypeE.Service.GetStringValue(), IntegrationItemTypeE.Product.GetStringValue(), etc.
        /// </summary>
        /// <value>The link type.</value>
        public string LinkType
        {
            // LinkType is a free string. Its doc comment names the IntegrationItemTypeE values it
            // should hold, but this class does not check it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the code (provided as a string) of an external POS identified object to link the TelleLio Id with.
        /// </summary>
        /// <value>The code.</value>
        public string LinkCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TelleLio unique identifier of this item to link TelleLio Id with the provided code.
        /// </summary>
        /// <value>The TelleLio Id.</value>
        public string LinkId
        {
            get;
            set;
        }

        /// <summary>
        /// This can be used to provide a list of updated configurable service BIIntegrationItem's. Status and IntegrationCode properties are most relevant to
        /// process, but it is best to provide a full service item (downloaded and adjusted).
        /// </summary>
        public List<BIIntegrationItem> IntegrationItems { get; set; }

        /// <summary>
        /// Builds signing string from all properties.
        /// </summary>
        /// <param name="pApiKey">API key for the source company.</param>
        public override void BuildSigningString(string pApiKey)
        {
            // LinkCode, LinkType and LinkId are passed as strings, null included, to the signing
            // step.
            Dictionary<string, string> valueDictionary = GetDictionary();

            GenerateSigningString(pApiKey, valueDictionary);
        }

        /// <summary>
        /// Validates request parameters are valid for the given request.
        /// </summary>
        /// <returns>True if validated, false otherwise.</returns>
        public bool Validate()
        {
            // This hides the base Validate and does not override it. LinkType is not checked here
            // against the named values.
            return base.Validate();
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents the current <see cref="object" />.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents the current <see cref="object" />.</returns>
        public override string ToString()
        {
            // Lines are joined with a fixed carriage-return plus line-feed pair, so the text looks
            // the same on Android and on Windows. The output does not depend on
            // Environment.NewLine.
            StringBuilder sb = new StringBuilder();

            // CompanyId is not declared in this class and comes from the inherited request model.
            // If LinkCode, LinkType or LinkId is null, AppendFormat prints an empty string for it
            // and does not throw.
            sb.AppendFormat("Company: {0}\r\n", CompanyId);
            sb.AppendFormat("Code: {0}\r\n", LinkCode);
            sb.AppendFormat("Type: {0}\r\n", LinkType);
            sb.AppendFormat("ID: {0}\r\n", LinkId);

            // The result carries only the four identifying values. It never includes
            // IntegrationItems, so two requests with different item lists can print the same text.
            return sb.ToString();
        }
    }
}
