using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Content;
using Android.Content.PM;
using AndroidX.ViewPager.Widget;
using TelleLioCore.AppLocalization;
using TelleLio.Models;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using static TelleLio.AndroidNS.TelleLioApp;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using SharedCore.Models;
using SharedCore.Utils;
using Google.Android.Material.BottomSheet;
using SharedCore.Helper;
using SharedCore.WebServices;
using Object = Java.Lang.Object;

namespace TelleLio.AndroidNS.fragments {
    public partial class AppointmentDetailFragment : AWFragment,
        IRedeemableAppointmentDelegate, IPayPalResultDelegate, WebServiceUploadCallbacks, IAppointmentReselectDateTimeDelegate {

        /// <summary>
        /// Pays each appointment in turn, so a failure on one does not stop the rest. Errors are
        /// keyed by appointment id, and a duplicate id in pAppointments would make Dictionary.Add
        /// throw.
        /// </summary>
        async void PayAppointment(List<APPAppointmentItem> pAppointments, string pPaypalPaymentId, string pPaypalPayerId)
{
    Dictionary<long, string> paymentErrors = new Dictionary<long, string>();
    BIAppointmentReturn appointmentReturn = null;

    foreach (var appt in pAppointments)
    {
        var ret = await WebHandler.Instance
            .PayForAppointment(
                TelleLioApp.Auth,
                appt.AppointmentId,
                mPaymentSelected!.Type,
                mPaymentSelected!.CardId,
                pPaypalPaymentId,
                pPaypalPayerId,
                IsDepositBeingPaid(appt));

        if (ret == null)
        {
            paymentErrors.Add(appt.AppointmentId, $"{appt.ServiceName} - {Labels.common_connectionError}");
            continue;
        }

        if (!ret.Success)
        {
            paymentErrors.Add(appt.AppointmentId, $"{appt.ServiceName} - {ret.Message}");
            continue;
        }

        // Only the last successful reply is kept, and it refreshes only the first appointment
        // below.
        appointmentReturn = ret;
    }

    mActivity.RunOnUiThread(delegate
    {
        mBtnPay.HideLoading();
        mBookAndPayBtn.HideLoading();

        // Success here means every appointment paid. One error skips the success path entirely.
        if (paymentErrors.Count == 0)
        {
            if (AWController != null)
            {
                ShowSuccessBookScreen();
                return;
            }

            if (appointmentReturn != null)
            {
                // Only mAppointments[0] and the first returned appointment are merged. The quote
                // is then reapplied so the pricing rows match the server.
                mAppointments[0] = CopyFromReturn(mAppointments[0], appointmentReturn.Appointments[0]);
                mAppointments[0].ApplyQuoteItem(appointmentReturn.AppointmentQuote);
                RefreshPage();
                Data.UpdateClientAppointmentFromCache(Auth,
                    new APPScheduleListItem(appointmentReturn.Appointments[0], ScheduleItemType.Appointment));
            }

            mActivity.ToastMessage(Messages.appt_paid_success, ToastMessageStatus.Success, ToastLength.Short);
            return;
        }

        // In the booking flow (AWController set), bookings whose payment failed are cancelled
        // rather than left booked. Only the appointments with an error are passed on.
        if (AWController != null)
        {
            TryCancelBecauseOfNonPayment(pAppointments
                .Where(x => paymentErrors.Keys.Contains(x.AppointmentId)).ToList());
            return;
        }

        mActivity.Alert(Labels.appt_paymentNotProcessed,
            string.Join("\n", paymentErrors.Values.ToArray()),
            delegate { RefreshPage(); });
    });
}

        void SubmitCancellation(AppointmentUpdateRequest request)
        {
            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                var ret = await WebHandler.Instance.CancelAppointment(TelleLioApp.Auth, request);

                mActivity.RunOnUiThread(delegate
                {
                    mBtnCancel.HideLoading();

                    if (ret != null)
                    {
                        if (ret.Success)
                        {
                            var listItem =
                                new APPScheduleListItem(mAppointments.First(), ScheduleItemType.Appointment);

                            Data.RemoveScheduledItemFromCache(Auth, listItem);

                            mActivity.Alert(Labels.appt_status_cancelled, Messages.appt_cancelled_success,
                                delegate { mActivity.Finish(); });
                            return;
                        }

                        mActivity.Alert(Labels.common_requestFailed, ret.Message, null);
                        return;
                    }

                    mActivity.Alert(Labels.common_connectionError, Messages.common_pleaseTryAgainLater, null);
                });
            });
        }
        
