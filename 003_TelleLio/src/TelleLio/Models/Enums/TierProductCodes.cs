/*
 * Short product codes for tier features, as string constants usable in switch labels. Several
 * values don't follow the field names: Chat is MSG, StripePayment is ADVPAY and
 * ConnectedStripePayment is CSPAY. Only WebRezPro and GoogleBook carry an I- prefix. Comparisons
 * against stored codes must use these exact strings, case included.
 */
namespace TelleLio.Models.Enums
{
    public class TierProductCodes
    {
        public const string Locations = "LOC";
        public const string Users = "USER";
        public const string Appointments = "APPT";
        public const string MobileServices = "MSERV";
        public const string Website = "SITE";
        public const string CustomApp = "CAPP";
        public const string GenericApp = "GAPP";
        public const string PaypalPayment = "PAY";
        public const string StripePayment = "ADVPAY";
        public const string ConnectedStripePayment = "CSPAY";
        public const string Clover = "CLOVER";
        public const string Deposit = "DEPOSIT";
        public const string MedForm = "MEDFORM";
        public const string DesForm = "DESFORM";
        public const string Aftercare = "AFTERCARE";
        public const string Chat = "MSG";
        public const string VariablePrice = "VPRICE";
        public const string LoyaltySystem = "LOYAL";
        public const string WebRezPro = "I-WEBREZP";
        public const string GoogleBook = "I-GOOGLEBB";
        public const string SMSCampaigns = "SMSCAMP";
        public const string EmailCampaigns = "EMAILCAMP";
    }
}
