namespace TelleLio.Models.Models
{
    /// <summary>
    /// Payment method stored for an appointment. Type holds a PaymentType number.
    /// </summary>
    public class BIPaymentMethod
    {
        public string CardId { get; set; }
        public long Type { get; set; }

        /// <summary>
        /// Const, so it compares directly with a long Type; a card is paid through Stripe.
        /// </summary>
        public static class TypeEnum
        {
            public const long CREDITCARD = TelleLio.Models.Enums.PaymentType.Stripe;
        }
    }
}
