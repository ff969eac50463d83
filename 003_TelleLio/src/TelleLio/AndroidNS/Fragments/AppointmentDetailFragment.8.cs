using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.widgets;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using BookItCore.AppLocalization;
using SharedCore.Domain;
using SharedCore.WebServices;

namespace TelleLio.AndroidNS.fragments
{
    public partial class AppointmentDetailFragment : AWFragment, IRedeemableAppointmentDelegate, IPayPalResultDelegate, SharedCore.WebServices.WebServiceUploadCallbacks, IAppointmentReselectDateTimeDelegate
    {
        /// <summary>
        /// Books every entry in mAppointments. If the quote session no longer matches the launch
        /// intent, it first re-quotes and re-reserves, then calls itself again. Otherwise it
        /// reserves the holds and then books each appointment in order.
        /// </summary>
        async void BookAppointment(bool pPaymentRequired, string pPaypalPaymentId = null, string pPaypalPayerId = null)
        {
            var bookingErrors = new Dictionary<long, string>();
            var paymentErrors = new Dictionary<long, string>();

            // Books the appointments one at a time. It collects per-service errors, uploads
            // request photos keyed by the new appointment id, and then reports the results.
            async void bookAppointments()
            {
                var mre = new ManualResetEventSlim(false);
                Dictionary<long, List<byte[]>> res = new Dictionary<long, List<byte[]>>();

                long quoteid = this.AWController.mCurrentQuote != null ? this.AWController.mCurrentQuote.QuoteId : 0;
                APPAppointmentItem failedAppointmentItem = null;
                for (int i = 0; i < this.mAppointments.Count; i++)
                {
                    var item = this.mAppointments[i];
                    item.ClientId = BookItApp.Auth.UserId;
                    var book = item.CreateBookingRequest(quoteid);
                    // The booking request always carries a price of 0, and any charge travels in
                    // the separate purchase request.
                    book.Price = 0;
                    book.InAppConsultId = this.AWController.mBookFromConsultationId;

                    TelleLio.Models.RequestModels.Impl.PurchaseAppointmentRequest ppbook = null;
                    // A payment is attached only when this appointment still has an amount due and
                    // the caller asked for payment. Otherwise the booking goes through with no
                    // purchase request.
                    if (this.PaymentToBePaidByApptForBooking(this.mAppointments[i]) > 0 && pPaymentRequired)
                    {
                        // Type 2 is the PayPal path. It sends the payer id as the token and the
                        // PayPal payment id as the transaction uid. Every other type is charged to
                        // the selected card id.
                        if (this.mPaymentSelected.Type != 2)
                        {
                            ppbook = new TelleLio.Models.RequestModels.Impl.PurchaseAppointmentRequest();
                            ppbook.PaymentType = 1;
                            ppbook.PaymentToken = this.mPaymentSelected.CardId;
                            ppbook.TransactionUid = "";
                            // The deposit flag is decided per appointment, so one booking can mix
                            // deposits and full payments.
                            ppbook.IsDeposit = this.IsDepositBeingPaid(item);
                        }
                        else
                        {
                            ppbook = new TelleLio.Models.RequestModels.Impl.PurchaseAppointmentRequest();
                            ppbook.PaymentType = 2;
                            ppbook.PaymentToken = pPaypalPayerId;
                            ppbook.TransactionUid = pPaypalPaymentId;
                            ppbook.IsDeposit = this.IsDepositBeingPaid(item);
                        }
                    }

                    var a = await WebHandler.Instance.BookAppointment(BookItApp.Auth, book, ppbook);
                    if (a != null)
                    {
                        if (a.Success)
                        {
                            if (a.Appointments.Count > 0)
                            {
                                var scheduleListItem = new APPScheduleListItem(a.Appointments[0], SharedCore.Enums.ScheduleItemType.Appointment);
                                Data.AddScheduledItemToCache(BookItApp.Auth, scheduleListItem);
                                Data.RemoveReminderItemFromCache(BookItApp.Auth, scheduleListItem.ServiceId);
                                if (this.AWController.mBookFromConsultationId > 0)
                                {
                                    Data.RemoveInAppConsultationFromCache(BookItApp.Auth, this.AWController.mBookFromConsultationId);
                                }

                                var uploadItems = this.mAppointments[i].SpecialRequestPhotos.ToList();

                                if (this.mAppointments[i].SpecialRequestPhotos.Count > 0)
                                {
                                    // Photos are keyed by the server's new AppointmentId, because
                                    // the upload needs the booked appointment rather than the
                                    // quote item.
                                    res.Add(a.Appointments[0].AppointmentId, uploadItems);
                                }

                                item = this.CopyFromReturn(item, a.Appointments[0]);
                                // Both the local copy and the list entry are refreshed, since
                                // later steps read from mAppointments.
                                this.mAppointments[i] = this.CopyFromReturn(this.mAppointments[i], a.Appointments[0]);
                                try
                                {
                                    // The quote is consumed once any appointment books, so the
                                    // booking timer is ended on the UI thread. The background flow
                                    // blocks on mre until that has run.
                                    this.AWController.mCurrentQuote = null;
                                    this.AWController.RunOnUiThread(() =>
                                    {
                                        this.AWController.EndBookingTime();
                                        mre.Set();
                                    });
                                    mre.Wait();
                                }
                                catch (System.Exception)
                                {

                                    //Capture and ignore
                                }
                            }
                        }
                        else
                        {
                            // An unverified email aborts the whole loop. The remaining
                            // appointments are not attempted, no re-reserve runs and no results
                            // screen is shown; only the email dialog appears.
                            if (a.SubStatus == ReturnCodes.RequireValidEmail.ToString())
                            {
                                this.AWController.RunOnUiThread(() =>
                                {
                                    this.LoadEmailConfirmationDialog();
                                });
                                return;
                            }
                            failedAppointmentItem = item;
                            // Errors are keyed by ServiceId. A second failure for the same
                            // ServiceId would make Add throw.
                            bookingErrors.Add(item.ServiceId, $"{item.ServiceName} - {a.Message}");
                        }
                    }
                    else
                    {
                        failedAppointmentItem = item;
                        bookingErrors.Add(item.ServiceId, $"{item.ServiceName} - {Labels.common_connectionError}");
                    }
                }

                // Only the last failed appointment is reserved again, after the whole quote has
                // been released.
                if (bookingErrors.Count > 0 && failedAppointmentItem != null)
                {
                    await this.AWController.ReleaseQuote(true);
                    await this.AWController.ReserveQuote(failedAppointmentItem, false, this.mAppliedCouponId, this.mAppliedPackageId, this.mAppliedPurchasedPackageId);
                }

                // When photos exist, results are shown only after the upload queue finishes,
                // through this callback.
                if (res.Count > 0)
                {
                    await this.QueueUpload(() =>
                    {
                        this.ContinueBookingResults(pPaymentRequired, bookingErrors, paymentErrors);
                    });
                }
                else
                {
                    this.ContinueBookingResults(pPaymentRequired, bookingErrors, paymentErrors);
                }
            }

            // Re-quote when there is no current quote or the intent's "sessionid" does not start
            // with the quote's SessionId. Rescheduling skips this check and always goes to the
            // reserve-and-book branch.
            if ((this.AWController.mCurrentQuote == null || !this.AWController.mActivity.Intent.GetStringExtra("sessionid").StartsWith(this.AWController.mCurrentQuote.SessionId)) && !this.IsReschedule())
            {
                // Take a snapshot of the items before the loop below clears them, because
                // RemoveQuoteHolds needs the appointments as they were held.
                var scheduledItems = new APPAppointmentItem[this.mAppointments.Count];
                for (int i = 0; i < this.mAppointments.Count; i++)
                {
                    var item = this.mAppointments[i];
                    scheduledItems[i] = item;

                }
                for (int i = 0; i < this.mAppointments.Count; i++)
                {
                    // Passing null and 0 strips the quote-derived values from each appointment
                    // before the new quote is fetched.
                    this.mAppointments[i] = this.CopyFromReturn(this.mAppointments[i], null, 0);
                }
                this.AWController.RemoveQuoteHolds(true, scheduledItems);
                this.AWController.mQuoteForms = null;

                async void runAct()
                {
                    this.ShowSessionHasTimedOutDialog();


                    this.AWController.ShowLoadingPB();
                    this.AWController.mCurrentQuote = await this.AWController.GetQuote();
                    for (int i = 0; i < this.mAppointments.Count; i++)
                    {
                        // Quote items are matched to appointments by position. The new quote must
                        // therefore have at least as many items, in the same order, as
                        // mAppointments.
                        this.mAppointments[i] = this.CopyFromReturn(this.mAppointments[i], this.AWController.mCurrentQuote.Items[i], 0);
                    }

                    System.Collections.Generic.List<SharedCore.Helper.FormValidationItem> forms = null;
                    var enabledBookAndPay = false;
                    var enabledBook = false;
                    var success = false;
                    // Runs after the flags below are set. It releases the quote, reserves each
                    // appointment again, and then applies forms and button states on the UI
                    // thread.
                    async void laaa(object state)
                    {
                        await this.AWController.ReleaseQuote(true);
                        for (int i = 0; i < this.mAppointments.Count; i++)
                        {
                            await this.AWController.ReserveQuote(this.mAppointments[i], false, this.mAppliedCouponId, this.mAppliedPackageId, this.mAppliedPurchasedPackageId);
                        }
                        this.AWController.RunOnUiThread(() =>
                        {
                            this.AWController.mQuoteForms = forms;
                            this.AWController.HideLoadingPB();
                            if (enabledBookAndPay)
                            {
                                ButtonExtensions.EnableButton(this.mBookAndPayBtn);
                            }
                            if (enabledBook)
                            {
                                ButtonExtensions.EnableButton(this.mBookBtn);
                            }
                            // The booking is retried only when the fresh quote carried a Forms
                            // list. Without one, the screen just re-enables the buttons and waits.
                            if (success)
                            {
                                this.BookAppointment(pPaymentRequired, pPaypalPaymentId, pPaypalPayerId);
                            }
                        });
                    }

                    if (this.AWController.mCurrentQuote.Forms != null)
                    {
                        // Only required, non-null forms are tracked, so optional forms never block
                        // booking.
                        forms = this.AWController.mCurrentQuote.Forms.Where(x => x != null && x.IsRequired).ToList();
                        success = true;
                    }
                    enabledBookAndPay = this.CheckBookAndPayEnabled() && this.AWController.CheckIfAppTermsChecked();
                    enabledBook = this.CheckBookEnabled() && this.AWController.CheckIfAppTermsChecked();

                    laaa(null);
                }
                try
                {
                    runAct();
                }
                catch (System.Exception)
                {

                }
            }
            else
            {
                try
                {
                    if (this.mAppointments.Count > 0)
                    {
                        bool success = false;
                        bool preSuccess = true;
                        if (!IsReschedule())
                        {
                            // The reserve on QueryHandler is started on the UI thread and is not
                            // awaited by the loop below.
                            this.mActivity.RunOnUiThread(async () =>
                            {
                                await this.AWController.QueryHandler.ReserveQuote();
                            });
                        }
                        else
                        {
                            this.mActivity.RunOnUiThread(async () =>
                            {
                                await this.AWController.QueryHandler.ReserveQuote(true);
                            });
                        }

                        for (int i = 0; i < this.mAppointments.Count; i++)
                        {


                            if (!IsReschedule())
                            {
                                // Each appointment is reserved in order, and the loop stops at the
                                // first failure.
                                preSuccess = await this.AWController.ReserveQuote(this.mAppointments[i], true, this.mAppliedCouponId, this.mAppliedPackageId, this.mAppliedPurchasedPackageId, reselectdatetimedelegate: this);
                                if (!preSuccess)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // For reschedules, each reservation runs on the UI thread behind a
                                // loading screen. The loop does not wait for it, and preSuccess is
                                // set to true later.
                                this.mActivity.RunOnUiThread(async () =>
                                {
                                    await QueueDial(null);

                                    this.AWController.QueryHandler.OpenLoadingScreen(Resource.Layout.content_loadinggif_dialog);
                                    success = await this.AWController.ReserveQuote(this.mAppointments[i], true, this.mAppliedCouponId, this.mAppliedPackageId, this.mAppliedPurchasedPackageId, isrescheduling: true, reselectdatetimedelegate: this);
                                    this.AWController.QueryHandler.CloseLoadingScreen();
                                });
                            }
                        }


                        // After a failed reservation with no forms loaded yet, the code fetches a
                        // new quote to get its required forms. It then releases and reserves every
                        // appointment again.
                        if (!preSuccess)
                        {

                            // If forms are already loaded, nothing is retried. Because preSuccess
                            // stays false, no booking happens.
                            if (this.AWController.mQuoteForms == null)
                            {
                                this.AWController.ShowLoadingPB();
                                await ReleaseQuote();
                                for (int i = 0; i < this.mAppointments.Count; i++)
                                {
                                    this.mAppointments[i] = this.CopyFromReturn(this.mAppointments[i], null, 0);
                                }
                                this.AWController.mCurrentQuote = await this.AWController.GetNewQuote();
                                this.AWController.mQuoteForms = this.AWController.mCurrentQuote.Forms.Where(x => x != null && x.IsRequired).ToList();
                                await ReleaseQuote();
                                for (int i = 0; i < this.mAppointments.Count; i++)
                                {
                                    success = await this.AWController.ReserveQuote(this.mAppointments[i], false, this.mAppliedCouponId, this.mAppliedPackageId, this.mAppliedPurchasedPackageId);
                                    if (!success)
                                    {
                                        break;
                                    }
                                }

                                this.AWController.HideLoadingPB();

                            }
                        }
                        else
                        {
                            // With holds in place, the current quote is rebuilt locally from the
                            // appointments instead of being fetched.
                            this.AWController.mCurrentQuote = new BIQuote();
                            if (!IsReschedule())
                            {
                                for (int i = 0; i < this.mAppointments.Count; i++)
                                {
                                    var quoteItem = new BIQuoteItem();
                                    var appttt = (this.mAppointments[i] as APPAppointmentItem);

                                    quoteItem.Price = appttt.ServicePrice;
                                    quoteItem.ProviderName = appttt.ProviderName;
                                    quoteItem.ProviderUid = appttt.ProviderUid;
                                    quoteItem.ServiceName = appttt.ServiceName;
                                    quoteItem.ServiceID = appttt.ServiceId;
                                    quoteItem.PackagePrice = appttt.PackageSessionPrice;
                                    quoteItem.PackageSessionNumber = appttt.PackageSessionNumber;
                                    quoteItem.PackageId = appttt.PackageId;
                                    quoteItem.PurchasedPackageId = appttt.PurchasedPackageId;
                                    quoteItem.Deposit = appttt.Deposit;
                                    // The discount is the sum of all applied coupon discounts on
                                    // the appointment.
                                    quoteItem.Discount = appttt.AppliedCoupons.Sum(a => a.AppliedDiscount);
                                    // This assumes a new BIQuoteItem already contains one service
                                    // entry. The duration is in minutes, for example 10:00 to
                                    // 11:30 gives 90.
                                    quoteItem.TblServiceItem[0].ServiceDuration = (appttt.EndTime - appttt.StartTime).TotalMinutes;

                                    // The check uses the photo paths, but the photo bytes are what
                                    // gets Base64-encoded into the quote.
                                    if (this.mAppointments[i].SpecialRequestPhotosPaths.Count > 0)
                                    {
                                        quoteItem.Photos = this.mAppointments[i].SpecialRequestPhotos.Select(p => Convert.ToBase64String(p)).ToList();
                                    }

                                    var subItem = new BIQuoteItemSub();
                                    subItem.Name = appttt.PracticeName;
                                    // PracticeId is narrowed to int for the quote item.
                                    subItem.PracticeId = (int)appttt.PracticeId;
                                    quoteItem.TblPracticeItem.Add(subItem);

                                    this.AWController.mCurrentQuote.Items.Add(quoteItem);
                                }
                            }
                            else
                            {
                                for (int i = 0; i < this.mAppointments.Count; i++)
                                {
                                    var quoteItem = new BIQuoteItem();
                                    var appttt = (this.mAppointments[i] as APPAppointmentItem);

                                    quoteItem.Price = appttt.ServicePrice;
                                    quoteItem.ProviderName = appttt.ProviderName;
                                    quoteItem.ProviderUid = appttt.ProviderUid;
                                    quoteItem.ServiceName = appttt.ServiceName;
                                    quoteItem.ServiceID = appttt.ServiceId;
                                    quoteItem.PackagePrice = appttt.PackageSessionPrice;
                                    quoteItem.PackageSessionNumber = appttt.PackageSessionNumber;
                                    quoteItem.PackageId = appttt.PackageId;
                                    quoteItem.PurchasedPackageId = appttt.PurchasedPackageId;
                                    quoteItem.Deposit = appttt.Deposit;
                                    quoteItem.Discount = appttt.AppliedCoupons.Sum(a => a.AppliedDiscount);
                                    quoteItem.TblServiceItem[0].ServiceDuration = (appttt.EndTime - appttt.StartTime).TotalMinutes;

                                    if (this.mAppointments[i].SpecialRequestPhotosPaths.Count > 0)
                                    {
                                        quoteItem.Photos = this.mAppointments[i].SpecialRequestPhotos.Select(p => Convert.ToBase64String(p)).ToList();
                                    }

                                    var subItem = new BIQuoteItemSub();
                                    subItem.Name = appttt.PracticeName;
                                    subItem.PracticeId = (int)appttt.PracticeId;
                                    quoteItem.TblPracticeItem.Add(subItem);

                                    this.AWController.mCurrentQuote.Items.Add(quoteItem);
                                }
                                // Reschedule results arrive asynchronously, so booking is allowed
                                // to proceed here regardless.
                                preSuccess = true;
                            }
                        }

                        // Booking starts only once reservation succeeded or the flow is a
                        // reschedule.
                        if (preSuccess)
                        {
                            success = false;
                            preSuccess = true;

                            bookAppointments();
                        }
                    }
                }
                catch (System.Exception ex)
                {

                }

            }
        }

