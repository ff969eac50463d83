/*
 * Shows a card-entry page for the current company's payment provider in a WebView and relays the
 * page's token and error callbacks to the shared Stripe form view. ConnectHandler picks a portal
 * URL or a local Stripe template based on company flags. For Stripe, it fills the template with
 * the company's key and localized labels. JavascriptWebViewClient injects the global CSgetToken,
 * CSshowError and CSremoveError functions after each load and broadcasts load start and finish.
 * JSBridge receives those calls, toggles the page's button loading state around getToken, and
 * forwards each event to `stripeFormView.InvokeAction`.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;

using TelleLio.AndroidNS.Helpers;
using SharedCore.CustomControls;
using TelleLio.AndroidNS;

namespace CustomControls.Android
{
    /// <summary>
    /// Same contract as the form listener, but with its own KEY, so receivers for the two handlers
    /// do not get each other's broadcasts.
    /// </summary>
    public class StripeFormViewHandlerChangeListener : BroadcastReceiver
    {
        public static string KEY = "StripeFormViewRendererChangeKey";
        public static string EXTRA_PAGE_LOAD_STARTED = "ExtraPageLoadStarted";
        public static string EXTRA_PAGE_LOAD_FINISHED = "ExtraPageLoadFinished";

        private Action mPageLoadStartAction = null;
        private Action mPageLoadFinishAction = null;
        private Activity thisActivity;

        public StripeFormViewHandlerChangeListener(Action pPageLoadStartAction, Action pPageLoadFinishAction, Activity act)
        {
            mPageLoadStartAction = pPageLoadStartAction;
            mPageLoadFinishAction = pPageLoadFinishAction;
            thisActivity = act;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.GetBooleanExtra(EXTRA_PAGE_LOAD_STARTED, false))
            {
                thisActivity.RunOnUiThread(
                () =>
                {
                    mPageLoadStartAction();
                });
            }
            else if (intent.GetBooleanExtra(EXTRA_PAGE_LOAD_FINISHED, false))
            {
                thisActivity.RunOnUiThread(
                () =>
                {
                    mPageLoadFinishAction();
                });
            }
        }
    }

    public class StripeFormViewHandler : ViewHandler<StripeFormPageCS, global::Android.Webkit.WebView>
    {
        private global::Android.Content.Context mContext;

        protected override global::Android.Webkit.WebView CreatePlatformView()
        {
            return new global::Android.Webkit.WebView(this.Context);
        }

        /// <summary>
        /// Adds a non-zoomable viewport meta tag to the page head and defines CSgetToken, which is
        /// run on every page finish together with the two error functions below.
        /// </summary>
        public static string JSGetTokenFunction = "var meta = document.createElement('meta');meta.name = 'viewport';meta.content = 'width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no';var head = document.getElementsByTagName('head')[0];head.appendChild(meta);   function CSgetToken(data){jsBridge.getToken(data);}";
        public static string JSShowErrorFunction = "   function CSshowError(data){jsBridge.showError(data);}";
        public static string JSRemoveErrorFunction = "   function CSremoveError(data){jsBridge.removeError(data);}";

        public static IPropertyMapper<StripeFormView, StripeFormViewHandler> PropertyMapper = new PropertyMapper<StripeFormView, StripeFormViewHandler>(ViewHandler.ViewMapper)
        {
        };

        public static CommandMapper<StripeFormView, StripeFormViewHandler> CommandMapper = new(ViewCommandMapper)
        {
        };

        public StripeFormViewHandler() : base(PropertyMapper, CommandMapper)
        {

        }

        protected override void ConnectHandler(global::Android.Webkit.WebView platformView)
        {
            base.ConnectHandler(platformView);

            // Created with the handler's context, which this client needs to send local
            // broadcasts.
            PlatformView.SetWebViewClient(new JavascriptWebViewClient(this.Context));
          
            PlatformView.Settings.DomStorageEnabled = true;
            PlatformView.Settings.JavaScriptEnabled = true;
            PlatformView.SetMinimumHeight(500);

            mContext = this.Context;

            global::Android.Content.Res.AssetManager assets = mContext.Assets;

            // With no current company, no page is loaded and no bridge is registered, so the view
            // stays empty.
            if (TelleLioApp.CurrentCompany != null)
            {
                string html = "";
                string htmlData = "";

                // This check stands apart from the TD/Stripe chain below, so it is tested whatever
                // those flags hold.
                if (TelleLioApp.CurrentCompany.IsCloverEnabled)
                {
                    PlatformView.LoadUrl(SharedCore.SharedConfig.PortalPaymentProfileEndpoint + "AddCardClover?pCompanyId=" + TelleLioApp.CurrentCompany.CompanyId.ToString() + "&pLang=" + SharedCore.Helpers.LanguageHelper.GetDeviceLanguage());
                }
                if (TelleLioApp.CurrentCompany.IsTDEnabled)
                {
                    PlatformView.LoadUrl(SharedCore.SharedConfig.PortalPaymentProfileEndpoint + "AddCardTD");
                }
                else if (TelleLioApp.CurrentCompany.IsStripeEnabled)
                {
                    // The template is read from the app's Android assets at html/Stripe.html on
                    // each connect.
                    using (var streamReader = new System.IO.StreamReader(assets.Open("html/Stripe.html")))
                    {
                        html = streamReader.ReadToEnd();
                    }



                    string stripePK = TelleLioApp.CurrentCompany.StripePK;

                    // Builds the JavaScript arguments that replace REPLACE_API_KEY. For a key K
                    // this gives 'K', and with Connect and account A it gives 'K', {stripeAccount:
                    // 'A' }. Neither value is escaped.
                    string token = "'" + stripePK + "'";
                    if (TelleLioApp.CurrentCompany.IsStripeConnect)
                    {
                        string accountId = TelleLioApp.CurrentCompany.StripeClientConnectID;

                        token = "'" + stripePK + "', {stripeAccount: '" + accountId + "' }";
                    }
                    htmlData = html.Replace("REPLACE_API_KEY", token);
                    htmlData = htmlData.Replace("REPLACE_CARD_LABEL", TelleLioCore.AppLocalization.Labels.pay_cardNumber);
                    htmlData = htmlData.Replace("REPLACE_EXPIRY_LABEL", TelleLioCore.AppLocalization.Labels.pay_expiryDate);
                    // Only the add-card label is upper-cased, for example "Add card" becomes "ADD
                    // CARD".
                    htmlData = htmlData.Replace("REPLACE_ADD_LABEL", TelleLioCore.AppLocalization.Labels.pay_addCard.ToUpper());

                    PlatformView.LoadDataWithBaseURL("https://www.booking.example/", htmlData, "text/html", "utf-8", null);
                }
                

                // Registered for every provider branch, so portal pages can also call the bridge
                // through the injected functions.
                PlatformView.AddJavascriptInterface(new JSBridge(this, PlatformView, this.mContext), "jsBridge");
            }
        }
    }

    /// <summary>
    /// Page-facing bridge for the card form. Its calls arrive off the UI thread, and mContext must
    /// be an Activity for the UI-thread casts.
    /// </summary>
    public class JSBridge : Java.Lang.Object
    {
        readonly WeakReference<StripeFormViewHandler> hybridWebViewRenderer;
        global::Android.Webkit.WebView mWebView;
        private global::Android.Content.Context mContext;

        public JSBridge(StripeFormViewHandler hybridRenderer, global::Android.Webkit.WebView webView, global::Android.Content.Context pContext)
        {
            hybridWebViewRenderer = new WeakReference<StripeFormViewHandler>(hybridRenderer);
            mWebView = webView;
            mContext = pContext;
        }

        [JavascriptInterface]
        [Export("getToken")]
        public void getToken(string data)
        {
            // The handler is looked up once here, and the queued work keeps that strong reference
            // until the token action ends.
            StripeFormViewHandler hybridRenderer;
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                ((Activity)mContext).RunOnUiThread(() =>
                {
                    // showBtnLoading and hideBtnLoading must exist in the loaded page, or the
                    // evaluated script has nothing to call.
                    hybridRenderer.PlatformView.EvaluateJavascript("showBtnLoading();", null);
                });

                ThreadPool.QueueUserWorkItem(async state =>
                {
                    // The loading state is hidden only after InvokeAction completes. If it throws,
                    // the hide step after it is skipped.
                    await hybridRenderer.VirtualView.stripeFormView.InvokeAction(data, "getToken");
                    ((Activity)mContext).RunOnUiThread(() =>
                    {
                        hybridRenderer.PlatformView.EvaluateJavascript("hideBtnLoading();", null);
                    });
                });
            }
        }

        [JavascriptInterface]
        [Export("showError")]
        public void showError(string data)
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                StripeFormViewHandler hybridRenderer;
                if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
                {
                    await hybridRenderer.VirtualView.stripeFormView.InvokeAction(data, "showError");
                }
            });
        }

        [JavascriptInterface]
        [Export("removeError")]
        public void removeError(string data)
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                StripeFormViewHandler hybridRenderer;
                if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
                {
                    await hybridRenderer.VirtualView.stripeFormView.InvokeAction(data, "removeError");
                }
            });
        }
    }

    /// <summary>
    /// Prepares each loaded payment page and reports loading progress to
    /// StripeFormViewHandlerChangeListener receivers.
    /// </summary>
    public class JavascriptWebViewClient : WebViewClient
    {
        private Context mContext;
        public JavascriptWebViewClient() : base()
        {
        }

        public JavascriptWebViewClient(Context pContext) : base()
        {
            mContext = pContext;
        }

        public override void OnPageStarted(global::Android.Webkit.WebView view, string url, global::Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);

            Intent intent = new Intent(StripeFormViewHandlerChangeListener.KEY);
            intent.PutExtra(StripeFormViewHandlerChangeListener.EXTRA_PAGE_LOAD_STARTED, true);
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(mContext).SendBroadcast(intent);
        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // The three definitions run on every finish, including the portal URLs, so any loaded
            // page can call the bridge.
            view.EvaluateJavascript("javascript: " + StripeFormViewHandler.JSGetTokenFunction, null);
            view.EvaluateJavascript("javascript: " + StripeFormViewHandler.JSShowErrorFunction, null);
            view.EvaluateJavascript("javascript: " + StripeFormViewHandler.JSRemoveErrorFunction, null);

            Intent intent = new Intent(StripeFormViewHandlerChangeListener.KEY);
            intent.PutExtra(StripeFormViewHandlerChangeListener.EXTRA_PAGE_LOAD_FINISHED, true);
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(mContext).SendBroadcast(intent);
        }
    }
}
