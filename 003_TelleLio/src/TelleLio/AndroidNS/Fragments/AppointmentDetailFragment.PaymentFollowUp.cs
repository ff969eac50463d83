/*
 * Handles the payment stage of an appointment detail screen: charging one or more appointments,
 * cancelling bookings whose payment failed, cancelling from the detail view, choosing an initial
 * payment method and re-reserving a quote to refresh pricing. Network calls run off the UI thread,
 * either as awaited loops or as ThreadPool work items, and results are applied back through
 * mActivity.RunOnUiThread. Whether AWController is set decides the path: with it, success shows
 * the booking success screen and failures lead to cancelling unpaid bookings; without it, the
 * existing appointment is refreshed in place and the user is alerted. mAppointments,
 * mPaymentSelected and the applied coupon and package ids are shared state that these methods read
 * and write.
 */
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
using BookItCore.AppLocalization;
using TelleLio.Models;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using static TelleLio.AndroidNS.BookItApp;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using Google.Android.Material.BottomSheet;
using SharedCore.Helper;
using SharedCore.WebServices;
using Object = Java.Lang.Object;

namespace TelleLio.AndroidNS.fragments {
    public partial class AppointmentDetailFragment : AWFragment,
        IRedeemableAppointmentDelegate, IPayPalResultDelegate, WebServiceUploadCallbacks, IAppointmentReselectDateTimeDelegate {

        /// <summary>
        /// Pays each appointment one after another, awaiting each call, so requests never overlap.
        /// mPaymentSelected must already be set, since it is dereferenced for every item. Example:
        /// with three appointments where the second fails, paymentErrors holds one entry and
        /// appointmentReturn comes from the third.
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

        // A null result is reported as a connection error. Errors are keyed by AppointmentId, so
        // the same id appearing twice in pAppointments would make Dictionary.Add throw.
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

        // Only the last successful return is kept; earlier successes are overwritten.
        appointmentReturn = ret;
    }

