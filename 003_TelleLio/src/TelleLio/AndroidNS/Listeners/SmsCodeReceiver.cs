using System;
using Android.Content;

namespace TelleLio.AndroidNS.Listeners
{
  /// <summary>
  /// Hands the verification code that BISmsService broadcasts locally to the screen waiting for it.
  /// </summary>
  public class SmsCodeReceiver : BroadcastReceiver
  {
    Action<string> mAction;

    public SmsCodeReceiver(Action<string> pAction)
    {
      mAction = pAction;
    }

    public override void OnReceive(Context context, Intent intent)
    {
      mAction(intent.GetStringExtra(context.GetString(Resource.String.bi_intent_verificationCode)) ?? "");
    }
  }
}
