/*
 * Receives the broadcast sent when a notification is dismissed and may still route its payload to
 * the notification handler.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using SharedCore.Domain;

namespace TelleLio.AndroidNS.Helpers
{
    [BroadcastReceiver(Exported = false)]
    public class NotificationDismissed : BroadcastReceiver
    {
        /// <summary>
        /// Acts only when the intent's fireNotificationAction extra is true, and a missing extra
        /// counts as false.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            Log.Debug("NOTIF LOG", "Entered NotificationDismissed.OnReceive");
            if (intent.GetBooleanExtra(NotificationHandlerKeys.fireNotificationAction, false))
            {
                // The payload arrives as a JSON list of key-value pairs, which is turned into a
                // dictionary for tracking and handling.
                List<SerializableKVP> dataKVP = JsonConvert.DeserializeObject<List<SerializableKVP>>(intent.GetStringExtra(NotificationHandlerKeys.notificationData));
                Dictionary<string, string> data = SerializableKVP.ToDictionary(dataKVP);
            
                Analytics.TrackEvent("NotificationDismissed - Deserializing: ", data);
                Log.Debug("NOTIF LOG", "Checking: BookItApp.CurrentActivity != null && StaticPreferences.IsUserLoggedIn(Application.Context)");
                // The payload is handled only when an activity is current and the user is logged
                // in. Otherwise the event is only tracked.
                if (BookItApp.CurrentActivity != null && StaticPreferences.IsUserLoggedIn(global::Android.App.Application.Context))
                {   
                    Log.Debug("NOTIF LOG", "about to TryHandleNotification");
                    NotificationHelper.TryHandleNotification(BookItApp.CurrentActivity, data);
                }
            }
        }
    }
}
