/*
 * Turns push-notification payloads, held as string dictionaries, into Android notifications and UI
 * actions. GenerateNotification stores the payload for the inbox and posts a system notification.
 * The notification's tap intent carries the payload serialized as a list of key-value pairs, which
 * TryHandleNotification or HandleNotifications later act on. In multi-merchant builds,
 * TryHandleNotification first signs in to the merchant named by companyId on a background thread
 * when it differs from the current one, then restarts HomeActivity with the payload.
 * HandleNotifications reads notificationType or landingPage, maps the dictionary onto a model with
 * ConvertToModel, and opens an activity or shows an alert. Network-backed actions queue work on
 * the thread pool, call WebHandler, then return through RunOnUiThread to dismiss the loading
 * dialog and show the result.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Android.OS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Plugin.Connectivity;

using SharedCore;
using SharedCore.AuthServices;
using SharedCore.Helper;
using SharedCore.Helpers;
using BookItCore;
using SharedCore.Domain;
using Android.Graphics;

using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using SharedCore.WebServices;
using SharedCore.Enums;
using TelleLio.NotificationModels.FormattedNotification.Models;
using TelleLio.Models.Enums;
using Xamarin.Auth;
using System.Threading.Tasks;

namespace TelleLio.AndroidNS.Helpers
{
    /// <summary>
    /// Every member is static and the class keeps no fields of its own; the only shared state it
    /// changes is on BookItApp (Auth, CurrentCompany, CurrentUser) when switching merchants.
    /// </summary>
    public class NotificationHelper
    {

        #region Constants

        /// <summary>
        /// Intent action sent through LocalBroadcastManager by GenerateNotification after the
        /// payload has been inserted into the notification store.
        /// </summary>
        public const string RELOAD_INBOX = "RELOAD_INBOX";

        /// <summary>
        /// Channel IDs handed to Notification.Builder on API 26 and above; GenerateNotification
        /// picks one from notificationType and uses MISC for any type it does not map.
        /// </summary>
        public const string CHANNEL_MISC = "MISC";
        public const string CHANNEL_APPTS = "APPT";
        public const string CHANNEL_CONSULT = "CONSULT";
        public const string CHANNEL_CHAT = "CHAT";

		#endregion

		/// <summary>
		/// Fills a new T by reflection: each public property whose name matches a payload key,
		/// ignoring case, gets that value parsed to the property's type. Properties with no
		/// matching key keep their default values.
		/// </summary>
		public static T ConvertToModel<T>(IDictionary<string, string> userInfo) where T : new()
        {
            T model = new T();
            var modelProps = model.GetType().GetProperties();
            foreach (var property in modelProps)
            {

                // Key matching ignores case, so a payload key "appointmentId" fills a property
                // named AppointmentId; when two keys differ only by case, First below takes the
                // earlier one in enumeration order.
                if (userInfo.Any(x => x.Key.Equals(property.Name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    var data = userInfo.First(x => x.Key.Equals(property.Name, StringComparison.InvariantCultureIgnoreCase));
                    var propertyType = model.GetType().GetProperty(property.Name).PropertyType;
                    // Only long, decimal, double, float, string, bool and DateTime properties are
                    // set; a matching key for a property of any other type, such as int or a
                    // nullable, is ignored and the property stays at its default.
                    if (propertyType == typeof(long))
                    {
                        // long.Parse uses the current culture and throws on empty or non-numeric
                        // text, so one bad value aborts the whole conversion and reaches the
                        // caller's catch.
                        var realValue = long.Parse(userInfo[data.Key].ToString());
                        model.GetType().GetProperty(property.Name).SetValue(model, realValue);
                    }
                    else if (propertyType == typeof(decimal))
                    {
                        // Parsed with the invariant culture, so "12.5" reads as twelve and a half
                        // whatever the device locale; the same holds for the double and float
                        // branches.
                        var realValue = decimal.Parse(userInfo[data.Key].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        model.GetType().GetProperty(property.Name).SetValue(model, realValue);
                    }
                    else if (propertyType == typeof(double))
                    {
                        var realValue = double.Parse(userInfo[data.Key].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        model.GetType().GetProperty(property.Name).SetValue(model, realValue);
                    }
                    else if (propertyType == typeof(float))
                    {
                        var realValue = float.Parse(userInfo[data.Key].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        model.GetType().GetProperty(property.Name).SetValue(model, realValue);
                    }
                    else if (propertyType == typeof(string))
                    {
                        // Strings are copied unparsed, so an empty value sets the property to the
                        // empty string rather than leaving it null.
                        var realValue = userInfo[data.Key].ToString();
                        model.GetType().GetProperty(property.Name).SetValue(model, realValue);
                    }
                    else if (propertyType == typeof(bool))
                    {
                        // bool.Parse accepts "true" or "false" in any letter case; "1" or "yes"
                        // throws a FormatException.
                        var realValue = bool.Parse(userInfo[data.Key].ToString());
                        model.GetType().GetProperty(property.Name).SetValue(model, realValue);
                    }
					else if (propertyType == typeof(DateTime))
					{
						// Dates go through the shared helper with '-' for the date part, ':' for
						// the time part and ',' between them, rather than DateTime.Parse.
						var realValue = SharedStaticHelper.ToDateTime(userInfo[data.Key].ToString(), '-', ':', ',');
						model.GetType().GetProperty(property.Name).SetValue(model, realValue);
					}

				}
            }

            // For a payload with none of T's property names as keys, the result is simply new T()
            // with nothing set.
            return model;
        }

        #region Static Methods


        /// <summary>
        /// Entry point for a tapped notification. Branded builds, payloads without companyId, and
        /// payloads for the current merchant go straight to HandleNotifications. A payload for
        /// another merchant is handled by signing in to that merchant's saved account and
        /// relaunching HomeActivity with the same payload.
        /// </summary>
        public static void TryHandleNotification(Activity pActivity, IDictionary<string, string> userInfo)
        {
            #region For Branded app

            // A branded build serves one merchant, so no account switch is ever needed.
            if (SharedConfig.AppType == AppType.Branded)
            {
                HandleNotifications(pActivity, userInfo);
                return;
            }

            #endregion

            #region For Multi Merchant

            // LocalAuth built from the package name holds the currently signed-in account;
            // GetAllSavedAccounts lists every merchant account stored on the device and is
            // searched below.
            var auth = new LocalAuth(pActivity.PackageName);
            var accounts = auth.GetAllSavedAccounts();
            var progress = new ProgressDialog(pActivity);
            try
            {
                // Without a companyId there is no merchant to compare against, so the payload is
                // handled under the current account.
                if (!userInfo.ContainsKey("companyId"))
                {
                    HandleNotifications(pActivity, userInfo);
                    return;
                }

                // A non-numeric companyId throws here; the catch below dismisses the dialog and
                // logs, and the notification is dropped.
                var companyId = long.Parse(userInfo["companyId"].ToString());
                if (auth.CompanyId != companyId) // different merchant, needs to sign in to the merchant
                {
                    LocalAuth targetAuth;
                    var deviceId = AccountHandler.GetFirebaseToken();
                    var deviceName = StaticHelper.GetDeviceType();
                    // Saved accounts keep CompanyId as a string property, so the comparison is
                    // textual: companyId 42 matches only a stored "42".
                    var targetAccount = accounts.Where(x => x.Properties["CompanyId"] == companyId.ToString()).FirstOrDefault();

                    // When no saved account matches, nothing is shown and the method returns at
                    // the return below, because there are no credentials to sign in with.
                    if (targetAccount != null)
                    {
                        targetAuth = new LocalAuth(targetAccount);

                        // Login and data loading are network or storage calls, so they run on a
                        // pool thread; each UI step is posted back with RunOnUiThread.
                        ThreadPool.QueueUserWorkItem(async state =>
                        {
                            // Used only to hold the pool thread until the posted UI block has run,
                            // so the work item does not finish before the relaunch is started.
                            var tcs = new TaskCompletionSource<bool>();
                            var ret = await WebHandler.Instance.Login(targetAuth.CompanyId, targetAuth.UserName, targetAuth.ClearPassword, deviceId, deviceName, targetAuth.LoginMethod);

                            if (ret != null && ret.Success)
                            {
                                pActivity.RunOnUiThread(() =>
                                {
                                    // Saving the target credentials under the package name makes
                                    // that merchant the one later new LocalAuth(PackageName) calls
                                    // return, including those in ConfirmAppointment and BookClass.
                                    new LocalAuth(pActivity.PackageName).SaveCredentials(targetAuth.UserName,
                                                                                 targetAuth.ClearPassword,
                                                                                 targetAuth.CompanyId,
                                                                                 StaticHelper.GetDeviceID(),
                                                                                 StaticHelper.GetScreenWidthPx(),
                                                                                 StaticHelper.GetDeviceType(),
                                                                                 new APPUser(ret),
                                                                                 1, "");
                                });

                                // The global auth switches before the cached company and user data
                                // load, so code reading BookItApp.Auth sees the new merchant from
                                // this point.
                                BookItApp.Auth = targetAuth;

                                // Cached data replaces the current company or user only when
                                // found; a null result leaves the previous merchant's object in
                                // place.
                                var cData = await DataHelper.GetLocalCompanyData(targetAuth);
                                if (cData != null)
                                {
                                    BookItApp.CurrentCompany = cData;
                                }
                                var uData = await DataHelper.GetLocalUserData(targetAuth);
                                if (uData != null)
                                {
                                    BookItApp.CurrentUser = uData;
                                }
                                // The chat hub connection is opened after Auth and the user have
                                // been switched, so it runs under the new account.
                                await BookItApp.ConnectToChatHub();




                                pActivity.RunOnUiThread(() =>
                                {
                                    progress.Dismiss();
                                    // HomeActivity is restarted as a fresh task, clearing the
                                    // previous merchant's screens. It gets the payload in the same
                                    // list-of-pairs JSON form that GenerateNotification uses, with
                                    // fireNotificationAction set so it can act on it under the new
                                    // account.
                                    var intent = new Intent(pActivity, typeof(HomeActivity));
                                    intent.PutExtra(NotificationHandlerKeys.fireNotificationAction, true);
                                    intent.PutExtra(NotificationHandlerKeys.notificationData, Newtonsoft.Json.JsonConvert.SerializeObject(SerializableKVP.ListFromDictionary(new Dictionary<string, string>(userInfo))));
                                    intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                                    pActivity.StartActivity(intent);
                                    tcs.TrySetResult(true);
                                });
                                tcs.Task.Wait();
                            }
                            else
                            {
                                // A failed or null login only dismisses the dialog; no message is
                                // shown and the current account stays in use.
                                pActivity.RunOnUiThread(() =>
                                {
                                    progress.Dismiss();
                                    tcs.TrySetResult(true);
                                });
                                tcs.Task.Wait();
                            }
                        });
                    }
                    // Returns here whether or not a matching account was found; the background
                    // work, if queued, continues after the method has returned.
                    return;
                }
                else
                {
                    // Same merchant as the signed-in account, so no switch is needed.
                    HandleNotifications(pActivity, userInfo);
                }
            }
            catch (Exception x)
            {
                progress.Dismiss();
                MasterLogger.LogMsg(x);
            }

            #endregion
        }

		/// <summary>
		/// Acts on a payload for the current account. With a notificationType key it dispatches on
		/// that number; otherwise, with a landingPage key, it shows a marketing alert. Any
		/// exception, including a parse or missing-key failure, is logged and the notification is
		/// ignored.
		/// </summary>
		public static void HandleNotifications(Activity pActivity, IDictionary<string, string> userInfo)
		{
            try
            {
                // Sends the event to App Center Analytics with the payload dictionary as its
                // properties.
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Calling- HandleNotifications", userInfo);

                var auth = BookItApp.Auth;
                if (userInfo.ContainsKey("notificationType"))
                {
                    // A non-numeric notificationType throws and lands in the catch at the end of
                    // the method.
                    var notificationType = long.Parse(userInfo["notificationType"].ToString());

                    // The type checks are separate ifs rather than an else chain, but a single
                    // value can match only one of them; a type with no branch does nothing.
                    if (notificationType == 1)
                    {
                        var waitListNotification = ConvertToModel<WaitListNotificationModel>(userInfo);
                        PromptWaitingListToBook(pActivity, waitListNotification);
                    }

                    if (notificationType == 2)
                    {
                        var appointmentNotification = ConvertToModel<AppointmentNotificationModel>(userInfo);
                        // If the screen already open shows this same appointment, it is asked to
                        // refresh in place with the notification's subject and body; otherwise a
                        // new detail screen opens for the appointment id.
                        bool handled = false;
                        if (BookItApp.CurrentActivity is AppointmentDetailActivity)
                        {
                            var detailActivity = BookItApp.CurrentActivity as AppointmentDetailActivity;
                            if (detailActivity.mAppointment != null && detailActivity.mAppointment.AppointmentId == appointmentNotification.AppointmentId)
                            {
                                handled = true;
                                detailActivity.mPage.PromptRefreshAppointment(appointmentNotification.Subject, appointmentNotification.Body);
                            }
                        }
                        if (!handled)
                        {
                            AppointmentDetailActivity.OpenActivity(pActivity, appointmentNotification.AppointmentId, false);
                        }
                    }

                    // Type 13 gets the same in-place-or-open handling as type 2, with the payload
                    // read into ClassNotificationModel.
                    if (notificationType == 13)
                    {
                        var classNotification = ConvertToModel<ClassNotificationModel>(userInfo);
                        bool handled = false;
                        if (BookItApp.CurrentActivity is AppointmentDetailActivity)
                        {
                            var detailActivity = BookItApp.CurrentActivity as AppointmentDetailActivity;
                            if (detailActivity.mAppointment != null && detailActivity.mAppointment.AppointmentId == classNotification.AppointmentId)
                            {
                                handled = true;
                                detailActivity.mPage.PromptRefreshAppointment(classNotification.Subject, classNotification.Body);
                            }
                        }
                        if (!handled)
                        {
                            AppointmentDetailActivity.OpenActivity(pActivity, classNotification.AppointmentId, false);
                        }
                    }

                    // Consultations follow the same pattern: refresh the open consultation screen
                    // when its ServiceConsultationId matches ConsultId, otherwise open the
                    // consultation details.
                    if (notificationType == 7)
                    {
                        var notification = ConvertToModel<ConsultationNotificationModel>(userInfo);
                        bool handled = false;
                        if (BookItApp.CurrentActivity is AppConsultContainerActivity)
                        {
                            var consultActivity = BookItApp.CurrentActivity as AppConsultContainerActivity;
                            if (consultActivity.mPage != null && consultActivity.mPage.mConsultation != null && consultActivity.mPage.mConsultation.ServiceConsultationId == notification.ConsultId)
                            {
                                handled = true;
                                consultActivity.mPage.PromptRefreshConsultation(notification.Subject, notification.Body);
                            }
                        }
                        if (!handled)
                        {
                            Data.ShowConsultationDetails(pActivity, notification.ConsultId);
                        }
                    }

                    // Opens the purchased package named by both PackageId and PackagePurchaseId,
                    // using the current BookItApp.Auth.
                    if (notificationType == 6)
                    {
                        var packageExpiry = ConvertToModel<PackageExpiryModel>(userInfo);
                        Data.GoToPurchasedPackage(pActivity, BookItApp.Auth, packageExpiry.PackageId, packageExpiry.PackagePurchaseId, null, false);
                    }

                    if (notificationType == 8)
                    {
                        ConvertToModel<LoyaltyExpiryModel>(userInfo);
                        LoyaltyActivity.OpenActivity(pActivity);
                    }

                    // Types 3 and 4 are handled identically: a prompt whose continue button opens
                    // the booking wizard for the payload's ServiceId.
                    if (notificationType == 3)
                    {
                        var followUp = ConvertToModel<FollowUpNotificationModel>(userInfo);
                        PromptOpenWizard(pActivity, followUp);
                    }

                    if (notificationType == 4)
                    {
                        var followUp = ConvertToModel<FollowUpNotificationModel>(userInfo);
                        PromptOpenWizard(pActivity, followUp);
                    }

                    // Shows a confirm prompt; the payload's CanCancel decides whether the left
                    // button cancels the appointment or just closes.
                    if (notificationType == 14)
                    {
                        var otherNotification = ConvertToModel<AppointmentNotificationModel>(userInfo);
                        PromptConfirmAppointment(pActivity, otherNotification.Subject, otherNotification.Body, otherNotification.AppointmentId, otherNotification.CanCancel);
                    }

                    // Either id may be missing or unparsable, in which case TryParse leaves it at
                    // 0. An appointment id above zero wins over a consult id; when both are 0,
                    // nothing opens.
                    if (notificationType == 12)
                    {
                        long appointmentId = 0;
                        long consultId = 0;
                        if (userInfo.ContainsKey("appointmentId"))
                        {
                            long.TryParse(userInfo["appointmentId"].ToString(), out appointmentId);
                        }
                        if (userInfo.ContainsKey("consultId"))
                        {
                            long.TryParse(userInfo["consultId"].ToString(), out consultId);
                        }
                        if (appointmentId > 0)
                        {
                            AppointmentDetailActivity.OpenActivity(pActivity, appointmentId, false);
                        }
                        else if (consultId > 0)
                        {
                            Data.ShowConsultationDetails(pActivity, consultId);
                        }
                    }

                    // The description is built from employee, service and location names, e.g.
                    // "Your appointment with Sam for Haircut at Main St"; an absent name leaves
                    // that slot empty.
                    if (notificationType == 10)
                    {
                        var rateNotification = ConvertToModel<AppointmentNotificationModel>(userInfo);
                        var description = string.Format("Your appointment with {0} for {1} at {2}", rateNotification.EmployeeName, rateNotification.ServiceName, rateNotification.LocationName);
                        RateAppointmentActivity.OpenActivity(pActivity, rateNotification.AppointmentId, description, rateNotification.EmployeeName, rateNotification.AppointmentDate, rateNotification.CardId, rateNotification.TotalBeforeTax, false);
                    }

                    // Opens the form's viewer URL in the authenticated web view, titled with the
                    // appt_form label.
                    if (notificationType == 16)
                    {
                        var formNotification = ConvertToModel<FormNotificationModel>(userInfo);
                        AuthWebviewActivity.OpenActivity(pActivity, BookItCore.AppLocalization.Labels.appt_form, formNotification.ViewerUrl);
                    }

                    // Opens vehicle status by repair-order number and external location id from
                    // the payload.
                    if (notificationType == 18)
                    {
                        var vehicleNotification = ConvertToModel<VehicleStatusNotificationModel>(userInfo);
                        VehicleStatusActivity.OpenActivity(pActivity, vehicleNotification.RONumber, vehicleNotification.ExternalLocationId);
                    }
                }
                else if (userInfo.ContainsKey("landingPage"))
                {
                    // All four keys are read with the indexer, so a payload missing subject, body
                    // or actionButton throws KeyNotFoundException and is only logged.
                    var landingPage = long.Parse(userInfo["landingPage"].ToString());
                    var title = userInfo["subject"].ToString();
                    var body = userInfo["body"].ToString();
                    var actionButton = long.Parse(userInfo["actionButton"].ToString());

                    // Landing page 0 means a plain alert with no action button.
                    if (landingPage == 0)
                    {
                        pActivity.Alert(title, body);
                    }
                    else if (landingPage == PushLandingPages.BookAppointment)
                    {
                        long discountIdValue = 0;
                        long? discountId = null;
                        DateTime openDateValue = DateTime.MinValue;
                        DateTime? calendarOpenDate = null;
                        // serviceId must parse. discountId and calendarOpenDate must be present as
                        // keys, but their values may be empty or unparsable, in which case
                        // TryParse leaves the defaults.
                        var serviceId = long.Parse(userInfo["serviceId"].ToString());
                        long.TryParse(userInfo["discountId"].ToString(), out discountIdValue);
                        DateTime.TryParse(userInfo["calendarOpenDate"].ToString(), out openDateValue);
                        // Values of 0 or below, including the 0 left by a failed parse, become
                        // null so the wizard opens with no discount preselected.
                        if (discountIdValue > 0)
                        {
                            discountId = discountIdValue;
                        }
                        // DateTime.MinValue marks a missing or unparsable date; it becomes null so
                        // the wizard opens without a preset booking date.
                        if (openDateValue != DateTime.MinValue)
                        {
                            calendarOpenDate = openDateValue;
                        }

                        // The close button's callback is empty; only the action button, labelled
                        // by GetActionButtonString, starts the booking wizard.
                        pActivity.Alert(title, body, BookItCore.AppLocalization.Labels.common_close, GetActionButtonString(actionButton), () =>
                        {
                        }, () =>
                        {
                            OpenAppointmentWizard(pActivity, serviceId, discountId, calendarOpenDate);
                        });
                    }
                    else
                    {
                        // Any other landing page: the alert is posted to the UI thread, and its
                        // action button opens the post list for that landingPage value. The
                        // calling thread waits until the alert has been shown.
                        var tcs = new TaskCompletionSource<bool>();
                        pActivity.RunOnUiThread(() =>
                        {
                            pActivity.Alert(title, body, "close", GetActionButtonString(actionButton), null, () =>
                            {
                                PostListContainerActivity.OpenActivity(pActivity, landingPage);
                            });
                            tcs.TrySetResult(true);
                        });
                        tcs.Task.Wait();
                    }
                }
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg(ex);
            }
        }




        #region waitlist and go to appt

        /// <summary>
        /// Shows the confirm prompt on the UI thread, so it can be called from any thread. The
        /// right button always sends a confirmation.
        /// </summary>
        public static void PromptConfirmAppointment(Activity pActivity, string pTitle, string pBody, long pAppointmentId, bool pCanCancel)
		{
			pActivity.RunOnUiThread(() =>
			{
                // When cancelling is allowed, the left button sends a cancellation instead of just
                // closing.
                if(pCanCancel)
                    pActivity.Alert(pTitle, pBody, BookItCore.AppLocalization.Labels.common_cancelBtn, BookItCore.AppLocalization.Labels.common_confirmBtn, () =>
                    {
                        ConfirmAppointment(pActivity, pAppointmentId, false, true, false);
                    }, () =>
                               {
                                   ConfirmAppointment(pActivity, pAppointmentId, true, false, false);
                               });
                else
                    pActivity.Alert(pTitle, pBody, "Don't Confirm", BookItCore.AppLocalization.Labels.common_confirmBtn, () =>
                               {
                               }, () =>
                               {
                                   // Without cancel permission the left button only closes the
                                   // alert; the right button still confirms.
                                   ConfirmAppointment(pActivity, pAppointmentId, true, false, false);
                               });

            });
        }

        /// <summary>
        /// Sends one sub-status update for an appointment and reports the result in an alert.
        /// pContext must be an Activity, since it is cast to one to reach the UI thread.
        /// </summary>
        private static void ConfirmAppointment(Context pContext, long pAppointmentId, bool pConfirmAppointment, bool pCancelAppointment = false, bool pArrivedForAppointment = false)
        {
            try
            {
                var progressDialog = new ProgressDialog(pContext);
                progressDialog = StaticHelper.GetLoadingDialog(pContext);



                // Cancelling overrides the other flags: called with (confirm true, cancel true,
                // arrived true), the request carries only Cancelled = true.
                if (pCancelAppointment)
                {
                    pConfirmAppointment = false;
                    pArrivedForAppointment = false;
                }

 
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    // Auth comes from the application context's package name, so the request goes
                    // out under whichever account is currently saved, not one tied to pContext.
                    LocalAuth auth = new LocalAuth(Android.App.Application.Context.PackageName);
                    UpdateAppointmentSubStatusRequest request = new UpdateAppointmentSubStatusRequest();
                    request.AppointmentId = pAppointmentId;
                    request.Confirmed = pConfirmAppointment;
                    request.Cancelled = pCancelAppointment;
                    request.Arrived = pArrivedForAppointment;
                    var ret = await WebHandler.Instance.UpdateAppointmentSubStatus(auth, request);
                    ((Activity)pContext).RunOnUiThread(() =>
                    {

                        // The dialog is dismissed before any alert so the two do not overlap.
                        progressDialog.Dismiss();
                        if (ret != null && ret.Success)
                        {
                            // Success messages are checked in the order confirm, arrived, cancel.
                            // Because cancel clears the other two flags, the cancel message
                            // appears only for a cancellation.
                            if (pConfirmAppointment)
                            {
                                ((Activity)pContext).Alert(BookItCore.AppLocalization.Labels.substatus_confirmed, BookItCore.AppLocalization.Messages.substatus_confirmed_success);
                            }
                            else if (pArrivedForAppointment)
                            {
                                ((Activity)pContext).Alert(BookItCore.AppLocalization.Labels.common_notified, BookItCore.AppLocalization.Messages.substatus_arrive_sent_success);
                            }
                            else if (pCancelAppointment)
                            {
                                ((Activity)pContext).Alert(BookItCore.AppLocalization.Labels.appt_status_cancelled, BookItCore.AppLocalization.Messages.substatus_cancel_success);
                            }
                        }
                        else if (ret != null)
                        {
                            ((Activity)pContext).Alert(BookItCore.AppLocalization.Labels.common_requestFailed, ret.Message);
                        }
                        else
                        {
                            ((Activity)pContext).Alert(BookItCore.AppLocalization.Labels.common_connectionError, BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater);
                        }
                    });

                });
            }
            catch (Exception x)
            {
                // Catches only failures while setting up the dialog or queueing; errors inside the
                // background work are not caught here.
                MasterLogger.LogMsg(x);
            }
        }

        /// <summary>
        /// Waitlist prompt: the left button leaves the waitlist, the right one tries to book the
        /// freed class spot.
        /// </summary>
        public static void PromptWaitingListToBook(Activity pActivity, WaitListNotificationModel item)
        {
            pActivity.Alert(item.Subject, item.Body, BookItCore.AppLocalization.Labels.class_waitlist_cannotMakeItBtn, BookItCore.AppLocalization.Labels.class_waitlist_willBeThereBtn, () =>
            {
                LeaveWaitlist(pActivity, item);
            }, () =>
            {
                BookClass(pActivity, item);
            });
        }

        /// <summary>
        /// Looks up the class the waitlist entry refers to and opens the booking wizard on the
        /// matching schedule. A null response shows nothing; an unsuccessful or empty one shows
        /// ret.Message.
        /// </summary>
        private static void BookClass(Activity pActivity, WaitListNotificationModel pItem)
        {
            LocalAuth auth = new LocalAuth(Android.App.Application.Context.PackageName);
            try
            {
                var progressDialog = new ProgressDialog(pActivity);

                progressDialog = StaticHelper.GetLoadingDialog(pActivity);

                ThreadPool.QueueUserWorkItem(async state =>
                {
                    BIClassReturn ret = null;
                    // With a schedule master id the class is fetched by that id; otherwise it is
                    // fetched by location, employee, date and time of day from the entry.
                    if (pItem.ClassScheduleMasterId > 0)
                    {
                        ret = await WebHandler.Instance.GetClass(auth, pItem.ClassId, pItem.ClassScheduleMasterId);
                    }
                    else
                    {
                        ret = await WebHandler.Instance.GetClass(auth, pItem.ClassId, pItem.LocationId, pItem.EmployeeId, pItem.ClassSchedule.Date, pItem.ClassSchedule.TimeOfDay);
                    }

                    pActivity.RunOnUiThread(() =>
                    {
                        progressDialog.Dismiss();
                        if (ret != null)
                        {
                            // A successful response with zero classes also takes the else branch
                            // and shows ret.Message as an error.
                            if (ret.Success && ret.Classes.Count > 0)
                            {
                                var classInfo = ret.Classes.First();

                                // A class with no schedules at all produces no alert and nothing
                                // opens.
                                if (classInfo.Schedules.Count > 0)
                                {
                                    // The schedule must match the waitlisted start date, the time
                                    // of day and the staff member; e.g. a 9:00 slot with a
                                    // different StaffId does not count.
                                    var schedule = classInfo.Schedules
                                        .Where(x => x.StartTime.Date == pItem.ClassSchedule.Date && x.StartTime.TimeOfDay == pItem.ClassSchedule.TimeOfDay && x.StaffId == pItem.EmployeeId)
                                        .FirstOrDefault();

                                    if (schedule != null)
                                    {
                                        // Bundle state CreateClassApointment makes the wizard
                                        // start from the preselected class and schedule.
                                        var bundle = new WizardBundle();
                                        bundle.PreSelectedClass = classInfo;
                                        bundle.PreSelectedClassSchedule = new APPClassSchedule(classInfo, schedule);
                                        bundle.State = AWStates.CreateClassApointment;
                                        AWHelper.OpenWizard(pActivity, bundle);
                                    }
                                    else
                                    {
                                        pActivity.Alert("Cannot find Class", "No schedules found for this class");
                                    }
                                }
                            }
                            else
                            {
                                pActivity.Alert("Error", ret.Message);
                            }
                        }
                    });
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes the user from a class waitlist on the server. On success it also removes the
        /// entry from the local schedule cache; on failure it shows the server message, or a
        /// connection message when there is no response.
        /// </summary>
        private static void LeaveWaitlist(Context pContext, WaitListNotificationModel pItem)
        {
            var progressDialog = new ProgressDialog(pContext);

            progressDialog = StaticHelper.GetLoadingDialog(pContext);
            ThreadPool.QueueUserWorkItem(async state =>
            {
                var auth = new LocalAuth(Android.App.Application.Context.PackageName);
                var ret = await WebHandler.Instance.LeaveWaitingList(auth, pItem.WaitListId, pItem.ClassId, pItem.EmployeeId, pItem.LocationId, pItem.ClassSchedule);

                ((Activity)pContext).RunOnUiThread(() =>
                {
                    progressDialog.Dismiss();
                    if (ret != null && ret.Success)
                    {
                        // The cache entry is matched through a list item whose AppointmentId holds
                        // the WaitListId and whose Type is WaitingList.
                        var item = new APPScheduleListItem();
                        item.AppointmentId = pItem.WaitListId;
                        item.Type = ScheduleItemType.WaitingList;

                        Data.RemoveScheduledItemFromCache(auth, item);
                    }
                    else if (ret != null)
                    {
                        ((Activity)pContext).Alert("Error", ret.Message);
                    }
                    else
                    {
                        ((Activity)pContext).Alert("Error", "Could not process the request, please make sure you are connected to the internet.");
                    }
                });
            });
        }
        #endregion



        #region new follow schedule
        /// <summary>
        /// Follow-up prompt: close does nothing, continue opens the booking wizard for the
        /// payload's ServiceId with no discount or date.
        /// </summary>
        public static void PromptOpenWizard(Activity pContext, FollowUpNotificationModel pModel)
        {
            pContext.Alert(pModel.Subject, pModel.Body, "close", "continue", () =>
            {
            },
            () =>
            {
                OpenAppointmentWizard(pContext, pModel.ServiceId, null, null);
            });
        }

        /// <summary>
        /// Fetches the service by id and, through AWHelper.TryBookingService, opens the appointment
        /// wizard preset with that service and the optional discount and date. Failed responses
        /// show ret.Message; a null response shows a connection error.
        /// </summary>
        private static void OpenAppointmentWizard(Activity pContext, long pServiceId, long? pDiscountId, DateTime? pOpenDate)
        {
            try
            {
                ProgressDialog progressDialog = new ProgressDialog(pContext);

                // If the loading dialog cannot be created, the plain ProgressDialog made above is
                // kept so the Dismiss later still has an object to call.
                try
                {
                    progressDialog = StaticHelper.GetLoadingDialog(pContext);
                }
                catch(Exception) { }

                ThreadPool.QueueUserWorkItem(async state =>
                {
                    LocalAuth auth = new LocalAuth(Android.App.Application.Context.PackageName);

                    // Only the service id is passed; the three trailing arguments are null.
                    var ret = await WebHandler.Instance.GetService(auth, pServiceId, null, null, null);

                    pContext.RunOnUiThread(() =>
                    {
                        progressDialog.Dismiss();

                        if (ret != null)
                        {
                            if (ret.Success && ret.Services.Count > 0)
                            {
                                // The first returned service is used. The wizard bundle is built
                                // only inside TryBookingService's callback, so if that helper does
                                // not call back, no wizard opens.
                                AWHelper.TryBookingService(ret.Services.First(), pContext, () =>
                                {
                                    var bundle = new WizardBundle();
                                    bundle.PreSelectedService = ret.Services.First();
                                    // Discount and date are set only when supplied, leaving the
                                    // bundle's own defaults otherwise.
                                    if (pDiscountId.HasValue)
                                        bundle.PreSelectedDiscountId = pDiscountId.Value;
                                    if(pOpenDate.HasValue)
                                        bundle.PreSelectedBookingDate = pOpenDate.Value;
                                    bundle.State = AWStates.CreateServiceAppointment;
                                    AWHelper.OpenWizard(pContext, bundle);

                                }, false);
                            }
                            else
                            {
                                pContext.Alert(BookItCore.AppLocalization.Labels.common_requestFailed, ret.Message);
                            }
                        }
                        else
                        {
                            pContext.Alert(BookItCore.AppLocalization.Labels.common_connectionError, BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater);
                        }
                    });
                });
            }
            catch (Exception x)
            {
                // Errors here are printed to the console rather than sent to MasterLogger.
                Console.WriteLine(x.StackTrace);
            }
        }
        #endregion


        /// <summary>
        /// Maps a push action-button code to its localized label; any code not listed, such as 0,
        /// returns "OK".
        /// </summary>
        public static string GetActionButtonString(long pActionInt)
        {
            var actionButtonStr = "OK";
            if(pActionInt == PushActionButtons.BookNow)
            {
                actionButtonStr = BookItCore.AppLocalization.Labels.push_btn_bookNow;
            } 
            else if(pActionInt == PushActionButtons.CheckItOut)
            {
                actionButtonStr = BookItCore.AppLocalization.Labels.push_btn_checkItOut;
            } 
            else if (pActionInt == PushActionButtons.LearnMore)
            {
                actionButtonStr = BookItCore.AppLocalization.Labels.push_btn_learnMore;
            }
            else if (pActionInt == PushActionButtons.View)
            {
                actionButtonStr = BookItCore.AppLocalization.Labels.push_btn_view;
            }
            else if (pActionInt == PushActionButtons.ShopNow)
            {
                actionButtonStr = BookItCore.AppLocalization.Labels.push_btn_shopNow;
            }

            return actionButtonStr;
        }

        /// <summary>
        /// Posts a system notification for an incoming payload. Its tap and dismiss intents both
        /// carry the payload; the notification id and channel are derived from notificationType.
        /// </summary>
        public static void GenerateNotification(Context pContext, Dictionary<string, string> userInfo)
        {
            // Each notification is also kept for the inbox, which reloads on RELOAD_INBOX.
            _ = Task.Run(async () =>
            {
                // The insert is awaited before the broadcast, so listeners reload only after the
                // new row exists. The whole task runs in the background and is not awaited, so the
                // notification below is posted without waiting for storage.
                await (await SharedCore.DataServices.Implementation.BINotificationService.NewService()).Insert(new BINotification(userInfo));
                AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(pContext).SendBroadcast(new Intent(RELOAD_INBOX));
            });
            // Tapping starts NotificationIntentService with the payload and fireNotificationAction
            // set.
            Intent intent = new Intent(pContext, typeof(NotificationIntentService));
            intent.PutExtra(NotificationHandlerKeys.fireNotificationAction, true);
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GenerateNotification - Serializing: ", userInfo);

            // The payload is flattened to a list of pairs before JSON serialization; every consumer
            // of notificationData reads this list form.
            var userdata = SerializableKVP.ListFromDictionary(userInfo);
            intent.PutExtra(NotificationHandlerKeys.notificationData, Newtonsoft.Json.JsonConvert.SerializeObject(userdata));

            PendingIntent pendingIntent = null;

            // The Immutable flag exists only from API 23, so it is added there and left out below.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                // A request code taken from the clock gives each notification its own
                // PendingIntent slot, so tapping it delivers its own payload. OneShot lets it
                // fire only once.
                pendingIntent = PendingIntent.GetService(pContext, (int)DateTime.Now.Ticks, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            }
            else
            {
                // Below API 23 the same PendingIntent is built without the Immutable flag.
                pendingIntent = PendingIntent.GetService(pContext, (int)DateTime.Now.Ticks, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);
            }

            // Dismissing the notification hands the same payload to NotificationDismissed.
            var deleteIntent = PendingIntent.GetBroadcast(pContext, (int)DateTime.Now.Ticks, new Intent(intent).SetClass(pContext, typeof(NotificationDismissed)), PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // subject and body are required keys; a missing one throws KeyNotFoundException, which
            // is not caught in this method.
            var title = userInfo["subject"].ToString();
            var body = userInfo["body"].ToString();
            // The clock-based default id differs per call, so untyped notifications stack. The
            // typed cases below replace it with a fixed id, so a later notification of the same
            // kind replaces the earlier one.
            int notificationId = (int)DateTime.Now.Ticks;
            string channel = CHANNEL_MISC;

            if (userInfo.ContainsKey("notificationType"))
            {
                var notificationType = long.Parse(userInfo["notificationType"].ToString());

                if (notificationType == 1)
                {
                    // The id is the type digits followed by the key's value: type 1 with classId
                    // "37" gives "137", so 137. A value too large for int makes TryParse fail and
                    // set the id to 0; a missing key throws.
                    int.TryParse(notificationType.ToString() + userInfo["classId"].ToString(), out notificationId);
                    channel = CHANNEL_APPTS;
                }
                if (notificationType == 2)
                {
                    int.TryParse(notificationType.ToString() + userInfo["serviceId"].ToString(), out notificationId);
                    channel = CHANNEL_APPTS;
                }
                if (notificationType == 7)
                {
                    int.TryParse(notificationType.ToString() + userInfo["consultId"].ToString(), out notificationId);
                    channel = CHANNEL_CONSULT;
                }
                // Package notifications get a fixed id but stay on the MISC channel, as do types
                // 8, 3 and 4.
                if (notificationType == 6)
                {
                    int.TryParse(notificationType.ToString() + userInfo["packagePurchaseId"].ToString(), out notificationId);
                }
                if (notificationType == 8)
                {
                    // Type 8 always uses id 8, so each new one replaces the previous one.
                    int.TryParse(notificationType.ToString(), out notificationId);
                }
                // Types 3 and 4 use the same key, but the leading type digit keeps them apart:
                // serviceId 5 gives 35 for type 3 and 45 for type 4.
                if (notificationType == 3)
                {
                    int.TryParse(notificationType.ToString() + userInfo["serviceId"].ToString(), out notificationId);
                }
                if (notificationType == 4)
                {
                    int.TryParse(notificationType.ToString() + userInfo["serviceId"].ToString(), out notificationId);
                }
                // Type 12 mirrors HandleNotifications: an appointment id above zero decides the
                // id, otherwise the consult id does.
                if (notificationType == 12)
                {
                    long appointmentId = 0;
                    long consultId = 0;
                    if (userInfo.ContainsKey("appointmentId"))
                    {
                        long.TryParse(userInfo["appointmentId"].ToString(), out appointmentId);
                    }
                    if (userInfo.ContainsKey("consultId"))
                    {
                        long.TryParse(userInfo["consultId"].ToString(), out consultId);
                    }
                    if (appointmentId > 0)
                    {
                        int.TryParse(notificationType.ToString() + userInfo["appointmentId"].ToString(), out notificationId);
                    }
                    else
                    {
                        // When consultId is also absent, the string is just "12", so the id is 12.
                        int.TryParse(notificationType.ToString() + (userInfo.ContainsKey("consultId") ? userInfo["consultId"].ToString() : ""), out notificationId);
                    }
                    // Both chat cases use the CHAT channel, whichever id was chosen.
                    channel = CHANNEL_CHAT;
                }
                // Rating notifications share the APPT channel and are keyed by appointmentId, e.g.
                // 105 for appointment 5.
                if (notificationType == 10)
                {
                    int.TryParse(notificationType.ToString() + userInfo["appointmentId"].ToString(), out notificationId);
                    channel = CHANNEL_APPTS;
                }
            }

            // Channels do not exist before API 26, so the compat builder sets sound, vibration and
            // maximum priority on each notification; from API 26 these come from the channel
            // passed in below.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                var bigTextStyle = new AndroidX.Core.App.NotificationCompat.BigTextStyle();
                bigTextStyle.BigText(body);

                var notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(pContext);
                notificationBuilder.SetDefaults((int)NotificationDefaults.All);
                notificationBuilder.SetAutoCancel(true);
                notificationBuilder.SetSmallIcon(Resource.Drawable.ic_BIcon);
                notificationBuilder.SetContentTitle(title);
                notificationBuilder.SetContentText(body);
                notificationBuilder.SetPriority((int)NotificationPriority.Max);
                notificationBuilder.SetContentIntent(pendingIntent);
                notificationBuilder.SetDeleteIntent(deleteIntent);
                notificationBuilder.SetStyle(bigTextStyle);
                // The count shown on the notification is always 1; each call posts a single
                // notification.
                notificationBuilder.SetNumber(1);

                var notificationManager = (NotificationManager)pContext.GetSystemService(Context.NotificationService);
                // Posting with an id that is already showing replaces that notification instead of
                // adding another.
                notificationManager.Notify(notificationId, notificationBuilder.Build());
            }
            else
            {
                var bigTextStyle = new Notification.BigTextStyle();
                bigTextStyle.BigText(body);

                // Built on the channel chosen from notificationType above, MISC by default.
                var notificationBuilder = new Notification.Builder(pContext, channel);
                notificationBuilder.SetAutoCancel(true);
                notificationBuilder.SetSmallIcon(Resource.Drawable.ic_BIcon);
                notificationBuilder.SetContentTitle(title);
                notificationBuilder.SetContentText(body);
                notificationBuilder.SetContentIntent(pendingIntent);
                notificationBuilder.SetDeleteIntent(deleteIntent);
                notificationBuilder.SetStyle(bigTextStyle);
                notificationBuilder.SetNumber(1);

                var notificationManager = (NotificationManager)pContext.GetSystemService(Context.NotificationService);
                notificationManager.Notify(notificationId, notificationBuilder.Build());
            }

        }

        #endregion
    }
}
