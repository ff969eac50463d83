/*
 * Relays an appointment broadcast to a screen: OnReceive reads the appointment id, title and body
 * from the intent, then runs whichever callback the constructor stored on the given activity's UI
 * thread.
 */
using System;
using AndroidX.LocalBroadcastManager.Content;
using Android.Content;
using Android.App;
using Android.Widget;
using AndroidX.Fragment.App;

namespace TelleLio.AndroidNS.Listeners
{
  //This fires when a notification is received
  public class AppointmentNotificationReceiver : BroadcastReceiver
  {
    /// <summary>
    /// Stores only the id callback, so OnReceive passes the appointment id alone.
    /// </summary>
    public AppointmentNotificationReceiver(Action<long> action, AndroidX.Fragment.App.Fragment thisFragment, Activity act)
    {
      this.action = action;
      thisActivity = act;
    }

    /// <summary>
    /// Each constructor sets just one of the two callback fields, so at most one callback runs per
    /// broadcast.
    /// </summary>
    public AppointmentNotificationReceiver(Action<long, string, string> action, AndroidX.Fragment.App.Fragment thisFragment, Activity act)
    {
      this.actionWithTitle = action;
      thisActivity = act;
    }

    Action<long> action;
    Action<long, string, string> actionWithTitle;
    Activity thisActivity;

    public override void OnReceive(Context context, Intent intent)
    {
      //An Notification appointment received
      long apptId = intent.GetLongExtra("pAppointmentId", 0);
      // A title or body missing from the intent is passed on as null.
      string title = intent.GetStringExtra("title");
      string body = intent.GetStringExtra("body");

      if (action != null)
      {
        thisActivity.RunOnUiThread(() =>
        {
          action.Invoke(apptId);

        });
      }

      if(actionWithTitle != null)
      {
        thisActivity.RunOnUiThread(() =>
        {
          //An Notification appointment received
          actionWithTitle.Invoke(apptId, title, body);

        });
      }
    }

  }
}
