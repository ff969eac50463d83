/*
 * Turns a notification intent's JSON list of key-value pairs into a dictionary, logs it as an
 * analytics event and routes it. With a current activity and a logged-in user, the payload goes
 * straight to NotificationHelper; with no activity, the app is restarted through SplashScreen
 * carrying the same extras.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Newtonsoft.Json;
using SharedCore.Domain;
using Application = Android.App.Application;

namespace TelleLio.AndroidNS.Helpers
{
    [Service(Exported = false)]
    public class NotificationIntentService : IntentService
    {
        public override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnHandleIntent(Intent intent)
        {
            Log.Debug("NOTIF LOG", "Entered NotificationIntentService.OnReceive");
            // Intents lacking this flag, or with it set to false, are ignored.
            if (intent.GetBooleanExtra(NotificationHandlerKeys.fireNotificationAction, false))
            {
                var data = intent.GetStringExtra(NotificationHandlerKeys.notificationData);

                var translatedData = SerializableKVP.ToDictionary(JsonConvert.DeserializeObject<List<SerializableKVP>>(data));

                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("NotificationDismissed - Deserializing: ", translatedData);
                // With an activity present but no logged-in user, neither branch runs and nothing
                // is handled.
                if (BookItApp.CurrentActivity != null && StaticPreferences.IsUserLoggedIn(Application.Context))
                {
                    NotificationHelper.TryHandleNotification(BookItApp.CurrentActivity, translatedData);
                }
                else if (BookItApp.CurrentActivity == null)
                {
                    var i = new Intent(this, typeof(SplashScreen));
                    i.PutExtra(NotificationHandlerKeys.fireNotificationAction, true);
                    i.PutExtra(NotificationHandlerKeys.notificationData, data);
                    // NewTask is required to start an activity from a service; ClearTask makes
                    // SplashScreen the root of a fresh task.
                    i.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    StartActivity(i);
                }
            }
        }
    }
}
