/*
 * Shows a status page built from a bundled HTML template with the form model's JSON put in. It
 * lets the page call back to open a survey. ConnectHandler loads the page when the form view
 * already has a status model and registers JSSimplicityBridge as "jsBridge". After each page load,
 * JSSimplicityWebViewClient injects a global `openSurvey` function that forwards its argument to
 * the bridge. The bridge passes that argument to `formView.InvokeAction` under the name
 * "goToSurvey".
 */
using System;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Newtonsoft.Json;

using TelleLio.AndroidNS.Helpers;
using SharedCore;
using SharedCore.CustomControls;

namespace CustomControls.Android
{
    public class SimplicityViewHandler : ViewHandler<SimplicityFormPageCS, global::Android.Webkit.WebView>
    {
        private global::Android.Content.Context mContext;


        protected override global::Android.Webkit.WebView CreatePlatformView()
        {
            return new global::Android.Webkit.WebView(this.Context);
        }

        /// <summary>
        /// Injected after every page load, so page script can call openSurvey(data) without
        /// defining it itself.
        /// </summary>
        public static string JSGetFormFunction = "function openSurvey(pData){ jsBridge.goToSurvey(pData); }";

        public static IPropertyMapper<SimplicityFormPageCS, SimplicityViewHandler> PropertyMapper = new PropertyMapper<SimplicityFormPageCS, SimplicityViewHandler>(ViewHandler.ViewMapper)
        {
        };

        public static CommandMapper<SimplicityFormPageCS, SimplicityViewHandler> CommandMapper = new(ViewCommandMapper)
        {       };

        public SimplicityViewHandler() : base(PropertyMapper, CommandMapper)
        {

        }

        protected override void ConnectHandler(global::Android.Webkit.WebView platformView)
        {
            base.ConnectHandler(platformView);

            PlatformView.SetWebViewClient(new JSSimplicityWebViewClient());
            PlatformView.Settings.DomStorageEnabled = true;
            PlatformView.Settings.JavaScriptEnabled = true;

            // With no status model yet, nothing is loaded here, and RefreshData must be called
            // later to show the page.
            SharedCore.CustomControls.Simplicity.SimplicityFormModel model = VirtualView.formView.mStatus;
            if (model != null)
            {
                RefreshData(model);                
            }
            PlatformView.AddJavascriptInterface(new JSSimplicityBridge(this, PlatformView, this.mContext), "jsBridge");
        }

        /// <summary>
        /// Rebuilds the page from scratch on every call by reading the embedded template again and
        /// replacing each REPLACE_DATA marker with the model serialized by Json.NET. Because the
        /// JSON goes directly into the HTML, the template decides whether it lands in a script or
        /// in markup.
        /// </summary>
        public void RefreshData(SharedCore.CustomControls.Simplicity.SimplicityFormModel pModel)
        {

            var assembly = System.Reflection.Assembly.GetAssembly(typeof(SharedCore.ResourceLoader));
            string html = ResourceLoader.GetEmbeddedResourceString(assembly, "vehicle_status.html");

            string data = JsonConvert.SerializeObject(pModel);
            string htmlData = html.Replace("REPLACE_DATA", data);
            // A base URL is given so the page has a fixed origin for relative links and storage,
            // and no history URL is recorded.
            PlatformView.LoadDataWithBaseURL("https://www.booking.example/", htmlData, "text/html", "utf-8", null);
        }
    }

    public class JSSimplicityBridge : Java.Lang.Object
    {
        readonly WeakReference<SimplicityViewHandler> hybridWebViewRenderer;
        global::Android.Webkit.WebView mWebView;
        private global::Android.Content.Context mContext;

        public JSSimplicityBridge(SimplicityViewHandler hybridRenderer, global::Android.Webkit.WebView webView, global::Android.Content.Context pContext)
        {
            hybridWebViewRenderer = new WeakReference<SimplicityViewHandler>(hybridRenderer);
            mWebView = webView;
            mContext = pContext;
        }

        [JavascriptInterface]
        [Export("goToSurvey")]
        public void goToSurvey(string pData)
        {
            SimplicityViewHandler hybridRenderer;
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                hybridRenderer.VirtualView.formView.InvokeAction(pData, "goToSurvey");
            }
        }
    }

    /// <summary>
    /// Only OnPageFinished does work here, and this client is created with the parameterless
    /// constructor, so mContext stays null.
    /// </summary>
    public class JSSimplicityWebViewClient : WebViewClient
    {

        private Context mContext;
        public JSSimplicityWebViewClient() : base()
        {
        }

        public JSSimplicityWebViewClient(Context pContext) : base()
        {
            mContext = pContext;
        }

        public override void OnPageStarted(global::Android.Webkit.WebView view, string url, global::Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);

        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // Runs after every finished load, including reloads from RefreshData, so the function
            // is defined again on each new page.
            view.EvaluateJavascript("javascript: " + SimplicityViewHandler.JSGetFormFunction, null);

        }
    }
}
