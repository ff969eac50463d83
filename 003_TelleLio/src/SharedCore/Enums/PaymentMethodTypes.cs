/*
 * Payment method kinds, where Card is 0 and therefore the default value.
 */
namespace SharedCore.Enums
{
    public enum PaymentMethodTypes
    {
        Card = 0,
        PaypalExpressCheckout = 1
    }
}
