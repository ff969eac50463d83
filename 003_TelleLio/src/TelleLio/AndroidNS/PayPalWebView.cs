using System;
using System.Linq;
using Microsoft.Maui.Controls;

namespace PayPalExpressCheckout
{
	/// <summary>
	/// The PayPal approval page (the AuthUrl the server gives). When PayPal sends the browser back,
	/// the return address carries paymentId and PayerID (approved) or no PayerID (cancelled); the
	/// result goes to the PayPalApiClient's result delegate.
	/// </summary>
	public class PayPalWebView : ContentPage
	{
		public PayPalWebView(string pAuthUrl)
		{
			var webView = new WebView { Source = pAuthUrl };
			webView.Navigating += (s, e) =>
			{
				if (!Uri.TryCreate(e.Url, UriKind.Absolute, out var uri) || e.Url.StartsWith(pAuthUrl, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				var query = uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
					.Select(x => x.Split('=', 2)).ToDictionary(x => Uri.UnescapeDataString(x[0]), x => x.Length > 1 ? Uri.UnescapeDataString(x[1]) : "", StringComparer.OrdinalIgnoreCase);
				if (query.TryGetValue("PayerID", out var payerId) && query.TryGetValue("paymentId", out var paymentId))
				{
					e.Cancel = true;
					PayPalApiClient.PostPaymentSuccess(payerId, paymentId);
				}
				else if (query.ContainsKey("token") || uri.AbsolutePath.Contains("cancel", StringComparison.OrdinalIgnoreCase))
				{
					e.Cancel = true;
					PayPalApiClient.PostPaymentCancel();
				}
			};
			Content = webView;
		}
	}
}
