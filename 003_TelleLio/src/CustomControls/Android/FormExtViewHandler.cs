/*
 * Hosts a web form inside an Android WebView and relays its events to the shared form view. On
 * connect, the handler loads a small HTML page whose iframe gets the form's URI about one second
 * later. The page listens for messages from the iframe and forwards them through the "jsBridge"
 * object to FormExtJSBridge, which hands each event to `mFormView.InvokeAction` by name.
 * FormJsWebViewClient opens every requested URL outside the WebView and sends local broadcasts
 * when a page starts or finishes loading. Any FormExtViewHandlerChangeListener registered for that
 * action turns those broadcasts into callbacks on the UI thread.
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
using Newtonsoft.Json;
using TelleLio.AndroidNS.Helpers;
using SharedCore;
using SharedCore.CustomControls;
using TelleLio.AndroidNS;

namespace CustomControls.Android
{
    /// <summary>
    /// Turns page-load broadcasts from FormJsWebViewClient into the two callbacks given at
    /// construction, each run on the given activity's UI thread.
    /// </summary>
    public class FormExtViewHandlerChangeListener : BroadcastReceiver
    {
        /// <summary>
        /// Intent action used by FormJsWebViewClient when it broadcasts, so a receiver must be
        /// registered for this action to get any calls.
        /// </summary>
        public static string KEY = "FormExtviewRendererChangeKey";
        public static string EXTRA_PAGE_LOAD_STARTED = "ExtraPageLoadStarted";
        public static string EXTRA_PAGE_LOAD_FINISHED = "ExtraPageLoadFinished";

        private Action mPageLoadStartAction = null;
        private Action mPageLoadFinishAction = null;
        private Activity thisActivity;

        public FormExtViewHandlerChangeListener(Action pPageLoadStartAction, Action pPageLoadFinishAction, Activity act)
        {
            mPageLoadStartAction = pPageLoadStartAction;
            mPageLoadFinishAction = pPageLoadFinishAction;
            thisActivity = act;
        }

        /// <summary>
        /// The started extra is checked first, so an intent carrying both flags runs only the start
        /// action, and one carrying neither runs nothing.
        /// </summary>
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

    /// <summary>
    /// Renders FormExtPageCS as a WebView, and the empty mappers pass through only the base view
    /// mappings.
    /// </summary>
    public class FormExtViewHandler : ViewHandler<FormExtPageCS, global::Android.Webkit.WebView>
    {
        private global::Android.Content.Context mContext;

        public static IPropertyMapper<FormExtPageCS, FormExtViewHandler> PropertyMapper = new PropertyMapper<FormExtPageCS, FormExtViewHandler>(ViewHandler.ViewMapper)
        {

        };

        public static CommandMapper<FormExtPageCS, FormExtViewHandler> CommandMapper = new(ViewCommandMapper)
        {
        };

        public FormExtViewHandler() : base(PropertyMapper, CommandMapper)
        {

        }

        protected override global::Android.Webkit.WebView CreatePlatformView()
        {
            return new global::Android.Webkit.WebView(this.Context);
        }

        protected override void ConnectHandler(global::Android.Webkit.WebView platformView)
        {
            base.ConnectHandler(platformView);

            // Starts the view 200 units wide with wrapped height, and resize in FormExtJSBridge
            // later replaces this with full width and a measured height.
            global::Android.Widget.LinearLayout.LayoutParams lp = new global::Android.Widget.LinearLayout.LayoutParams(200, global::Android.Views.ViewGroup.LayoutParams.WrapContent);
            PlatformView.LayoutParameters = lp;
            this.mContext = this.Context;

            // The context is the handler's context captured just above, which the client uses to
            // open links and send its broadcasts.
            PlatformView.SetWebViewClient(new FormJsWebViewClient(this.mContext));
            PlatformView.SetWebChromeClient(new AuthWebChromeClient(TelleLioApp.BaseActivity));

            PlatformView.Settings.DomStorageEnabled = true;
            PlatformView.Settings.JavaScriptEnabled = true;
            PlatformView.Settings.AllowFileAccess = true;
            PlatformView.Settings.AllowContentAccess = true;
            PlatformView.Settings.UseWideViewPort = true;

            // The script reads `{ data: { id, event, data } }` from each posted message and calls
            // the jsBridge method of the same event name, so each new event needs a case here and
            // a matching exported method on FormExtJSBridge. The iframe src is set inside a 1000
            // ms timeout, and the form URI is inserted into the JavaScript string without
            // escaping.
            string content = "<html><head>\r\n                          <meta name='viewport' content='width=device-width, minimum-scale=1.0, maximum-scale=1.0, user-scalable=no' />\r\n                                </head><body><iframe id='iframe' src='' style='width: 100%;' frameBorder='0'>\r\n                                    </iframe>\r\n                            <script>\r\n                            const exec = function ({ data: { id, event, data } = {} }) { \r\n                            console.log('Event -' + event);\r\n                            switch (event) {\r\n                                case 'resize': {\r\n                                       jsBridge.resize(data.height);\r\n                                    break\r\n                                }\r\n                                case 'validation': { \r\n                                         jsBridge.validation(data.isValid);\r\n                                    break\r\n                                }\r\n                                case 'touchend': { \r\n                                         jsBridge.touchend();\r\n                                    break\r\n                                }\r\n                                case 'touchstart': { \r\n                                         jsBridge.touchstart();\r\n                                    break\r\n                                }\r\n                                case 'submitted': { \r\n                                         jsBridge.submitted();\r\n                                    break\r\n                                }\r\n                                default: \r\n                                    break \r\n                            }\r\n                        }\r\n\r\n                        window.addEventListener('message', exec);\r\n                        (function() {\r\n                            setTimeout(function(){\r\n                                let frame = document.getElementById('iframe');\r\n                                frame.setAttribute('src', '" + VirtualView.mFormView.Uri + "');\r\n                            }, 1000);\r\n                        \r\n                        })();\r\n                        </script> \r\n                        </body></html>";
            PlatformView.LoadData(content, "text/html", "utf-8");

            PlatformView.SetMinimumHeight(1);
            // The name "jsBridge" must match the identifier the page script calls.
            PlatformView.AddJavascriptInterface(new FormExtJSBridge(this, PlatformView, this.mContext), "jsBridge");
            PlatformView.NestedScrollingEnabled = true;
            PlatformView.VerticalScrollBarEnabled = true;
            PlatformView.SetBackgroundColor(global::Android.Graphics.Color.White);
        }

        /// <summary>
        /// Posts a 'submit' message into the iframe with target origin '*', so the message goes to
        /// the iframe whatever origin it has loaded.
        /// </summary>
        public void SubmitForm()
        {
            PlatformView.LoadUrl(@"javascript:document.getElementById('iframe').contentWindow.postMessage({
            event: 'submit'
            }, '*')");
        }
    }

    /// <summary>
    /// Receives calls from the page script, which Android runs on a background thread rather than
    /// the UI thread. This is why view changes are posted with RunOnUiThread and form callbacks are
    /// queued on the thread pool.
    /// </summary>
    public class FormExtJSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Held weakly so the bridge, which the WebView keeps alive, does not keep the handler
        /// alive; every call checks that it still exists.
        /// </summary>
        readonly WeakReference<FormExtViewHandler> hybridWebViewRenderer;
        global::Android.Webkit.WebView mWebView;

        private global::Android.Content.Context mContext;

        public FormExtJSBridge(FormExtViewHandler hybridRenderer, global::Android.Webkit.WebView webView, global::Android.Content.Context pContext)
        {
            hybridWebViewRenderer = new WeakReference<FormExtViewHandler>(hybridRenderer);
            mWebView = webView;
            mContext = pContext;
        }

        [JavascriptInterface]
        [Export("resize")]
        public void resize(string data)
        {

            TelleLioApp.CurrentActivity.RunOnUiThread(() =>
            {
                // The height arrives as text and is parsed with the invariant culture, so "300.2"
                // parses on any locale. Ceiling gives 301, and adding 50 gives 351.
                int heightWithMargin = (int)Math.Ceiling(double.Parse(data, System.Globalization.CultureInfo.InvariantCulture)) + 50;

                // The iframe gets another 50 on top, so with the numbers above it is styled 401px
                // tall.
                mWebView.EvaluateJavascript($"document.getElementById('iframe').style.height='{heightWithMargin + 50}px'", null);

                // Converts the CSS-pixel height to device pixels: 351 at density 2.0 gives 702.
                int height = (int)((heightWithMargin) * TelleLioApp.CurrentActivity.Resources.DisplayMetrics.Density);

                mWebView.SetMinimumHeight(height);

                global::Android.Widget.LinearLayout.LayoutParams lp = new global::Android.Widget.LinearLayout.LayoutParams(global::Android.Widget.LinearLayout.LayoutParams.MatchParent, height);
                mWebView.LayoutParameters = lp;
                mWebView.Invalidate();
            });

            // The raw height text, not the adjusted value, is what the form view receives.
            ThreadPool.QueueUserWorkItem(async state =>
            {
                FormExtViewHandler hybridRenderer;
                if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
                {
                    await hybridRenderer.VirtualView.mFormView.InvokeAction(data, "resize");
                }

            });
        }

        [JavascriptInterface]
        [Export("validation")]
        public void validation(string data)
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                FormExtViewHandler hybridRenderer;
                if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
                {
                    await hybridRenderer.VirtualView.mFormView.InvokeAction(data, "validation");
                }
            });
        }

        [JavascriptInterface]
        [Export("touchstart")]
        public void touchstart()
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                FormExtViewHandler hybridRenderer;
                if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
                {
                    await hybridRenderer.VirtualView.mFormView.InvokeAction(null, "touchstart");
                }
            });
        }

        [JavascriptInterface]
        [Export("touchend")]
        public void touchend()
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                FormExtViewHandler hybridRenderer;
                if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
                {
                    await hybridRenderer.VirtualView.mFormView.InvokeAction(null, "touchend");
                }
            });
        }

        [JavascriptInterface]
        [Export("submitted")]
        public void submitted()
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                FormExtViewHandler hybridRenderer;
                if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
                {
                    await hybridRenderer.VirtualView.mFormView.InvokeAction(null, "submitted");
                }
            });
        }
    }


    /// <summary>
    /// Opens the system file picker when a page's file input asks for one.
    /// </summary>
    public class AuthWebChromeClient : WebChromeClient
    {
        TelleLio.AndroidNS.backend.BaseActivity mActivity;
        public AuthWebChromeClient(TelleLio.AndroidNS.backend.BaseActivity pActivity)
        {
            mActivity = pActivity;
        }

        public override bool OnShowFileChooser(global::Android.Webkit.WebView webView, IValueCallback filePathCallback, WebChromeClient.FileChooserParams fileChooserParams)
        {
            // Only one pending callback is kept on the activity, so an older one is completed with
            // null (a cancel) before it is replaced.
            if (mActivity.mUploadMessage != null)
            {
                mActivity.mUploadMessage.OnReceiveValue(null);
                mActivity.mUploadMessage = null;
            }

            mActivity.mUploadMessage = filePathCallback;

            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            // Returning true tells WebView the chooser is being handled and the stored callback
            // will be completed later.
            mActivity.StartActivityForResult(Intent.CreateChooser(intent, "File Chooser"), mActivity.WEBVIEW_FILECHOOSER_RESULTCODE);
            return true;
        }
    }

    public class FormJsWebViewClient : WebViewClient
    {
        private Context mContext;
        public FormJsWebViewClient() : base()
        {
        }
      
        public FormJsWebViewClient(Context pContext) : base()
        {
            mContext = pContext;
        }
        /// <summary>
        /// Every navigation is cancelled in the WebView by returning true, and a non-null URL is
        /// passed to StaticHelper.GoToLink instead.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
        {

            if (request.Url != null)
            {
                StaticHelper.GoToLink(mContext, request.Url.ToString());
            }
            return true;
        }

        /// <summary>
        /// Sends the broadcast with the listener's KEY action and started flag through
        /// LocalBroadcastManager, so it stays inside this app's process.
        /// </summary>
        public override void OnPageStarted(global::Android.Webkit.WebView view, string url, global::Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);

            Intent intent = new Intent(FormExtViewHandlerChangeListener.KEY);
            intent.PutExtra(FormExtViewHandlerChangeListener.EXTRA_PAGE_LOAD_STARTED, true);
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(mContext).SendBroadcast(intent);
        }

        /// <summary>
        /// Mirrors OnPageStarted with the finished flag after the base handling.
        /// </summary>
        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);

            Intent intent = new Intent(FormExtViewHandlerChangeListener.KEY);
            intent.PutExtra(FormExtViewHandlerChangeListener.EXTRA_PAGE_LOAD_FINISHED, true);
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(mContext).SendBroadcast(intent);
        }
    }
}
