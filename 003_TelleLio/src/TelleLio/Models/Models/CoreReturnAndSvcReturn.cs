/*
 * Defines the result shapes used here and the mapping between them. CoreReturn collects an outcome
 * (Status, SubStatus, Message) together with user, loyalty and payment-provider settings.
 * GenericSvcReturn.FromCoreReturn copies that into any ISvcReturn type with a parameterless
 * constructor, turning the enum codes into strings. Before building the result, the mapping
 * switches the calling thread's culture to the requested language, and it uses the same language
 * key to pick the loyalty level text. BICustomerLabel and CustomerLocationRO are plain holders,
 * and the latter carries a list of JobAdmin records.
 */
using TelleLio.Models.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TelleLio.Models.Models
{
    /// <summary>
    /// A fresh instance reads as a failure until Status is set to Success, while SubStatus already
    /// starts at Success, so callers that only set Status still get a Success sub-status.
    /// </summary>
    public class CoreReturn
    {
        public CoreReturn() 
        { 
            Status = ReturnCodes.Failure;
            SubStatus = ReturnCodes.Success;
            // LoyaltyLevel and LastUpdate start non-null so an untouched instance hands readers no
            // null for them; the setters can still assign null, which FromCoreReturn tolerates for
            // LoyaltyLevel.
            LoyaltyLevel = new Dictionary<string, string>();
            LastUpdate = new BILastUpdate();
        }
        public string Message { get; set; }
        public ReturnCodes Status { get; set; }
        public ReturnCodes SubStatus { get; set; }
        public string? AdditionalData { get; set; }

        public long Id { get; set; }
        public long RoleId { get; set; }
        public long CompanyId { get; set; }
        public string Token { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }        
        /// <summary>
        /// Loyalty level text keyed by a language string; FromCoreReturn looks it up with the same
        /// string it passes as the culture name.
        /// </summary>
        public Dictionary<string, string> LoyaltyLevel { get; set; }
        public long LoyaltyPoints { get; set; }
        public string LoyaltyColor { get; set; }
        public string? ReferralCode { get; set; }
        public bool AnarchyMode { get; set; }
        public string? SubscriptionTier { get; set; }
        public bool StripeSupported { get; set; }
        public bool PayPalSupported { get; set; }
        public bool CloverSupported { get; set; }
        public bool TDSupported { get; set; }
        public string CurrencySymbol { get; set; }
        public BILastUpdate LastUpdate { get; set; }
        public long NumberOfReferrals { get; set; }
        public string FoundUserName { get; set; }
        public bool IsZero { get; set; }
        public bool NoPrePay { get; set; }
        public bool NoBalancePay { get; set; }
        public bool NoClientOverlap { get; set; }
        public bool IsAutomotive { get; set; }
        public bool RequireLocationOnBooking { get; set; }
        /// <summary>
        /// Settable only inside this assembly.
        /// </summary>
        public bool AllowGuestBooking { get; internal set; }
    }

    public class BICustomerLabel
    {
        public long CustomerLabelID { get; set; }
        public long CompanyID { get; set; }
        public long CustomerID { get; set; }
        public long LabelID { get; set; }
        public string LabelDescription { get; set; }
        public DateTime AssignedOn { get; set; }
        public long AssignedBy { get; set; }
        public bool Active { get; set; }
        public DateTime? DeactivatedOn { get; set; }
        public long? DeactivatedBy { get; set; }
    }

    public class CustomerLocationRO
    {
        /// <summary>
        /// JobAdmins starts as an empty list, so readers can enumerate it without a null check
        /// unless a caller later assigns null.
        /// </summary>
        public CustomerLocationRO()
        {
            JobAdmins = new List<JobAdmin>();
        }
        public DateTime? CreateDate { get; set; }
        public string CurrentStatus { get; set; }
        /// <summary>
        /// The delivery dates are strings, unlike CreateDate, so their format is whatever the
        /// producer wrote and they cannot be compared as dates without parsing.
        /// </summary>
        public string EstDeliveryDate { get; set; }
        public string DeliveredDate { get; set; }
        public string? ClaimNumber { get; set; }
        public string LocationName { get; set; }
        public string Name { get; set; }
        public string Relation { get; set; }
        public long? LocationId { get; set; }
        public long UserId { get; set; }
        public long CompanyId { get; set; }
        public List<JobAdmin> JobAdmins { get; set; }
    }
    /// <summary>
    /// Flat service-side result. Status and SubStatus are strings here, and the payment flags are
    /// named Is...Enabled where CoreReturn uses ...Supported.
    /// </summary>
    public class GenericSvcReturn<T> : ISvcReturn
    {
        public GenericSvcReturn() { }

        public bool Success { get; set; }
        public string Status { get; set; }
        public string SubStatus { get; set; }
        public string Message { get; set; }

        public string ST { get; set; }
        public bool CanChat { get; set; }
        public bool CanPush { get; set; }
        public long UserId { get; set; }
        public long RoleId { get; set; }
        public string? Position { get; set; }
        public string? Token { get; set; }
        public string? LoyaltyLevel { get; set; }
        public long LoyaltyPoints { get; set; }
        public string? LoyaltyColor { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string? ReferralCode { get; set; }
        public bool AnarchyMode { get; set; }
        public string? CurrencySymbol { get; set; }
        public string? SubscriptionTier { get; set; }
        public bool IsStripeEnabled { get; set; }
        public bool IsPayPalEnabled { get; set; }
        public bool IsCloverEnabled { get; set; }
        public bool IsTDEnabled { get; set; }
        public long NumberOfReferrals { get; set; }
        public string? FoundUserName { get; set; }
        public bool IsZero { get; set; }
        public bool NoPrePay { get; set; }
        public bool NoBalancePay { get; set; }
        public bool NoClientOverlap { get; set; }
        public bool AllowGuestBooking { get; set; }
        public bool IsAutomotive { get; set; }
        public bool RequireLocationOnBooking { get; set; }
        public string? AdditionalData { get; set; }

        /// <summary>
        /// Recomputed on every read from the four provider flags and true when at least one is set;
        /// for example, only IsPayPalEnabled set gives true. It has no setter, so it cannot be
        /// assigned directly.
        /// </summary>
        public bool IsPaymentEnabled
        {
            get
            {
                return this.IsStripeEnabled || this.IsPayPalEnabled || this.IsCloverEnabled || this.IsTDEnabled;
            }
        }

        public BILastUpdate LastUpdate { get; set; }
        /// <summary>
        /// Declares its own T, which hides the class's T, so the result type is chosen at each call
        /// and need not match the class argument; the constraint lets it create T with new T() and
        /// set these members through ISvcReturn.
        /// </summary>
        public static T FromCoreReturn<T>(CoreReturn pRet, string pLang) where T : TelleLio.Models.ISvcReturn, new()
        {
            // Switches both culture settings of the calling thread to pLang, and the change stays
            // on the thread after the method returns; a null or unknown culture name throws inside
            // the try and is swallowed, leaving the previous cultures in place.
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(pLang);
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(pLang);
            }
            catch (Exception) { }
            // The defaults describe a failure, so a null pRet yields Success false, Status
            // "Failure" and an empty Message.
            T t = new T()
            {
                Success = false,
                Status = ReturnCodes.Failure.ToString(),
                Message = String.Empty,
            };

            if (pRet != null)
            {
                t.AnarchyMode = pRet.AnarchyMode;
                t.Message = pRet.Message;
                // True only for ReturnCodes.Success; any other code, including the constructor
                // default Failure, gives false.
                t.Success = (pRet.Status == ReturnCodes.Success);
                t.Status = pRet.Status.ToString();
                t.UserId = pRet.Id;
                t.Token = pRet.Token;
                t.FirstName = pRet.FirstName;
                t.LastName = pRet.LastName;
                t.LoyaltyPoints = pRet.LoyaltyPoints;
                // Starts as an empty string and is replaced below only when the dictionary has
                // entries.
                t.LoyaltyLevel = "";
                t.LoyaltyColor = pRet.LoyaltyColor;
                t.ReferralCode = pRet.ReferralCode;
                t.IsStripeEnabled = pRet.StripeSupported;
                t.IsPayPalEnabled = pRet.PayPalSupported;
                t.IsCloverEnabled = pRet.CloverSupported;
                t.IsTDEnabled = pRet.TDSupported;
                t.LastUpdate = pRet.LastUpdate;
                t.CurrencySymbol = pRet.CurrencySymbol;
                t.RoleId = pRet.RoleId;
                t.NumberOfReferrals = pRet.NumberOfReferrals;
                t.SubStatus = pRet.SubStatus.ToString();
                t.IsZero = pRet.IsZero;
                t.NoPrePay = pRet.NoPrePay;
                t.NoBalancePay = pRet.NoBalancePay;
                t.NoClientOverlap = pRet.NoClientOverlap;
                // Uses the text stored under pLang when that key exists, otherwise the value of
                // the first entry the dictionary enumerates. Example: with entries en to Gold and
                // fr to Or, pLang fr gives Or, while pLang de gives whichever entry enumerates
                // first.
                if (pRet.LoyaltyLevel != null && pRet.LoyaltyLevel.Count > 0)
                {
                    if (pRet.LoyaltyLevel.ContainsKey(pLang))
                        t.LoyaltyLevel = pRet.LoyaltyLevel[pLang];
                    else
                        t.LoyaltyLevel = pRet.LoyaltyLevel.First().Value;
                }

                t.IsAutomotive = pRet.IsAutomotive;
                t.RequireLocationOnBooking = pRet.RequireLocationOnBooking;
                t.AdditionalData = pRet.AdditionalData;
            }
            // CoreReturn members that this block does not assign, including CompanyId,
            // SubscriptionTier, FoundUserName and AllowGuestBooking, are not carried over, so the
            // result keeps whatever new T() set for its own counterparts.
            return t;
        }
    }
}
