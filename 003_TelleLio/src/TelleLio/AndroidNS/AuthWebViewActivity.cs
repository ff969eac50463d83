/*
 * Opens a web page inside the app and sends the signed-in user's credentials as request headers.
 * OpenActivity passes the page title and URL as extras. OnCreate themes the toolbar, enables
 * JavaScript and file and content access on the WebView, attaches the two nested clients, and
 * loads the URL with username, password and companyId headers taken from BookItApp.Auth.
 * AuthWebChromeClient answers file inputs by opening an image picker and keeps the page's callback
 * on the activity. AuthWebviewClient hands each link the page navigates to over to
 * StaticHelper.GoToLink and toggles a progress bar around page loads.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Service.Voice;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.LocalBroadcastManager.Content;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using BookItCore;
using CustomControls.Android;
using SharedCore;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace TelleLio.AndroidNS
{
    [Activity(
        Label = "AuthWebview",
        MainLauncher = false,
        Icon = "@drawable/ic_launcher",
        Theme = "@style/MyAppTheme",
      WindowSoftInputMode = SoftInput.AdjustPan,
      ScreenOrientation = ScreenOrientation.Portrait,
      Exported = false)]
    public class AuthWebviewActivity : BaseActivity
    {
        public static void OpenActivity(Context pCtx, string pPageTitle, string pUrl)
        {
            Intent intent = new Intent(pCtx, typeof(AuthWebviewActivity));
            intent.PutExtra("title", pPageTitle);
            intent.PutExtra("url", pUrl);
            pCtx.StartActivity(intent);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);

            SetContentView(Resource.Layout.fragment_mywebview);

            string navfile = Intent.GetStringExtra("url");
            string sPageTitle = Intent.GetStringExtra("title");

            //Set Theme
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            // Both the toolbar title and tvNavTitle carry the page title.
            toolbar.Title = sPageTitle;

            ThemeTextView tvNavTitle = FindViewById<ThemeTextView>(Resource.Id.tvNavTitle);
            tvNavTitle.Type = LabelType.Subtitle;
            tvNavTitle.Text = sPageTitle;

            ThemeHelper.SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar);
            var imgNavIcon = (View)FindViewById<ImageView>(Resource.Id.imgNavIcon);
            imgNavIcon.Clickable = true;
            imgNavIcon.Enabled = true;
            imgNavIcon.Click += (s, e) =>
            {
                Finish();
            };

            WebView wvMain = FindViewById<WebView>(Resource.Id.wvMain);
            wvMain.Settings.JavaScriptEnabled = true;
            wvMain.Settings.LoadWithOverviewMode = true;
            wvMain.Settings.UseWideViewPort = true;
            wvMain.Settings.SetPluginState(WebSettings.PluginState.On);
            wvMain.Settings.AllowFileAccess = true;
            wvMain.Settings.AllowContentAccess = true;
            wvMain.Settings.AllowFileAccessFromFileURLs = true;
            wvMain.Settings.AllowUniversalAccessFromFileURLs = true;

            wvMain.SetWebViewClient(new AuthWebviewClient(this));
            wvMain.SetWebChromeClient(new AuthWebChromeClient(this));

            // These headers go only with this first load, and later navigations are handed to
            // GoToLink by the client rather than loaded here.
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("username", BookItApp.Auth.UserName);
            headers.Add("password", BookItApp.Auth.Password);
            // CompanyId is sent as its string form, because header values are strings.
            headers.Add("companyId", BookItApp.Auth.CompanyId.ToString());

            wvMain.LoadUrl(navfile, headers);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public class AuthWebChromeClient : WebChromeClient
        {
            AuthWebviewActivity mActivity;
            public AuthWebChromeClient() { }
            public AuthWebChromeClient(AuthWebviewActivity pActivity)
            {
                mActivity = pActivity;
            }
            public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, WebChromeClient.FileChooserParams fileChooserParams)
            {
                // Only one chooser can be pending at a time, so an earlier callback is completed
                // with null, which tells the WebView that request was cancelled, before the new
                // one is stored.
                if (mActivity.mUploadMessage != null)
                {
                    mActivity.mUploadMessage.OnReceiveValue(null);
                    mActivity.mUploadMessage = null;
                }

                mActivity.mUploadMessage = filePathCallback;

                Intent intent = new Intent(Intent.ActionGetContent);
                intent.SetType("image/*");
                intent.PutExtra(Intent.ExtraMimeTypes, fileChooserParams.GetAcceptTypes());
                mActivity.StartActivityForResult(Intent.CreateChooser(intent, "File Chooser"), mActivity.WEBVIEW_FILECHOOSER_RESULTCODE);

                // Returning true tells the WebView that the result will come through the stored
                // callback.
                return true;
            }
        }

        class AuthWebviewClient : WebViewClient
        {
            public ProgressBar pbProgress;
            public AuthWebviewActivity mActivity;
            public AuthWebviewClient(AuthWebviewActivity pActivity)
            {
                mActivity = pActivity;
                // The progress bar is looked up once from the activity's layout.
                pbProgress = pActivity.FindViewById<ProgressBar>(Resource.Id.pbProgress);
            }
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                // Each navigation the page attempts is passed to GoToLink and then blocked in this
                // WebView by returning true, and a request without a URL is simply blocked.
                if (request.Url != null)
                {
                    StaticHelper.GoToLink(mActivity, request.Url.ToString());
                }
                return true;
            }
            /// <summary>
            /// The bar is shown when each page starts loading and hidden when it finishes.
            /// </summary>
            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                pbProgress.Visibility = ViewStates.Visible;
                base.OnPageStarted(view, url, favicon);
            }
            public override void OnPageFinished(WebView view, string url)
            {
                pbProgress.Visibility = ViewStates.Gone;
                base.OnPageFinished(view, url);
            }
           
        }
    }
}
