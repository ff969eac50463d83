/*
 * PayPal result callbacks: success with payer and payment ids, error text, or cancellation.
 */
namespace TelleLio.AndroidNS.Delegates;

public interface IPayPalResultDelegate
{
    void Success(string pPayerId, string pPaymentId, object pSender);
    void Error(string pError);
    void Cancelled();
}