        /// <summary>
        /// Applies add-on additions, changes and removals to the first appointment, in that order.
        /// Each server call finishes and updates the model on the UI thread before the next one
        /// starts.
        /// </summary>
        void UpdateAppointment(List<BIAddOn> added, List<BIAddOn> changed, List<BIAddOn> deleted, ProgressDialog progressDialog)
        {
            var errorMessage = string.Empty;

            async void update(object state)
            {
                ManualResetEventSlim se = new ManualResetEventSlim(false);
                if (added?.Count > 0)
                {
                    // Only mAppointments[0] is ever updated, so this path assumes a single
                    // existing appointment.
                    var addedRet = await WebHandler.Instance.AppendAddOnToAppointment(BookItApp.Auth, this.mAppointments[0].AppointmentId, added);

                    this.mActivity.RunOnUiThread(() =>
                    {
                        if (addedRet != null)
                        {
                            if (addedRet.Success)
                            {
                                var retAppointment = addedRet.Appointments[0];
                                this.mAppointments[0] = this.CopyFromReturn(this.mAppointments[0], retAppointment);
                                if (addedRet.AppointmentQuote != null)
                                {
                                    this.mAppointments[0].ApplyQuoteItem(addedRet.AppointmentQuote);
                                }

                            }
                            else
                            {
                                // A later failing step overwrites errorMessage, so only the last
                                // error is shown. Earlier successful steps stay applied.
                                errorMessage = addedRet.Message;
                            }
                        }
                        else
                        {
                            errorMessage = Labels.common_connectionError;
                        }

                        se.Set();
                        return;
                    });
                    se.Wait();
                }

                if (changed?.Count > 0)
                {

                    var changedRet = await WebHandler.Instance.ChangeAppointmentAddOns(BookItApp.Auth, this.mAppointments[0].AppointmentId, changed);

                    this.mActivity.RunOnUiThread(() =>
                    {
                        if (changedRet != null)
                        {
                            if (changedRet.Success)
                            {
                                var retAppointment = changedRet.Appointments[0];
                                this.mAppointments[0] = this.CopyFromReturn(this.mAppointments[0], retAppointment);
                                if (changedRet.AppointmentQuote != null)
                                {
                                    this.mAppointments[0].ApplyQuoteItem(changedRet.AppointmentQuote);
                                }

                            }
                            else
                            {
                                errorMessage = changedRet.Message;
                            }
                        }
                        else
                        {
                            errorMessage = Labels.common_connectionError;
                        }

                        se.Set();
                        return;
                    });
                    se.Wait();
                }

                if (deleted?.Count > 0)
                {

                    var deletedRet = await WebHandler.Instance.RemoveAddOnFromAppointment(BookItApp.Auth, this.mAppointments[0].AppointmentId, deleted);

                    this.mActivity.RunOnUiThread(() =>
                    {
                        if (deletedRet != null)
                        {
                            if (deletedRet.Success)
                            {
                                var retAppointment = deletedRet.Appointments[0];
                                this.mAppointments[0] = this.CopyFromReturn(this.mAppointments[0], retAppointment);
                                if (deletedRet.AppointmentQuote != null)
                                {
                                    this.mAppointments[0].ApplyQuoteItem(deletedRet.AppointmentQuote);
                                }

                            }
                            else
                            {
                                errorMessage = deletedRet.Message;
                            }
                        }
                        else
                        {
                            errorMessage = Labels.common_connectionError;
                        }

                        se.Set();
                        return;
                    });
                    se.Wait();
                }

                // The dialog is dismissed and the page refreshed whether or not any step failed.
                this.mActivity.RunOnUiThread(() =>
                {
                    progressDialog.Dismiss();
                    this.RefreshPage();
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        this.mActivity.Alert(Labels.common_error, errorMessage, null);
                    }
                    else
                    {
                        this.mActivity.ToastMessage(Messages.appt_update_success, ToastMessageStatus.Success, ToastLength.Short);
                    }
                });
            }

