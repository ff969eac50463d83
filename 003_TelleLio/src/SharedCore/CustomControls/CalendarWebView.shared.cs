/*
 * A content page hosts a WebView subclass whose only action is running a registered login callback
 * when InvokeAction receives the script name "tryLogin". Setting the page's TryLogin property
 * passes the callback to the view, and Cleanup drops it.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;
using System.IO;
using System.Threading.Tasks;

namespace SharedCore.CustomControls
{
    public class CalendarWebPageCS : ContentPage
    {
        public CalendarWebView mWebView;

        /// <summary>
        /// Write-only; it relies on the constructor having already created mWebView.
        /// </summary>
        public Action TryLogin 
        {
            set
            {
                mWebView.RegisterTryLoginAction(value);
            }
        }

        public CalendarWebPageCS()
        {
            mWebView = new CalendarWebView();
            // Adds 16 units of space above and below the web view, with none at the sides.
            Padding = new Thickness(0, 16, 0, 16);
            Content = mWebView;
        }
    }

    public class CalendarWebView : WebView
    {
        /// <summary>
        /// Two-way binding, so a change to Uri on the view also flows back to a bound source.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
                                "Uri",
                                typeof(string),
                                typeof(CalendarWebView),
                                default(string),
                                BindingMode.TwoWay);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }


        // --- Callback Functions ---
        private Action mTryLogin;
  
        public void RegisterTryLoginAction(Action callback)
        {
            mTryLogin = callback;
        }

        public void Cleanup()
        {
            mTryLogin = null;
        }

        /// <summary>
        /// Only "tryLogin" does anything, and any other script name is ignored. A missing callback
        /// is skipped, and an exception thrown by the callback is written to the console rather
        /// than passed on.
        /// </summary>
        public async Task InvokeAction(string pData, string pScriptName)
        {
            try
            {
                if(pScriptName == "tryLogin")
                {
                    mTryLogin?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SharedCore.CustomControls.CalendarWebView.InvokeAction: " + ex.Message);
            }
        }
    }
}
