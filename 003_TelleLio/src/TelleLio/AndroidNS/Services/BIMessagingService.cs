/*
 * Handles Firebase push messages and device token changes. OnMessageReceived copies the data
 * payload into a dictionary and logs it as an analytics event. While notifications are held it
 * queues the payload in BookItApp.PendingNotifications; otherwise it routes the payload by its
 * numeric notificationType, sending local broadcasts to listeners in open screens and using
 * NotificationHelper to post system notifications. OnNewToken saves the new token alongside the
 * previous one and, for a logged-in user, sends both to the web service on a thread-pool thread.
 * In either method, an exception is written to the console and the rest of that method is skipped.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Android.App;
using Android.Util;
using Firebase.Messaging;
using Android.Media;
using TelleLio.AndroidNS.Helpers;
using AndroidX.LocalBroadcastManager.Content;
using Android.Content;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using SharedCore.WebServices;
using Microsoft.AppCenter.Crashes;

namespace TelleLio.AndroidNS.Services
{
  /// <summary>
  /// Exported, with a filter on the Firebase messaging action, so that Firebase can deliver
  /// messages to this service.
  /// </summary>
  [Service(Name = "com.selrario.BookIt.AndroidNS.Services.BIMessagingService", Exported = true, Enabled = true)]
  [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
  public class BIMessagingService : FirebaseMessagingService
  {

    public override void OnMessageReceived(RemoteMessage message)
    {
      try
      {
        Dictionary<string, string> properties = new Dictionary<string, string>();
        foreach (var item in message.Data)
        {
          properties.Add(item.Key, item.Value);
        }

        // The event name includes the long date, so each day produces a separate event name.
        Analytics.TrackEvent("Calling- OnMessageReceived - " + DateTime.Now.ToLongDateString(), properties);

        // While holding, the payload is only queued, with no broadcast or notification made for it
        // here. The list is created when the first payload is queued.
        if (BookItApp.ShouldHoldNotications) //Hold notifications when a msg is sent from within the app
        {
          if (BookItApp.PendingNotifications != null)
          {
            BookItApp.PendingNotifications.Add(properties);
          }
          else
          {
            BookItApp.PendingNotifications = new List<Dictionary<string, string>>();
            BookItApp.PendingNotifications.Add(properties);
          }
        }
        else
        {
          if (properties.ContainsKey("notificationType")) //Check if we have a notification type available
          {
            // A non-numeric type makes long.Parse throw, so the message is dropped by the catch
            // below.
            long notificationType = long.Parse(properties["notificationType"].ToString()); //get notificationType val from notification

            switch (notificationType)
            {
              // The NewChat broadcast always goes out. A missing or unparsable id is sent as 0,
              // since TryParse leaves 0 on failure.
              case (long)NotificationTypeEnum.NewMessage:  //New message
                  #region New Chat

                  //Chat
                  long apptId = 0;
                  long consultId = 0;
                  if (properties.ContainsKey("appointmentId"))
                  {
                    long.TryParse(properties["appointmentId"].ToString(), out apptId);
                  }
                  if (properties.ContainsKey("consultId"))
                  {
                    long.TryParse(properties["consultId"].ToString(), out consultId);
                  }

                  var intentNewChat = new Intent(BroadcastKeys.NewChat);
                  intentNewChat.PutExtra("appointmentId", apptId);
                  intentNewChat.PutExtra("consultId", consultId);
                  LocalBroadcastManager.GetInstance(this).SendBroadcast(intentNewChat);
                  // An appointment id takes precedence over a consult id. When both are 0, no
                  // system notification is posted.
                  if (apptId > 0)
                  {
                    //Check if Appointment Chat is Active,
                    bool isAppointmentChatActive = false;
                    // The notification is skipped only when the current activity is showing this
                    // same appointment; any other screen or appointment gets a notification.
                    if (BookItApp.CurrentActivity is AppointmentDetailActivity)
                    {
                      AppointmentDetailActivity activity = (BookItApp.CurrentActivity as AppointmentDetailActivity);
                      if (activity.mAppointment != null && activity.mAppointment.AppointmentId == apptId)
                      {
                        isAppointmentChatActive = true;
                      }
                    }

                    if (!isAppointmentChatActive)
                    {
                      NotificationHelper.GenerateNotification(this.ApplicationContext, properties);
                    }
                  }
                  else if (consultId > 0)
                  {
                    //Check if Consult Chat is Active,
                    bool isConsultChatActive = false;
                    // The same rule applies to the consultation screen, matched on
                    // ServiceConsultationId.
                    if (BookItApp.CurrentActivity is AppConsultContainerActivity)
                    {
                      AppConsultContainerActivity activity = (BookItApp.CurrentActivity as AppConsultContainerActivity);
                      if (activity.mPage != null && activity.mPage.mConsultation != null && activity.mPage.mConsultation.ServiceConsultationId == consultId)
                      {
                        isConsultChatActive = true;
                      }
                    }

                    if (!isConsultChatActive)
                    {
                      NotificationHelper.GenerateNotification(this.ApplicationContext, properties);
                    }
                  }

                  #endregion
                  break;
              // Booked and changed appointments share one path: broadcast the id, subject and
              // body, then always post a notification.
              case (long)NotificationTypeEnum.AppointmentBooked:
              case (long)NotificationTypeEnum.AppointmentChanged:
                #region Appointment Booked

                var intentApptUpdated = new Intent(BroadcastKeys.AppointmentBooked);
                long apptId1 = 0;
                if (properties.ContainsKey("appointmentId"))
                {
                  long.TryParse(properties["appointmentId"].ToString(), out apptId1);
                }

                // The indexer throws when subject or body is absent, so such a payload produces
                // neither a broadcast nor a notification.
                var title = properties["subject"].ToString();
                var message1 = properties["body"].ToString();
                intentApptUpdated.PutExtra("appointmentId", apptId1);
                intentApptUpdated.PutExtra("title", title);
                intentApptUpdated.PutExtra("body", message1);

                LocalBroadcastManager.GetInstance(this).SendBroadcast(intentApptUpdated);

                NotificationHelper.GenerateNotification(this.ApplicationContext, properties);

                #endregion
                break;
              // Consultation payloads broadcast the consult id, which is 0 when absent, and always
              // post a notification.
              case (long)NotificationTypeEnum.InAppVideoConsultation:
                #region In-app Video/Audio Consults

                    var intentConsult = new Intent(BroadcastKeys.InAppConsultation);
                    long consultId1 = 0;
                    if (properties.ContainsKey("consultId"))
                    {
                      long.TryParse(properties["consultId"].ToString(), out consultId1);
                    }
                    intentConsult.PutExtra("consultId", consultId1);
                    LocalBroadcastManager.GetInstance(this).SendBroadcast(intentConsult);

                    NotificationHelper.GenerateNotification(this.ApplicationContext, properties);

                    #endregion
                    break;
              // Any other numeric type only posts a notification, with no broadcast.
              default:
                  #region Default

                  NotificationHelper.GenerateNotification(this.ApplicationContext, properties);

                  #endregion
                  break;
            }
          }
          else //UNKNOWN
          {
            // Payloads without a notificationType are also only posted as notifications.
            NotificationHelper.GenerateNotification(this.ApplicationContext, properties);
          }
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }

        }

    public override void OnNewToken(string p0)
    {
      base.OnNewToken(p0);

      try
      {

        //Determine if token is updated
        string oldToken = StaticPreferences.GetCurrentFirebaseToken(this);
        string newToken = p0;
        // An unchanged token ends here. Otherwise the old token is kept as the previous one,
        // because UpdateDeviceId is given both the old and the new token.
        if (oldToken.Equals(newToken))
        {
          return;
        }
        else
        {
          StaticPreferences.SetPreviousFirebaseToken(this, oldToken);
          StaticPreferences.SetCurrentFirebaseToken(this, newToken);
        }
        var mainAuth = new SharedCore.AuthServices.LocalAuth(Android.App.Application.Context.PackageName);

        // The server is updated only when LocalAuth reports a login and the stored preference also
        // says the user is logged in. Otherwise only the local preferences change.
        if (mainAuth != null && mainAuth.IsLoggedIn())  //See if we are logged in first
        {
          if (StaticPreferences.IsUserLoggedIn(Android.App.Application.Context))
          {
            //Update Web Service to update device Id
            ThreadPool.QueueUserWorkItem(async (state) =>
            {

              // Branded apps update only the main account. Other app types update every saved
              // account, and fall back to the main account when GetAllSavedAccounts returns null.
              if (SharedCore.SharedConfig.AppType == SharedCore.AppType.Branded)
              { 
                await WebHandler.Instance.UpdateDeviceId(mainAuth, oldToken, newToken);
              }
              else
              {
                var accounts = mainAuth.GetAllSavedAccounts(); //Support for previous users, should be 1 for new users
                if (accounts != null)
                {
                  foreach (Xamarin.Auth.Account account in accounts)
                  {
                    var singleUserAuth = new SharedCore.AuthServices.LocalAuth(account);
                    if (singleUserAuth != null)
                    {
                      await WebHandler.Instance.UpdateDeviceId(singleUserAuth, oldToken, newToken);
                    }

                  }
                }
                else
                {
                  await WebHandler.Instance.UpdateDeviceId(mainAuth, oldToken, newToken);
                }
              }
            }
            );
          }
        }      
      }

      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
    }

  }
}
