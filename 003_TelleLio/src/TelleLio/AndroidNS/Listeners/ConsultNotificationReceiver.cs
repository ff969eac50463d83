using System;
using AndroidX.LocalBroadcastManager.Content;
using Android.Content;
using Android.App;
using Android.Widget;
using AndroidX.Fragment.App;

namespace TelleLio.AndroidNS.Listeners
{
  //This fires when a chat notification is received
  //Update chat in activity when receiving situations or when app in foreground
  //Notification manager takes care of messages when backgrounded
  public class ConsultNotificationReceiver : BroadcastReceiver
  {
    /// <summary>
    /// The fragment argument is ignored; only the action and activity are kept.
    /// </summary>
    public ConsultNotificationReceiver(Action<long> action, AndroidX.Fragment.App.Fragment thisFragment, Activity act)
    {
      this.action = action;
      thisActivity = act;
    }

    Action<long> action;
    Activity thisActivity;
    AndroidX.Fragment.App.Fragment thisFragment;

    public override void OnReceive(Context context, Intent intent)
    {
      //Get Data from new item
      long consultId = intent.GetLongExtra("consultId", 0);

      // A consult id of 0 means none was sent.
      thisActivity.RunOnUiThread(() =>
      {
        action.Invoke(consultId);

      });
    }

  }
}
