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
  public class ChatReceiver : BroadcastReceiver
  {
    /// <summary>
    /// The fragment argument is not stored; thisFragment stays null.
    /// </summary>
    public ChatReceiver(Action<long, long> action, AndroidX.Fragment.App.Fragment thisFragment, Activity act)
    {
      this.action = action;
      thisActivity = act;
    }

    Action<long, long> action;
    Activity thisActivity;
    AndroidX.Fragment.App.Fragment thisFragment;

    public override void OnReceive(Context context, Intent intent)
    {
      //Get Data from new item
      long apptId = intent.GetLongExtra("appointmentId", 0);
      long consultId = intent.GetLongExtra("consultId", 0);

      // Both ids are passed on as they came; one is normally 0.
      thisActivity.RunOnUiThread(() =>
      {
        action.Invoke(apptId, consultId);

      });
    }

  }
}
