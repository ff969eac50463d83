namespace TelleLio.Models.Models
{
    /// <summary>
    /// Processor of a payment method, by the PaymentType codes; None until one is chosen.
    /// </summary>
    public enum ProcessPaymentType : long
    {
        None = 0,
        Stripe = 1,
        PayPal = 2
    }
}
