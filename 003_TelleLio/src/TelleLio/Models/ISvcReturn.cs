/*
 * Shape of a service reply. It holds outcome fields, the signed-in user's identity and loyalty
 * data, and company settings such as the currency symbol and which payment providers are enabled.
 */
namespace TelleLio.Models;

public interface ISvcReturn
{
    /// <summary>
    /// Success, together with Status, the optional SubStatus and Message, describes the outcome of
    /// the call.
    /// </summary>
    public bool Success { get; set; }
    public string Status { get; set; }
    public string? SubStatus { get; set; }
    public string Message { get; set; }
    public string ST { get; set; }
    public bool CanChat { get; set; }
    public bool CanPush { get; set; }
    public long UserId { get; set; }
    public long RoleId { get; set; }
    public string? Position { get; set; }
    public string? Token { get; set; }
    public string LoyaltyLevel { get; set; }
    public long LoyaltyPoints { get; set; }
    public string LoyaltyColor { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? ReferralCode { get; set; }
    public bool AnarchyMode { get; set; }
    public string CurrencySymbol { get; set; }
    public string SubscriptionTier { get; set; }
    /// <summary>
    /// One enabled flag for each PaymentTypeEnum provider: Stripe, PayPal, Clover and TD.
    /// </summary>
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
    /// <summary>
    /// Nullable, like the other members marked with ?.
    /// </summary>
    public Models.BILastUpdate? LastUpdate { get; set; }
    public bool IsAutomotive { get; set; }
    public bool RequireLocationOnBooking { get; set; }
    public string? AdditionalData { get; set; }
}
