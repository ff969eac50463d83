using System;
using System.Linq;
using Microsoft.Maui.Controls;
using CustomControls.Android;
using Microsoft.Maui.Handlers;

namespace PayPalExpressCheckout
{
	/// <summary>
	/// The PayPal approval page (the AuthUrl the server gives), shown in an Android web view by
	/// PayPalWebViewHandler. When PayPal sends the browser back, the return address carries paymentId
	/// and PayerID (approved) or no PayerID (cancelled); the result goes to the PayPalApiClient's result delegate.
	/// </summary>
	public class PayPalWebView : ContentPage
	{
		public string AuthUrl { get; }

		public PayPalWebView(string pAuthUrl)
		{
			AuthUrl = pAuthUrl;
		}

		/// <summary>Ends the checkout when pUrl is PayPal's return or cancel address; true when it took over the navigation.</summary>
		public bool HandleNavigation(string pUrl)
		{
			if (!Uri.TryCreate(pUrl, UriKind.Absolute, out var uri) || pUrl.StartsWith(AuthUrl, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			var query = uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
				.Select(x => x.Split('=', 2)).ToDictionary(x => Uri.UnescapeDataString(x[0]), x => x.Length > 1 ? Uri.UnescapeDataString(x[1]) : "", StringComparer.OrdinalIgnoreCase);
			if (query.TryGetValue("PayerID", out var payerId) && query.TryGetValue("paymentId", out var paymentId))
			{
				PayPalApiClient.PostPaymentSuccess(payerId, paymentId);
				return true;
			}
			if (query.ContainsKey("token") || uri.AbsolutePath.Contains("cancel", StringComparison.OrdinalIgnoreCase))
			{
				PayPalApiClient.PostPaymentCancel();
				return true;
			}
			return false;
		}
	}

	/// <summary>Shows a PayPalWebView as an Android web view that opens the AuthUrl and hands each navigation to the page.</summary>
	public class PayPalWebViewHandler : ViewHandler<PayPalWebView, Android.Webkit.WebView>
	{
		public PayPalWebViewHandler() : base(ViewHandler.ViewMapper)
		{
		}

		protected override Android.Webkit.WebView CreatePlatformView()
		{
			return new Android.Webkit.WebView(this.Context);
		}

		protected override void ConnectHandler(Android.Webkit.WebView pView)
		{
			base.ConnectHandler(pView);
			pView.Settings.JavaScriptEnabled = true;
			pView.Settings.DomStorageEnabled = true;
			pView.SetWebViewClient(new Client(VirtualView));
			pView.LoadUrl(VirtualView.AuthUrl);
		}

		class Client : Android.Webkit.WebViewClient
		{
			readonly PayPalWebView mPage;

			public Client(PayPalWebView pPage)
			{
				mPage = pPage;
			}

			public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request)
			{
				return mPage.HandleNavigation(request.Url.ToString());
			}
		}
	}
}
