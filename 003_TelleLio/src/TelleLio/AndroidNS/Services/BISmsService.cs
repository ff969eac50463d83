/*
 * Watches incoming SMS for a phone verification message. For each message whose body contains the
 * bi_verify_phone string, the last space-separated word is taken as the code; a body ending in
 * "code 4821" yields 4821. The code is sent in a local broadcast whose action and extra key come
 * from string resources.
 */
using Android.App;
using Android.Content;
using Android.Telephony;
using Android.Widget;
using AndroidX.LocalBroadcastManager.Content;
using System;
using System.Web;

namespace TelleLio.AndroidNS.Services
{
  [BroadcastReceiver(Name = "com.selrario.android.BookIt.Services.BISmsService", Exported = true, Enabled =true)]
  [IntentFilter(new[] { Android.Provider.Telephony.Sms.Intents.SmsReceivedAction })]
  public class BISmsService : BroadcastReceiver
  {
    public override void OnReceive(Context context, Android.Content.Intent intent)
    {
      if (intent.Action.Equals(Android.Provider.Telephony.Sms.Intents.SmsReceivedAction))
      {
        try
        {
          SmsMessage[] messages = Android.Provider.Telephony.Sms.Intents.GetMessagesFromIntent(intent);

          // One intent can carry several messages, and each is checked on its own, so each
          // matching message sends its own broadcast.
          for (int i = 0; i < messages.Length; ++i)
          {
            SmsMessage message = messages[i];

            if (message != null)
            {
              //Parse out verification code
              string bodyText = message.DisplayMessageBody;
              string expectedSubString = context.GetString(Resource.String.bi_verify_phone);
              if (bodyText.Contains(expectedSubString))
              {
                //This is our message
                var pieces = bodyText.Split(' ');

                string verificationCode = pieces[pieces.Length - 1].Trim();

                //Send broadcast for main app to update the phone number
                var intentSMS = new Intent(context.GetString(Resource.String.bi_receiver_SMS));
                intentSMS.PutExtra(context.GetString(Resource.String.bi_intent_verificationCode), verificationCode);

                LocalBroadcastManager.GetInstance(context).SendBroadcast(intentSMS);
              }

            }

          }
        }
        catch (Exception ex)
        {

          // An error on one message stops the loop, so any later messages in the same intent are
          // skipped.
          SharedCore.Helper.MasterLogger.LogMsg("SMS On Receive Error", ex);
        }    

      }

    }

  }
}
