/*
 * After the device finishes booting, starts BIMessagingService. Any failure to start it is only
 * written to the console.
 */
using System;
using Android.App;
using Android.Content;

namespace TelleLio.AndroidNS.Services
{
  [BroadcastReceiver(Name = "com.selrario.android.BookIt.Services.BIServicesBootReceiver", Exported = true)]
  [IntentFilter(new[] { Android.Content.Intent.ActionBootCompleted })]
  public class BIServicesBootReceiver : BroadcastReceiver
  {
    public override void OnReceive(Context context, Android.Content.Intent intent)
    {
      try
      {
        // The action is checked again so that any other intent delivered here starts nothing.
        if(Android.Content.Intent.ActionBootCompleted.Equals(intent.Action))
        {
          Android.Content.Intent serviceIntent = new Android.Content.Intent(context, typeof(BIMessagingService));
          context.StartService(serviceIntent);
        }
      }
      catch (Exception ex)
      {

        System.Console.WriteLine(ex);
      }
    }
  }
}
