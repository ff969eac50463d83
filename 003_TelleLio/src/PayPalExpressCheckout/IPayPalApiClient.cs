using Android.App;

namespace PayPalExpressCheckout
{
    /// <summary>
    /// What a checkout screen sets on the PayPal client before showing the approval page.
    /// </summary>
    public interface IPayPalApiClient
    {
        Activity ParentController { set; }
        TelleLio.AndroidNS.Delegates.IPayPalResultDelegate ResultDelegate { set; }
        object Sender { set; }
    }
}
