/*
 * Holds app-wide state for the Android host and the brand settings it reads. BookItApp is the
 * Application subclass: it loads the theme on create, logs unhandled exceptions, and exposes
 * static state other code shares, such as the current activity, user, company, chat connection and
 * pending notifications. CheckVersion asks the web service whether the build is current and opens
 * VersionPromptActivity when it is out of date. ConnectToChatHub and the StateChanged handler open
 * the SignalR hub and register the client. GetCurrentLocation reverse-geocodes the device's most
 * accurate last-known fix into LastKnownLocation.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Locations;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Maui.Hosting;
using SharedCore.Domain;
using SharedCore.Helper;
using TelleLio.Models.Models;
using TelleLio.AndroidNS.Helpers;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using Xamarin.Auth;
using SharedCore.WebServices;
using SharedCore.Enums;

namespace TelleLio.AndroidNS
{
    public static partial class BrandProperties
    {
        /// <summary>
        /// Static brand settings. CheckVersion sends CompanyId when SharedConfig.AppType is Branded
        /// and 0 otherwise.
        /// </summary>
        public static string CompanyName = "Sample Studio";
        public static long CompanyId = 212;

        public static string DefaultCountryAlpha = "CA";

        public static bool HideServicesFromLaunchScreen = false;
        public static bool HidePackagesFromLaunchScreen = false;
        public static bool HideClassesFromLaunchScreen = false;

        public static bool AutoShowLoginOnLaunchScreen = true;

        public static string GoogleAuthClientId = "";
        public static string GoogleURLScheme = "";

        public const string GoogleAPIKey = "YOUR_GOOGLE_API_KEY";

        // Facebook Auth
        public const string FacebookAuthApplicationId = "";

        // Linkedin Auth
        public const string LinkedInAuthClientId = "";
        public const string LinkedInAuthClientSecret = "";

        // Instagram Auth
        public const string InstagramAuthClientId = "";
        public const string InstagramAuthClientSecret = "";

        // Microsoft Auth
        public const string MicrosoftAuthApplicationId = "";

        // App Center Keys
        public const string AppCenterProjectId = "YOUR_APP_CENTER_PROJECT_ID";

    }

    [Application(SupportsRtl = true)]
    public class BookItApp : Application
    {
        // ===================== APPLICATION MAIN AREA =====================

        public static BookItApp Current { get; private set; }
        private static Activity _currentActivity;
        /// <summary>
        /// Once an activity is stored, assigning null is ignored, so the property keeps the last
        /// non-null activity rather than becoming empty.
        /// </summary>
        public static Activity CurrentActivity
        {
            get
            {
                return _currentActivity;
            }
            set
            {
                if (value == null && _currentActivity != null) { return; }
                _currentActivity = value;
            }
        }

        public static backend.BaseActivity BaseActivity { get; set; }

        public static ThemeHelper.ThemeSetting Theme { get; set; }
        public static APPCompany CurrentCompany { get; set; }
        public static APPUser CurrentUser { get; set; }
        public static List<APPUser> AllStaff { get; set; }

        public static HubConnection ChatHubConnection { get; set; }
        public static IHubProxy ChatHubProxy { get; set; }

        private static SharedCore.AuthServices.LocalAuth _auth { get; set; }
        /// <summary>
        /// Created lazily from the package name on first read. Assigning null makes the next read
        /// create a fresh instance.
        /// </summary>
        public static SharedCore.AuthServices.LocalAuth Auth
        {
            get
            {
                if (_auth == null)
                {
                    _auth = new SharedCore.AuthServices.LocalAuth(Application.Context.PackageName);
                }
                return _auth;
            }
            set
            {
                _auth = value;
            }
        }

        /// <summary>
        /// The initializer runs during type initialization, while CurrentActivity is still null, so
        /// GetMauiApp returns null here. The app is built by a later GetMauiApp call made after an
        /// activity has been stored.
        /// </summary>
        public static MauiApp MauiApp { get; set; } = GetMauiApp();
        public static bool ShouldHoldNotications { get; set; }
        /// <summary>
        /// Notification payloads held back while ShouldHoldNotications is set.
        /// HandlePendingNotifications drains them.
        /// </summary>
        public static List<Dictionary<string, string>> PendingNotifications = new List<Dictionary<string, string>>();
        public static APPAddress LastKnownLocation { get; set; }

        public BookItApp(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            Current = this;
        }

        public override async void OnCreate()
        {
            base.OnCreate();

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Theme = ThemeHelper.GetThemeById(this);
        }

        protected override void Dispose(bool disposing)
        {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Clears the hold flag and shows each queued payload that has both "subject" and "body"
        /// keys. Shown entries are removed; entries missing either key stay in the list. The loop
        /// runs over a ToList copy, so removing from PendingNotifications inside the loop does not
        /// break the enumeration.
        /// </summary>
        public static void HandlePendingNotifications(Context pCtx)
        {
            ShouldHoldNotications = false;
            var auth = new SharedCore.AuthServices.LocalAuth(pCtx.PackageName);
            if (PendingNotifications != null && PendingNotifications.Count > 0)
            {
                foreach (var notificationData in PendingNotifications.ToList())
                {
                    if (notificationData.ContainsKey("subject") && notificationData.ContainsKey("body"))
                    {
                        NotificationHelper.GenerateNotification(Application.Context, notificationData);
                        PendingNotifications.Remove(notificationData);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the MauiApp only once and only after an activity is known. It maps the shared
        /// custom page types to their Android handlers and registers CurrentActivity as the
        /// Activity service. Later calls return the cached instance. If no activity is set yet, the
        /// result is null.
        /// </summary>
        public static MauiApp GetMauiApp()
        {
            if (MauiApp == null && CurrentActivity != null)
            {
                var mauiAppBuilder = MauiApp.CreateBuilder(true);
                mauiAppBuilder.ConfigureMauiHandlers(handlers =>
                {
                    handlers.AddHandler(typeof(SharedCore.CustomControls.FormExtPageCS), typeof(CustomControls.Android.FormExtViewHandler));
                    handlers.AddHandler(typeof(SharedCore.CustomControls.SimplicityFormPageCS), typeof(CustomControls.Android.SimplicityViewHandler));
                    handlers.AddHandler(typeof(SharedCore.CustomControls.StripeFormPageCS), typeof(CustomControls.Android.StripeFormViewHandler));
                    handlers.AddHandler(typeof(PayPalExpressCheckout.PayPalWebView), typeof(PayPalExpressCheckout.PayPalWebViewHandler));
                });
                mauiAppBuilder.Services.Add(new Microsoft.Extensions.DependencyInjection.ServiceDescriptor(typeof(Android.App.Activity), CurrentActivity));
                MauiApp = mauiAppBuilder.Build();
            }

            return MauiApp;
        }

        /// <summary>
        /// Checks the app version on a thread-pool thread, so the callback also runs off the UI
        /// thread. It gets true when the check passes or fails with any status other than
        /// "OutOfDate". It gets false when the app is out of date or the service returns null.
        /// </summary>
        public static void CheckVersion(Action<bool> pCallback = null)
        {
            var auth = new SharedCore.AuthServices.LocalAuth(Application.Context.PackageName);
            if (string.IsNullOrEmpty(auth.DeviceType))
            {
                auth.DeviceType = TelleLio.AndroidNS.Helpers.StaticHelper.GetDeviceType();
            }

            System.Threading.ThreadPool.QueueUserWorkItem(async delegate (object state)
            {
                if (string.IsNullOrEmpty(auth.DeviceType))
                {
                    auth.DeviceType = TelleLio.AndroidNS.Helpers.StaticHelper.GetDeviceType();
                }

                var ret = new TelleLio.Models.Models.BICheckVersionReturn();

                // Branded builds send their own CompanyId; other builds send 0.
                if (SharedCore.SharedConfig.AppType == SharedCore.AppType.Branded)
                {
                    var result = await SharedCore.WebServices.WebHandler.Instance.CheckVersion(BrandProperties.CompanyId, auth, false);
                    ret = result;
                }
                else
                {
                    var result = await SharedCore.WebServices.WebHandler.Instance.CheckVersion(0, auth, false);
                    ret = result;
                }

                if (ret != null)
                {
                    // Only a failed result with SubStatus "OutOfDate" triggers the prompt. The
                    // prompt is posted to the UI thread and skipped if VersionPromptActivity is
                    // already the current activity, which avoids stacking a second copy.
                    if (!ret.Success && ret.SubStatus == "OutOfDate")
                    {
                        if (CurrentActivity != null)
                        {
                            CurrentActivity.RunOnUiThread(() =>
                            {
                                if (!(CurrentActivity is VersionPromptActivity))
                                {
                                    var storeUrl = "";
                                    if (ret.AppLinks != null && ret.AppLinks.Count > 0)
                                    {
                                        // The store URL comes from the first link with LinkTypeId
                                        // 1. If there is no such link, an empty string is passed.
                                        var appLink = ret.AppLinks.Where(x => x.LinkTypeId == 1).FirstOrDefault();
                                        if (appLink != null)
                                        {
                                            storeUrl = appLink.AppLink;
                                        }
                                    }

                                    VersionPromptActivity.OpenActivity(CurrentActivity, storeUrl);
                                }
                            });
                        }

                        // The callback runs right after the prompt is posted, not after it opens,
                        // so it can fire before VersionPromptActivity appears.
                        if (pCallback != null)
                        {
                            pCallback(false);
                        }
                    }
                    else
                    {
                        if (pCallback != null)
                        {
                            pCallback(true);
                        }
                    }
                }
                else
                {
                    if (pCallback != null)
                    {
                        pCallback(false);
                    }
                }
            });
        }

        /// <summary>
        /// Creates the SignalR hub connection if needed, starts it, and registers this client. It
        /// sends the company id, username and Firebase token as headers and allows 10 seconds for
        /// the transport to connect. Exceptions are written to the console as stack traces and not
        /// rethrown.
        /// </summary>
        public static async Task ConnectToChatHub()
        {
            try
            {
                var auth = new SharedCore.AuthServices.LocalAuth(Application.Context.PackageName);

                // A connection caught in the Connecting state is discarded along with its proxy,
                // so a new one is built below.
                if (ChatHubConnection != null && ChatHubProxy != null && ChatHubConnection.State == ConnectionState.Connecting)
                {
                    ChatHubProxy = null;
                    ChatHubConnection = null;
                }

                // StateChanged is subscribed only when a connection is created, so repeated calls
                // on the same connection do not add duplicate handlers.
                if (ChatHubConnection == null)
                {
                    ChatHubConnection = new HubConnection(SharedCore.SharedConfig.ChatHubEndpoint);
                    ChatHubConnection.Headers.Add("Company", auth.CompanyId.ToString());
                    ChatHubConnection.Headers.Add("username", auth.UserName);
                    ChatHubConnection.Headers.Add("Device", SharedCore.AccountHandler.GetFirebaseToken());
                    ChatHubConnection.TransportConnectTimeout = TimeSpan.FromSeconds(10);

                    ChatHubConnection.StateChanged += async delegate (StateChange obj)
                    {
                        await ChatHubConnection_StateChanged(obj);
                    };
                }

                if (ChatHubProxy == null)
                {
                    ChatHubProxy = ChatHubConnection.CreateHubProxy("LannenixHub");
                }

                // Start is waited on synchronously. The later CtxIsOnline check then runs on a
                // started connection; if the server reports this connection id offline, Connect is
                // invoked.
                if (ChatHubConnection.State == ConnectionState.Disconnected)
                {
                    ChatHubConnection.Start().Wait();
                }

                var isOnline = ChatHubProxy.Invoke<bool>("CtxIsOnline", new object[] { ChatHubConnection.ConnectionId }).Result;
                if (!isOnline)
                {
                    await ChatHubProxy.Invoke("Connect", new object[] { });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Reconnect path for disconnects. It restarts the connection only when the user is logged
        /// in according to both LocalAuth and StaticPreferences. After restarting, it checks
        /// presence by user id through IsOnline and invokes Connect if that returns false.
        /// </summary>
        private static async Task ChatHubConnection_StateChanged(StateChange obj)
        {
            if (ChatHubConnection.State == ConnectionState.Disconnected && ChatHubConnection.State != ConnectionState.Reconnecting)
            {
                var auth = new SharedCore.AuthServices.LocalAuth(Application.Context.PackageName);
                if (ChatHubConnection != null && auth.IsLoggedIn() & TelleLio.AndroidNS.Helpers.StaticPreferences.IsUserLoggedIn(Application.Context))
                {
                    if (ChatHubProxy == null)
                    {
                        ChatHubProxy = ChatHubConnection.CreateHubProxy("LannenixHub");
                    }

                    ChatHubConnection.Start().Wait();

                    var isOnline = ChatHubProxy.Invoke<bool>("IsOnline", new object[] { auth.UserId }).Result;
                    if (!isOnline)
                    {
                        await ChatHubProxy.Invoke("Connect", new object[] { });
                    }
                }
            }
        }

        /// <summary>
        /// Reads this process's importance; any value other than Foreground counts as background,
        /// including a process that is only visible.
        /// </summary>
        public static bool isApplicationInTheBackground()
        {
            var myInfo = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(myInfo);
            return (myInfo.Importance != Importance.Foreground);
        }

        /// <summary>
        /// ExceptionObject is cast with "as", so a thrown object that is not an Exception reaches
        /// the logger as null.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            MasterLogger.LogMsg(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Scans the last-known fix of every enabled provider and keeps the most accurate one. That
        /// fix is reverse-geocoded into LastKnownLocation.
        /// </summary>
        public static async Task<APPAddress> GetCurrentLocation(Activity pActivity)
        {
            using (LocationManager lm = ((LocationManager)pActivity.GetSystemService(Context.LocationService)))
            {
                IList<String> providers = lm.GetProviders(true);
                Android.Locations.Location l = null;
                for (int i = 0; i < providers.Count; i++)
                {
                    Android.Locations.Location l1 = lm.GetLastKnownLocation(providers[i]);
                    if (l1 != null)
                    {
                        // Accuracy is an error radius, so a smaller value wins. For example, a 12
                        // m network fix replaces a 40 m GPS fix.
                        if (l == null || l1.Accuracy < l.Accuracy)
                        {
                            l = l1;
                        }
                    }
                }

                if (l != null)
                {
                    LastKnownLocation = await SharedCore.Helpers.MapsHelper.GetAddress("YOUR_GOOGLE_API_KEY", l.Latitude, l.Longitude);
                }
            }

            // When no provider has a fix, LastKnownLocation is left unchanged, so the previous
            // address, or null, is returned.
            return LastKnownLocation;
        }
    }
}
