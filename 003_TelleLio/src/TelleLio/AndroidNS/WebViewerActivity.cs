/*
 * Shows the page given in the "url" extra in a WebView, with a close button that finishes the
 * activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using TelleLio.AndroidNS.backend;
using System;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Lannenix Client", Theme = "@style/MyAppTheme",
       ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class WebViewerActivity : BaseActivity
    {

        ImageView btnClose;
        WebView webView;

        public static void OpenActivity(Context pCtx, string pUrl)
        {
            // Any exception from building or starting the intent is written to the console and
            // swallowed, so callers never see it.
            try
            {
                var intent = new Intent(pCtx, typeof(WebViewerActivity));
                intent.PutExtra("url", pUrl);
                pCtx.StartActivity(intent);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RegisterSubclass(this);
            SetContentView(Resource.Layout.webview);

            var url = Intent.GetStringExtra("url");

            btnClose = FindViewById<ImageView>(Resource.Id.isBack);
            btnClose.Click += BtnClose_Click;
            webView = FindViewById<WebView>(Resource.Id.webview);
            // The URL from the extra is loaded as given, with no scheme check like the one in the
            // version prompt.
            webView.LoadUrl(url);
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            Finish();
        }
    }
}