            update(null);
        }

        /// <summary>
        /// pAddOnIndex indexes mAppointments. The completion handler runs on the UI thread after
        /// the reservation and the page redraw.
        /// </summary>
        public void GetTimeSlots(int pAddOnIndex, BIAddOn pItem, Action completionHandler)
        {
            async void laaa(object state)
            {
                await this.AWController.ReserveQuote(this.mAppointments[pAddOnIndex], false, this.mAppliedCouponId, this.mAppliedPackageId, this.mAppliedPurchasedPackageId);
                this.mActivity.RunOnUiThread(() =>
                {
                    this.HideLoading();
                    this.SetupServiceDetails();
                    this.ReloadPricingTable();
                    completionHandler();
                });
            }

            laaa(null);
        }

        void OnFormHeightChanged(SharedCore.Helper.FormValidationItem item, int height)
        {
            this.mActivity.RunOnUiThread(() =>
            {
                this.pbFormsLoader.Visibility = ViewStates.Gone;

                // The reported height gets 50 added and is converted from dp to pixels. For
                // example, 300 at density 2 gives 700.
                var height2 = (int)((height + 50) * this.mActivity.Resources.DisplayMetrics.Density);

                // item.Index must be a valid position in mFormWebViewContainers.
                this.AWController.mFormWebViewContainers[item.Index].LayoutParameters.Height = height2;

                this.View.RequestLayout();
                this.View.Invalidate();
                this.mllFormsContainer.Invalidate();
                this.AWController.mFormWebViewContainers[item.Index].Invalidate();
            });
        }

        void OnFormValidated(SharedCore.Helper.FormValidationItem item, bool isValid)
        {
            this.mActivity.RunOnUiThread(() =>
            {
                // First throws if mQuoteForms has no form with this Index, so validation callbacks
                // must come from tracked forms.
                this.AWController.mQuoteForms.First(r => r.Index == item.Index).IsValid = isValid;
                this.CheckEnableBookButton();
            });
        }

        void OnFormSubmitted(SharedCore.Helper.FormValidationItem item)
        {
            this.mActivity.RunOnUiThread(() =>
            {
                this.AWController.mQuoteForms.First(r => r.Index == item.Index).IsSubmitted = true;
                // The success screen appears only once every tracked form has been submitted.
                if (this.AWController.CheckIfFormsSubmitted())
                {
                    this.ShowSuccessBookScreen();
                }
            });
        }
    }
}