/// <summary>
/// Cancels every item in pItems after a failed payment. Push is disabled so the customer is not
/// notified of these cancellations.
/// </summary>
public void FinishBooking(List<APPAppointmentItem> pItems)
{
    ThreadPool.QueueUserWorkItem(async (state) =>
    {
        var failedToCancel = new List<APPAppointmentItem>();
        var cancelledAppointments = new List<APPAppointmentItem>();

        foreach (var appt in pItems)
        {
            var delReq = new AppointmentUpdateRequest
            {
                AppointmentId = appt.AppointmentId,
                DisablePush = true,
                AppointmentNote = " ",
                NoteTitle = " "
            };

            var ret = await WebHandler.Instance
                .CancelAppointment(TelleLioApp.Auth, delReq);

            if (ret != null)
            {
                if (ret.Success)
                    cancelledAppointments.Add(appt);
                else
                    failedToCancel.Add(appt);
                // A reply that came back but is not Success counts as a failed cancellation, the
                // same as no reply.
                continue;
            }

            failedToCancel.Add(appt);
        }

        mActivity.RunOnUiThread(delegate
        {
            AWController.HideLoading();
            // Cache and retry are only offered when every cancellation went through. Otherwise the
            // customer is prompted about the first booking that is still held.
            if (failedToCancel.Count == 0)
            {
                // Only the first appointment's schedule entry is removed from the cache, even when
                // pItems has several.
                var list =
                    new APPScheduleListItem(mAppointments.First(), ScheduleItemType.Appointment);
                
                Data.RemoveScheduledItemFromCache(Auth, list);
                
                mActivity.Alert(Labels.appt_paymentNotProcessed,
                    string.Format(Messages.appt_paymentRequired_notBooked,
                        pItems[0].TimeFrom.Get12HrTime(),
                        pItems[0].ServiceName),
                    Labels.common_ok,
                    Labels.common_tryAgain,
                    delegate
                    {
                        mActivity.Finish();
                    },
                    TryCancelledToCancel);
                return;
            }

            PromptForDelinquentAppointment(failedToCancel.First());
        });

        // Retry re-reserves a quote for each cancelled appointment. Each one must still be in
        // mAppointments, because FindIndex returns -1 otherwise and the indexer throws.
        void TryCancelledToCancel()
        {
            // The current quote is dropped before new quotes are reserved.
            AWController.mCurrentQuote = null;

            AWController.ShowLoading();
            ThreadPool.QueueUserWorkItem(async (state2) =>
            {
                foreach (var appt in cancelledAppointments)
                {
                    var objIndex = mAppointments.FindIndex(x => x.AppointmentId == appt.AppointmentId);
                    // Both ids are cleared so the item no longer points at the cancelled booking
                    // or its old quote.
                    mAppointments[objIndex].AppointmentId = 0;
                    mAppointments[objIndex].QuoteItemId = 0;
                    await AWController.ReserveQuote(mAppointments[objIndex], false, mAppliedCouponId,
                        mAppliedPackageId, mAppliedPurchasedPackageId, null);
                }

                mActivity.RunOnUiThread(delegate
                {
                    // The pricing list is rebuilt from every appointment, not only the re-reserved
                    // ones.
                    mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                    mPricingAdapter.NotifyDataSetChanged();

                    AWController.HideLoading();
                });
            });
        }
    });
}

                /// <summary>
                /// The UI work runs on the main thread, and the task completes only once that work
                /// is done, so callers can await it.
                /// </summary>
                async Task SetupPaymentData()
        {
            // try to pickup the selected one

            var defaultCard = CurrentCompany.IsCardPaymentEnabled ? mUserPaymentMethods?.FirstOrDefault(x => x.IsDefault == true) : null;
            var tcs = new TaskCompletionSource<bool>();

            mActivity.RunOnUiThread(delegate
            {
            // An existing choice is never overridden. With no prior transaction, the default card
            // wins over PayPal. With one, the card matching the transaction's source is picked,
            // otherwise PayPal.
            if (mPaymentSelected == null)
            {
                if (mAppointments[0].PaymentTransaction == null)
                {
                    // pick default if not select and available
                    if (defaultCard != null && CurrentCompany.IsCardPaymentEnabled)
                    {
                        SelectPaymentMethod(defaultCard);
                    }
                    else if (CurrentCompany.IsPayPalEnabled)
                    {
                        SelectPaymentMethod(new APPPaymentMethod {Type = (long)PaymentType.Paypal, CardId = ""});
                    }
                }
                else
                {
                    var userReturn = new BIUserPayment();

                    var selected = false;

                    if (CurrentCompany.IsCardPaymentEnabled)
                    {
                        foreach (var method in mUserPaymentMethods)
                        {
                            // Matching is by CardId only, and the first match is taken.
                            if (method.CardId == mAppointments[0].PaymentTransaction.PaymentSource.CardId)
                            {
                                SelectPaymentMethod(method);
                                selected = true;
                                break;
                            }
                        }
                    }

                    // If neither cards nor PayPal are enabled, nothing is selected and
                    // mPaymentSelected stays null.
                    if (!selected && CurrentCompany.IsPayPalEnabled)
                    {
                        SelectPaymentMethod(new APPPaymentMethod {Type = (long)PaymentType.Paypal, CardId = ""});
                    }
                }
            }

            // The discount is copied into the coupon id, the pricing details and mAppliedCouponId,
            // so later quote reservations send the same coupon.
            if (mAppointments.First().AppliedDiscount != null)
            {
                mAppointments.First().CouponId = mAppointments.First().AppliedDiscount.DiscountId;
                mAppointments.First().PricingDetails.AppliedDiscount = mAppointments.First().AppliedDiscount;
                mAppliedCouponId = mAppointments.First().AppliedDiscount.DiscountId;
                mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                mPricingAdapter.MarkChangedDetail(Labels.common_pricing_discount);
                mPricingAdapter.NotifyDataSetChanged();
            }

            if (AWController != null)
            {
                ToggleBookButtons();
            }
            else
            {
                // The payment-required alert appears at most once per fragment instance, because
                // of the flag set below. It is never shown for checked-out or no-show
                // appointments.
                if (mAppointments[0].IsDelinquent && !mNotifiedDelinquencyDone
                                                  && mAppointments.First().Status != (int)AppointmentStatus.CheckedOut
                                                  && mAppointments.First().Status !=
                                                  (int)AppointmentStatus.NoShowed)
                {
                    var message = string.Format(Messages.appt_paymentRequired_booked,
                        mAppointments[0].TimeFrom.Get12HrTime(), mAppointments[0].ServiceName);

                    // Class appointments use their own message text with the same arguments.
                    if (mAppointments[0].IsClassAppointment)
                    {
                        message = string.Format(Messages.class_paymentRequired_booked,
                            mAppointments[0].TimeFrom.Get12HrTime(), mAppointments[0].ServiceName);
                    }

                    mActivity.Alert(Labels.appt_status_paymentRequired,
                        message, delegate { });

                    mNotifiedDelinquencyDone = true;
                }
            }

            // This must be reached on every path through the delegate, otherwise the await below
            // never completes.
            tcs.TrySetResult(true);
            });

            await tcs.Task;
        }

        async Task HookMethods()
        {
            // make sure it's synced
            SetupServiceDetails();

            // Reserves using the applied coupon and packages after the details are synced, so the
            // quote reflects the current service.
            await AWController.ReserveQuote(mAppointments.First(), false, mAppliedCouponId, mAppliedPackageId,
                mAppliedPurchasedPackageId, null);

            // Discount and total rows are flagged as changed so the adapter can highlight them.
            mActivity.RunOnUiThread(delegate
            {
                mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                mPricingAdapter.MarkChangedDetail(Labels.common_pricing_discount);
                mPricingAdapter.MarkChangedDetail(Labels.common_pricing_total);

                mPricingAdapter.NotifyDataSetChanged();
            });
        }

        public async void BookOrPayAppointment(bool pPaymentRequired)
        {
            // Both buttons show loading until the booking results are reported, or until the
            // document upload fails.
            mBookAndPayBtn.ShowLoading();
            mBookBtn.ShowLoading();

            string pPaypalPaymentId = null, pPaypalPayerId = null;

            if (pPaymentRequired)
            {
                if (mPaymentSelected == null)
                {
                    if (CurrentCompany.IsPayPalEnabled)
                    {
                        SelectPaymentMethod(new APPPaymentMethod {Type = 2, CardId = ""});
                    }
                }
            }

            Dictionary<long, string> bookingErrors = new Dictionary<long, string>();
            Dictionary<long, string> paymentErrors = new Dictionary<long, string>();

            void BookAndPay()
            {
                 mBookAndPayBtn.HideLoading();
                 mBookBtn.HideLoading();
                 AWController.PromptEmailForAction(FinishBookingAsync, true);
            }
            
            // Runs after the email prompt, with its result passed in as success.
            void FinishBookingAsync(bool success)
            {
                var ebEnabled = mBookAndPayBtn.Enabled;
                var bEnabled = mBookBtn.Enabled;
                AWController.ShowLoadingPB();
                mBookAndPayBtn.DisableButton();
                mBookBtn.DisableButton();

                // The forms are copied on the calling thread so the background work reads a fixed
                // list.
                var forms = AWController.mQuoteForms != null
                    ? AWController.mQuoteForms.ToList()
                    : new List<FormValidationItem>();

                ThreadPool.QueueUserWorkItem(async delegate
                {
                    var fileIds = new Dictionary<long, List<byte[]>>();

                    // check to see if there are any docs to upload
                    if (forms.Count > 0)
                    {
                        // A client id is looked up before uploading when none is set. A failed
                        // lookup leaves it at 0 and the upload still proceeds.
                        if (mAppointments.First().ClientId == 0)
                        {
                            var retUser = await WebHandler.Instance.GetUserInformation(Auth);

                            if (retUser != null)
                            {
                                if (retUser.Success)
                                {
                                    mAppointments.First().ClientId = retUser.User.ClientId;
                                }
                            }
                        }

                        var toContinue =
                            await AWController.UploadComboDocuments(Auth, forms, fileIds);

                        // A failed upload stops the whole booking, and nothing is reserved or
                        // paid.
                        if (!toContinue)
                        {
                            mActivity.RunOnUiThread(delegate
                            {
                                mBookAndPayBtn.HideLoading();
                                mBookBtn.HideLoading();
                                DisplayInfoSection();
                            });

                            return;
                        }
                    }

                    foreach (var appt in mAppointments)
                    {
                        long? eventId = 0;
                        BIAppointmentReturn ret = null;

                        // Appointments that need documents or dates but have no uploaded files for
                        // their service are not booked here; only their calendar step runs.
                        // Uploaded files are keyed by ServiceId, so appointments sharing a service
                        // share the same files.
                        if ((appt.DatesDuringAppt.Count > 0
                             || appt.AppointmentDocuments.Count(x =>
                                 x.AppointmentField?.FieldType == (long) AppointmentFieldType.Document) > 0)
                            && !fileIds.ContainsKey(appt.ServiceId))
                        {
                            if (addCalendarEvent) eventId = await HandleAddToCalendar(appt);
                            continue;
                        }

                        // New appointments with uploaded files are sent through UpdateFields with
                        // the documents attached, instead of ReserveAppointment.
                        if (fileIds.ContainsKey(appt.ServiceId) && appt.AppointmentId == 0)
                        {
                            appt.AppointmentDocumentItems =
                                CreateAppointmentDocuments(fileIds[appt.ServiceId]);

                            if (AWController != null)
                            {
                                appt.ClientId = eventId ?? 0;
                                var appointmentCopy = appt.ToAppointmentItem();
                                // Nested provider and service objects are cleared on the copy
                                // before it is sent.
                                appointmentCopy.ServiceProvider = null;
                                appointmentCopy.Service = null;
                                // The action becomes BookAndPay only when a PayPal payment id is
                                // present. In this method that id is always null, so Book is sent.
                                ret = await WebHandler.Instance.UpdateFields(Auth, new AppointmentAPIRequest()
                                {
                                    CurrentPosition = pCurrentPosition,
                                    UpdatedAppointment = appointmentCopy,
                                    Action = string.IsNullOrEmpty(pPaypalPaymentId)
                                        ? (int) APIServerActionType.Book
                                        : (int) APIServerActionType.BookAndPay,
                                    IsRecurring = pIsRecurring
                                }).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            // Only unsaved appointments are reserved. Saved ones are updated, and
                            // only in the booking flow.
                            if (appt.AppointmentId == 0)
                            {
                                ret = await WebHandler.Instance.ReserveAppointment(
                                    Auth,
                                    appt.TimeFrom,
                                    appt.TimeTo,
                                    appt.ProviderId,
                                    appt.ServiceId,
                                    appt.NotesToAdd,
                                    appt.LocationId,
                                    appt.ClientId,
                                    appt.QuoteItemId,
                                    appt.AppointmentStatus,
                                    pIsRecurring,
                                    appt.IsPublic,
                                    appt.RoomId,
                                    appt.BlockId,
                                    appt.FormTemplateId,
                                    appt.ClassName,
                                    appt.ClassDescription);
                            }else if(AWController != null)
                            {
                                var appointmentCopy = appt.ToAppointmentItem();
                                appointmentCopy.ServiceProvider = null;
                                appointmentCopy.Service = null;
                                
                                ret = await WebHandler.Instance.UpdateFields(Auth, new AppointmentAPIRequest()
                                {
                                    CurrentPosition = pCurrentPosition,
                                    UpdatedAppointment = appointmentCopy,
                                    Action = string.IsNullOrEmpty(pPaypalPaymentId)
                                        ? (int) APIServerActionType.Book
                                        : (int) APIServerActionType.BookAndPay,
                                    IsRecurring = pIsRecurring
                                });
                            }
                        }

                        // ret stays null when neither branch ran, and the appointment then takes
                        // the no-reply path below.
                        if (ret != null)
                        {
                            if (ret.Success)
                            {
                                // The id recorded here is the local one, which is 0 for a newly
                                // reserved appointment.
                                apptIdsBooked.Add(appt.AppointmentId);

                                if (pPaymentRequired)
                                {
                                    // only bill against the primary
                                    if (ret.Appointments.First().AppointmentId == appt.AppointmentId)
                                    {
                                        var payRet = await WebHandler.Instance
                                            .PayForAppointment(Auth, ret.Appointments.First().AppointmentId,
                                                mPaymentSelected!.Type,
                                                mPaymentSelected!.CardId, pPaypalPaymentId, pPaypalPayerId,
                                                IsDepositBeingPaid(ret.Appointments.First()))
                                            .ConfigureAwait(false);


                                        if (payRet != null)
                                        {
                                            if (!payRet.Success)
                                            {
                                                paymentErrors.Add(appt.AppointmentId,
                                                    string.Format("{0} - {1}", appt.ServiceName, payRet.Message));
                                            }
                                            else
                                            {
                                                // After a successful payment, the container's local
                                                // record is removed if it exists.
                                                if (ret.Appointments[0].ContainerId != 0)
                                                {
                                                    var appointment = MyDataContext.FindById(Auth.AccountId,
                                                        ret.Appointments[0].ContainerId,
                                                        ItemType.Appointment);

                                                    if (appointment != null)
                                                    {
                                                        MyDataContext.RemoveRecordByTypeAndId(Auth.AccountId,
                                                            ret.Appointments[0].ContainerId,
                                                            ItemType.Appointment);
                                                    }
                                                }

                                                // update item
                                                Data.UpdateClientAppointmentFromCache(Auth,
                                                    new APPScheduleListItem(ret.Appointments[0],
                                                        ScheduleItemType.Appointment));

                                                // Waits one second after each successful payment
                                                // before the next appointment is handled.
                                                await Task.Delay(1000);
                                            }
                                        }
                                        else
                                        {
                                            paymentErrors.Add(appt.AppointmentId,
                                                string.Format("{0} - {1}", appt.ServiceName,
                                                    Labels.common_connectionError));
                                        }
                                    }
                                }

                                // The container's local record is removed on any successful
                                // booking, paid or not. The lookup first makes removal conditional
                                // on the record existing.
                                if (ret.Appointments[0].ContainerId != 0)
                                {
                                    var appointment = MyDataContext.FindById(Auth.AccountId,
                                        ret.Appointments[0].ContainerId,
                                        ItemType.Appointment);

                                    if (appointment != null)
                                    {
                                        MyDataContext.RemoveRecordByTypeAndId(Auth.AccountId,
                                            ret.Appointments[0].ContainerId,
                                            ItemType.Appointment);
                                    }
                                }

                                // The calendar result is stored in ClientId, with 0 when no event
                                // id comes back.
                                if (addCalendarEvent) appt.ClientId = await HandleAddToCalendar(appt) ?? 0;
                            }
                            else
                            {
                                // Booking errors use the server message alone, without the service
                                // name that payment errors carry.
                                bookingErrors.Add(appt.AppointmentId, ret.Message);
                            }
                        }
                        else
                        {
                            // With no reply, the local record is only marked as updated and no
                            // error is reported for it.
                            MyDataContext.MarkRecordAsUpdated(Auth.AccountId, appt.ApiCustomId ?? 0,
                                ItemType.AppointmentMixed);
                        }
                    }

                    // Results are reported once, after every appointment has been attempted.
                    mActivity.RunOnUiThread(delegate
                    {
                        mBtnPay.HideLoading();
                        mBookAndPayBtn.HideLoading();
                        mBookBtn.HideLoading();
                        ContinueBookingResults(pPaymentRequired, bookingErrors, paymentErrors);
                    });
                });
            }
        }
    }
}
