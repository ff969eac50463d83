/*
 * Two-value environment switch, Development or Production, for the PayPal express checkout code.
 */
namespace PayPalExpressCheckout
{
    public enum AppEnvironment
    {
        Development, Production
    }
}