    // Both pay buttons stop loading whatever the outcome, before any branch runs.
    mActivity.RunOnUiThread(delegate
    {
        mBtnPay.HideLoading();
        mBookAndPayBtn.HideLoading();

        if (paymentErrors.Count == 0)
        {
            if (AWController != null)
            {
                ShowSuccessBookScreen();
                return;
            }

            if (appointmentReturn != null)
            {
                // Only the first local appointment is replaced, using the first appointment of the
                // return, even when several were paid.
                mAppointments[0] = CopyFromReturn(mAppointments[0], appointmentReturn.Appointments[0]);
                mAppointments[0].ApplyQuoteItem(appointmentReturn.AppointmentQuote);
                RefreshPage();
                Data.UpdateClientAppointmentFromCache(Auth,
                    new APPScheduleListItem(appointmentReturn.Appointments[0], ScheduleItemType.Appointment));
            }

            mActivity.ToastMessage(Messages.appt_paid_success, ToastMessageStatus.Success, ToastLength.Short);
            return;
        }

        if (AWController != null)
        {
            // Only the appointments whose payment failed are passed on for cancellation, matched
            // by id against the error keys.
            TryCancelBecauseOfNonPayment(pAppointments
                .Where(x => paymentErrors.Keys.Contains(x.AppointmentId)).ToList());
            return;
        }

        // Error messages are shown one per line, each prefixed with its service name; dismissing
        // the alert reloads the page.
        mActivity.Alert(Labels.appt_paymentNotProcessed,
            string.Join("\n", paymentErrors.Values.ToArray()),
            delegate { RefreshPage(); });
    });
}

        /// <summary>
        /// Cancels from the detail view on a pool thread. There are three outcomes: success removes
        /// the first appointment from the cache and closes the activity after the alert, a failed
        /// result shows the server message, and a null result shows a connection error.
        /// </summary>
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
/// Cancels each unpaid booking in turn, with push disabled and a single-space note and title. Each
/// item lands in either cancelledAppointments or failedToCancel. AWController is used on the UI
/// thread afterward, so this path requires it to be set.
/// </summary>
public void CancelUnpaidBookings(List<APPAppointmentItem> pItems)
{
    ThreadPool.QueueUserWorkItem(async (state) =>
    {
        var failedToCancel = new List<APPAppointmentItem>();
        var cancelledAppointments = new List<APPAppointmentItem>();

        foreach (var appt in pItems)
        {
            var cancelRequest = new AppointmentUpdateRequest
            {
                AppointmentId = appt.AppointmentId,
                DisablePush = true,
                AppointmentNote = " ",
                NoteTitle = " "
            };

            var ret = await WebHandler.Instance
                .CancelAppointment(TelleLioApp.Auth, cancelRequest);

            if (ret != null)
            {
                if (ret.Success)
                    cancelledAppointments.Add(appt);
                else
                    failedToCancel.Add(appt);
                continue;
            }

            // A null response counts as a failure, just like an unsuccessful one.
            failedToCancel.Add(appt);
        }

        mActivity.RunOnUiThread(delegate
        {
            AWController.HideLoading();
            // When every cancellation succeeded, the alert offers OK, which closes the activity,
            // or try again, which re-reserves the cancelled items. If any failed, only the first
            // failed item is prompted about.
            if (failedToCancel.Count == 0)
            {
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
                    RetryCancelledBookings);
                return;
            }

            PromptForDelinquentAppointment(failedToCancel.First());
        });

        // This local function captures cancelledAppointments from the enclosing work item, so it
        // retries only the items that were actually cancelled. It clears the controller's current
        // quote first.
        void RetryCancelledBookings()
        {
            AWController.mCurrentQuote = null;

            AWController.ShowLoading();
            ThreadPool.QueueUserWorkItem(async (state2) =>
            {
                foreach (var appt in cancelledAppointments)
                {
                    // If an item is not in mAppointments, FindIndex returns -1 and the indexer
                    // throws.
                    var objIndex = mAppointments.FindIndex(x => x.AppointmentId == appt.AppointmentId);
                    // AppointmentId and QuoteItemId are zeroed before ReserveQuote is called again
                    // for this appointment.
                    mAppointments[objIndex].AppointmentId = 0;
                    mAppointments[objIndex].QuoteItemId = 0;
                    await AWController.ReserveQuote(mAppointments[objIndex], false, mAppliedCouponId,
                        mAppliedPackageId, mAppliedPurchasedPackageId, null);
                }

                mActivity.RunOnUiThread(delegate
                {
                    // Pricing rows are rebuilt from every appointment after all reservations
                    // finish, then the loading indicator is hidden.
                    mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                    mPricingAdapter.NotifyDataSetChanged();

                    AWController.HideLoading();
                });
            });
        }
    });
}

                /// <summary>
                /// Picks an initial payment method and syncs any applied discount. The work runs on
                /// the UI thread while the caller awaits its completion through a
                /// TaskCompletionSource. The default card is looked up first and only when card
                /// payment is enabled.
                /// </summary>
                async Task SetupPaymentData()
        {
            // try to pickup the selected one

            var defaultCard = CurrentCompany.IsCardPaymentEnabled ? mUserPaymentMethods?.FirstOrDefault(x => x.IsDefault == true) : null;
            var tcs = new TaskCompletionSource<bool>();

            mActivity.RunOnUiThread(delegate
            {
            if (mPaymentSelected == null)
            {
                // With no previous transaction, the default card is preferred and PayPal is the
                // fallback. With a transaction, the card matching its payment source is chosen,
                // and PayPal is used if none matches.
                if (mAppointments[0].PaymentTransaction == null)
                {
                    // pick default if not select and available
                    if (defaultCard != null && CurrentCompany.IsCardPaymentEnabled)
                    {
                        SelectPaymentMethod(defaultCard);
                    }
                    else if (CurrentCompany.IsPayPalEnabled)
                    {
                        SelectPaymentMethod(new APPPaymentMethod {Type = PaymentType.PayPal, CardId = ""});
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
                            if (method.CardId == mAppointments[0].PaymentTransaction.PaymentSource.CardId)
                            {
                                SelectPaymentMethod(method);
                                selected = true;
                                break;
                            }
                        }
                    }

                    if (!selected && CurrentCompany.IsPayPalEnabled)
                    {
                        SelectPaymentMethod(new APPPaymentMethod {Type = PaymentType.PayPal, CardId = ""});
                    }
                }
            }

            // A discount already on the appointment becomes the applied coupon, so later quote
            // reservations reuse mAppliedCouponId, and the discount row is highlighted.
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
                // The payment-required alert is shown at most once per fragment, through
                // mNotifiedDelinquencyDone. It is skipped for completed or no-show appointments,
                // and class appointments get their own message.
                if (mAppointments[0].IsDelinquent && !mNotifiedDelinquencyDone
                                                  && mAppointments.First().Status != AppointmentStatus.Complete
                                                  && !mAppointments.First().IsNoShow)
                {
                    var message = string.Format(Messages.appt_paymentRequired_booked,
                        mAppointments[0].TimeFrom.Get12HrTime(), mAppointments[0].ServiceName);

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

            // Completing the source releases the await below only after all of the UI-thread work
            // above has run.
            tcs.TrySetResult(true);
            });

            await tcs.Task;
        }

        /// <summary>
        /// Syncs service details before reserving the quote for the first appointment with the
        /// current coupon and package ids. The pricing list is then rebuilt, and its discount and
        /// total rows are marked as changed.
        /// </summary>
        async Task ReserveQuoteAndRefreshPricing()
        {
            // make sure it's synced
            SetupServiceDetails();

            await AWController.ReserveQuote(mAppointments.First(), false, mAppliedCouponId, mAppliedPackageId,
                mAppliedPurchasedPackageId, null);

            mActivity.RunOnUiThread(delegate
            {
                mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                mPricingAdapter.MarkChangedDetail(Labels.common_pricing_discount);
                mPricingAdapter.MarkChangedDetail(Labels.common_pricing_total);

                mPricingAdapter.NotifyDataSetChanged();
            });
        }
    }
}
