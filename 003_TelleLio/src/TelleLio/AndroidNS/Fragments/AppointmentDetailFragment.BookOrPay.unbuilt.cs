/*
 * Holds the booking, payment and package-redemption handlers of the appointment detail screen in
 * the booking wizard. BookOrPayAppointment asks the wizard for an email, then works on a
 * thread-pool thread: it uploads form documents, reserves or updates each appointment in
 * mAppointments, and pays where required. It then passes the collected booking and payment errors
 * to ContinueBookingResults on the UI thread. The package handlers apply or remove a package on
 * each appointment's pricing details and re-reserve its quote in the background, then refresh the
 * package view, book buttons and forms through RunOnUiThread.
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
using System.IO;
using Android.Graphics;
using Android.Provider;
using Android.Text;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.Subclasses;
using BookItCore;
using BIPackage = TelleLio.Models.Models.BIPackage;
using BIPackageServices = TelleLio.Models.Models.BIPackageService;
using BIQuote = TelleLio.Models.Models.BIQuote;
using BIService = TelleLio.Models.Models.BIService;
using BIServiceDiscount = TelleLio.Models.Models.BIServiceDiscount;
using Android.Util;
using Java.IO;
using Debug = System.Diagnostics.Debug;
using Uri = Android.Net.Uri;
using views = BookItCore.AppLocalization;
using Message = Android.OS.Message;
using Path = Android.Graphics.Path;

namespace TelleLio.AndroidNS.fragments
{
    public partial class AppointmentDetailFragment
    {
        /// <summary>
        /// The method is async void, so callers cannot await it or catch exceptions from its work.
        /// </summary>
        public async void BookOrPayAppointment(bool pPaymentRequired)
        {
            // Both book buttons show loading while the payment method is settled; BookAndPay hides
            // it again just before the email prompt.
            mBookAndPayBtn.ShowLoading();
            mBookBtn.ShowLoading();

            // Neither id is assigned in this method, so every UpdateFields call below sends the
            // Book action and PayForAppointment receives null PayPal ids.
            string pPaypalPaymentId = null, pPaypalPayerId = null;

            if (pPaymentRequired)
            {
                // Only when payment is needed and nothing has been chosen yet: a company with
                // PayPal enabled gets payment method type 2 with an empty card id selected.
                if (mPaymentSelected == null)
                {
                    if (CurrentCompany.IsPayPalEnabled)
                    {
                        SelectPaymentMethod(new APPPaymentMethod {Type = 2, CardId = ""});
                    }
                }
            }

            // Both maps are keyed by local appointment id, filled on the worker thread, and read
            // once on the UI thread after the loop.
            Dictionary<long, string> bookingErrors = new Dictionary<long, string>();
            Dictionary<long, string> paymentErrors = new Dictionary<long, string>();

            BookAndPay();

            // The local functions share the method's variables; BookAndPay clears the loading
            // state and hands FinishBookingAsync to the wizard's email prompt as its callback.
            void BookAndPay()
            {
                 mBookAndPayBtn.HideLoading();
                 mBookBtn.HideLoading();
                 AWController.PromptEmailForAction(FinishBookingAsync, true);
            }
            
            // Shows the wizard's progress bar and disables both book buttons, then moves all
            // server calls to a thread-pool thread.
            void FinishBookingAsync(bool success)
            {
                var ebEnabled = mBookAndPayBtn.Enabled;
                var bEnabled = mBookBtn.Enabled;
                AWController.ShowLoadingPB();
                mBookAndPayBtn.DisableButton();
                mBookBtn.DisableButton();

                // ToList takes a copy of the wizard's form list on the UI thread, so the worker
                // uses a fixed set even if mQuoteForms changes later.
                var forms = AWController.mQuoteForms != null
                    ? AWController.mQuoteForms.ToList()
                    : new List<FormValidationItem>();

                ThreadPool.QueueUserWorkItem(async delegate
                {
                    // Passed to UploadComboDocuments; the loop below reads it by service id to
                    // decide how each appointment is booked.
                    var fileIds = new Dictionary<long, List<byte[]>>();

                    // check to see if there are any docs to upload
                    if (forms.Count > 0)
                    {
                        // A client id of 0 on the first appointment is replaced from the user
                        // information call before uploading; a null or failed reply leaves it at
                        // 0.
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

                        // A failed upload ends the whole run: no appointment is reserved, the
                        // loading state is cleared, the info section is shown again, and
                        // ContinueBookingResults is not reached.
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

                    // Appointments are handled one at a time in list order, and each one's
                    // reservation and payment are awaited before the next starts.
                    foreach (var appt in mAppointments)
                    {
                        long? eventId = null;
                        BIAppointmentReturn ret = null;

                        // An appointment that needs documents (dates during it, or a document
                        // field) but whose service has no uploaded files gets no server call. It
                        // may get a calendar event, but it is added neither to apptIdsBooked nor
                        // to either error map.
                        if ((appt.DatesDuringAppt.Count > 0
                             || appt.AppointmentDocuments.Count(x =>
                                 x.AppointmentField?.FieldType == (long) AppointmentFieldType.Document) > 0)
                            && !fileIds.ContainsKey(appt.ServiceId))
                        {
                            if (addCalendarEvent) eventId = await HandleAddToCalendar(appt);
                            continue;
                        }

                        // When its service has uploaded files and the appointment is new, the
                        // documents are attached and the appointment goes through UpdateFields
                        // instead of ReserveAppointment.
                        if (fileIds.ContainsKey(appt.ServiceId) && appt.AppointmentId == 0)
                        {
                            appt.AppointmentDocumentItems =
                                CreateAppointmentDocuments(fileIds[appt.ServiceId]);

                            if (AWController != null)
                            {
                                appt.ClientId = eventId ?? appt.ClientId;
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
                                }).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            // A new appointment (local id 0) is reserved with its time, provider,
                            // service, location, client, room, block and class fields. An existing
                            // one is updated through UpdateFields only while AWController is set;
                            // otherwise ret stays null.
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

                        // A null ret (no reply, or no call made) marks the local record as updated
                        // under its ApiCustomId, or under 0 when that is null. A reply with
                        // Success false stores its message in bookingErrors.
                        if (ret != null)
                        {
                            if (ret.Success)
                            {
                                // A new appointment adds its local id 0 here, not the id the
                                // server returned.
                                apptIdsBooked.Add(appt.AppointmentId);

                                if (pPaymentRequired)
                                {
                                    // only bill against the primary; a new appointment (local id
                                    // 0) is the primary of its own reservation
                                    if (appt.AppointmentId == 0 || ret.Appointments.First().AppointmentId == appt.AppointmentId)
                                    {
                                        // The method type and card id come from mPaymentSelected,
                                        // and IsDepositBeingPaid on the returned appointment
                                        // decides whether only a deposit is charged.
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
                                                // A payment error reads "Service - message", e.g.
                                                // "Haircut - Card declined", and is keyed by the
                                                // local id just as the booking errors are.
                                                paymentErrors[appt.AppointmentId] =
                                                    string.Format("{0} - {1}", appt.ServiceName, payRet.Message);
                                            }
                                            else
                                            {
                                                // After a paid booking, a container appointment
                                                // cached under ContainerId is removed, and the
                                                // returned appointment replaces its cached schedule
                                                // item.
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
                                            // A null payment reply is recorded as a connection
                                            // error for that service.
                                            paymentErrors[appt.AppointmentId] =
                                                string.Format("{0} - {1}", appt.ServiceName,
                                                    Labels.common_connectionError);
                                        }
                                    }
                                }

                                // The container removal is repeated for every successful booking,
                                // paid or not, and only when FindById finds the record.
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

                                // With calendar events on, the event id from HandleAddToCalendar
                                // is stored in appt.ClientId, and a null result sets it to 0.
                                if (addCalendarEvent) appt.ClientId = await HandleAddToCalendar(appt) ?? 0;
                            }
                            else
                            {
                                // Booking errors use the server message alone, without the service
                                // name that payment errors carry. New appointments share the local
                                // id 0, so a later error of one replaces the earlier.
                                bookingErrors[appt.AppointmentId] = ret.Message;
                            }
                        }
                        else
                        {
                            MyDataContext.MarkRecordAsUpdated(Auth.AccountId, appt.ApiCustomId ?? 0,
                                ItemType.AppointmentMixed);
                        }
                    }

                    // Runs once, after all appointments are done. It also clears mBtnPay's loading
                    // state and passes both error maps to ContinueBookingResults; the maps are
                    // empty when no booking or payment failed.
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

        #region Redeem & Paypal
        /// <summary>
        /// Applies a package to each appointment that can take it, then re-reserves that
        /// appointment's quote with the applied coupon and package ids. When a redeemable package
        /// is waiting to continue, it instead opens RedeemPackageFragment over the content frame
        /// and returns without changing any appointment.
        /// </summary>
        void btnUsePackage_Click(LoadingButton pButton, ThemeTextView pLabel, APPUserPackages pRedeemSpecificPackage)
        {
            APPAppointmentItem pAppt = null;
            bool pAnimate = true;

            if (mRedeemablePackage != null && mPackageContinue)
            {
                // The fragment is added with a back-stack entry, so the back key returns to this
                // fragment.
                this.ParentFragmentManager
                .BeginTransaction()
                .Add(Resource.Id.content_frame, new fragments.RedeemPackageFragment(this, mRedeemablePackage))
                .AddToBackStack(null)
                .Commit();

                return;
            }

            // Redeem specific package, used when more than 1 package used for rebooking etc..
            if (pRedeemSpecificPackage != null)
            {
                //Here we grab the specific package from the list in mWeOwnQuote by filtering with the purchased ID
                //For each one that meets the purchaseID We apply it to the appointments
                var package = mWeOwnQuote.RedeemablePackages.FirstOrDefault(x =>
                    x.PackagePurchaseId == pRedeemSpecificPackage.PackagePurchaseId);

                // A purchase id that is not among the quote's redeemable packages shows the
                // cannot-redeem alert once and changes nothing.
                if (package != null)
                {
                    mAppliedPackageId = package.PackageId;
                    mAppliedPurchasedPackageId = package.PackagePurchaseId;
                    // The change is shown without animation when Common.PackagesContinue is set.
                    pAnimate = !Common.PackagesContinue;
                    
                    for (int i = 0; i < mAppointments.Count; i++)
                    {
                        // A per-iteration copy is needed because the queued callbacks run after
                        // the loop has moved on; a lambda that captured i would see its later
                        // value, often mAppointments.Count.
                        var apptIndex = i;
                        pAppt = mAppointments[apptIndex];

                        #region UIAppointmentItem
                        // An appointment qualifies when its own pricing details list a redeemable
                        // package with the same service and start time. The chosen package's ids
                        // are then written onto those pricing details.
                        var usePackage = pAppt.PricingDetails.RedeemablePackages.FirstOrDefault(x =>
                                             x.ServiceId == pAppt.ServiceId && x.TimeFrom == pAppt.TimeFrom) != null;
                        if (usePackage)
                        {
                            pAppt.PricingDetails.AppliedPackageId = package.PackageId;
                            pAppt.PricingDetails.AppliedPurchasePackageId = package.PackagePurchaseId;
                        }
                        else
                        {
                            // An appointment that does not qualify shows the alert and is skipped,
                            // and the rest go on: with three appointments and one unfit, the alert
                            // shows once and two quotes are re-reserved.
                            mActivity.RunOnUiThread(() =>
                            {
                                ActivityExtensions.Alert(mActivity, views.Labels.package_cannotRedeem, views.Messages.package_redeem_unavailableForApptDate);
                                pButton.HideLoading();
                            });

                            continue;
                        }

                        #endregion UIAppointmentItem

                        // Each qualifying appointment re-reserves in its own thread-pool item, so
                        // with several appointments the calls may finish in any order. Each
                        // completion refreshes the button, label and forms for its own
                        // appointment.
                        ThreadPool.QueueUserWorkItem(async state =>
                        {
                            await AWController.ReserveQuote(mAppointments[apptIndex], false, mAppliedCouponId,
                                mAppliedPackageId, mAppliedPurchasedPackageId);

                            mActivity.RunOnUiThread(() =>
                            {
                                pButton.HideLoading();
                                ShowRedeemPackageChanges(pButton, pLabel, mAppointments[apptIndex], pAnimate);

                                ToggleBookButtons();
                                SetFormsList(mAppointments[apptIndex]);
                            });
                        });
                    }
                }
                else
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        ActivityExtensions.Alert(mActivity, views.Labels.package_cannotRedeem, views.Messages.package_redeem_unavailableForApptDate);
                        pButton.HideLoading();
                    });
                }
            }

            // field checks for normal service calls
            else
            {
                // Without a specific package, the quote's first redeemable package is applied to
                // every qualifying appointment; with an empty list, both applied ids become null.
                mAppliedPackageId = mWeOwnQuote.RedeemablePackages.FirstOrDefault()?.PackageId;
                mAppliedPurchasedPackageId = mWeOwnQuote.RedeemablePackages.FirstOrDefault()?.PackagePurchaseId;

                for (int i = 0; i < mAppointments.Count; i++)
                {
                    var apptIndex = i;
                    pAppt = mAppointments[apptIndex];

                    #region UIAppointmentItem
                    var package = mWeOwnQuote.RedeemablePackages.FirstOrDefault();

                    var usePackage = pAppt.PricingDetails.RedeemablePackages.FirstOrDefault(x =>
                                         x.ServiceId == pAppt.ServiceId && x.TimeFrom == pAppt.TimeFrom) != null;
                    if (usePackage)
                    {
                        pAppt.PricingDetails.AppliedPackageId = package.PackageId;
                        pAppt.PricingDetails.AppliedPurchasePackageId = package.PackagePurchaseId;
                    }
                    else
                    {
                        mActivity.RunOnUiThread(() =>
                        {
                            ActivityExtensions.Alert(mActivity, views.Labels.package_cannotRedeem, views.Messages.package_redeem_unavailableForApptDate);
                            pButton.HideLoading();
                        });

                        continue;
                    }
                    #endregion UIAppointmentItem

                    ThreadPool.QueueUserWorkItem(async state =>
                    {
                        // Refreshes the customer's packages before the quote is re-reserved.
                        await DataHelper.GetMyPackages(BookItApp.Auth);

                        await AWController.ReserveQuote(mAppointments[apptIndex], false, mAppliedCouponId, mAppliedPackageId, mAppliedPurchasedPackageId);

                        mActivity.RunOnUiThread(() =>
                        {
                            pButton.HideLoading();
                            ShowRedeemPackageChanges(pButton, pLabel, mAppointments[apptIndex], pAnimate);
                            ToggleBookButtons();
                            SetFormsList(mAppointments[apptIndex]);
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Removes the package from every appointment and re-reserves each quote with
        /// mAppliedPackageId cleared; a set continue flag is reset first.
        /// </summary>
        void btnUnusePackage_Click(LoadingButton pButton, ThemeTextView pLabel, APPUserPackages pPackage)
        {
            if (mRedeemablePackage != null && mPackageContinue)
            {
                mPackageContinue = false;
            }

            // The label switches back to the remaining-count text before the background calls
            // start.
            pLabel.Text = Services.Resources.Labels.package_remaining;
            mAppliedPackageId = null;

            for (int i = 0; i < mAppointments.Count; i++)
            {
                var apptIndex = i;
                
                APPAppointmentItem pAppt = mAppointments[apptIndex];
                pAppt.RemovePackage();

                // Each appointment's callback hides the button's loading and shows the success
                // toast, so two appointments show the toast twice.
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    await AWController.ReserveQuote(mAppointments[apptIndex], false, mAppliedCouponId, mAppliedPackageId, mAppliedPurchasedPackageId);

                    mActivity.RunOnUiThread(() =>
                    {
                        pButton.HideLoading();
                        ActivityExtensions.ToastMessage(mActivity, views.Messages.package_unredeem_success, ToastMessageStatus.Info);
                        
                        ShowUnredeemPackageChanges(pButton, pLabel, mAppointments[apptIndex], true);
                        SetFormsList(mAppointments[apptIndex]);
                    });
                });
            }
        }
        #endregion Redeem & Paypal

        #region Show Service Details

        /// <summary>
        /// Finds the appointment whose Id equals item.Id, then the service view with the same
        /// service, start time and employee. First throws when either one is missing.
        /// </summary>
        private void ShowServiceDetailView(SelectListItem item)
        {
            var appt = mAppointments.First(x => x.Id == item.Id);
            var serviceDetailView = serviceViews.First(x =>
                x.mAppointment.ServiceId == appt.ServiceId && x.mAppointment.TimeFrom == appt.TimeFrom &&
                x.mAppointment.Staff?.EmployeeId == appt.Staff.EmployeeId);

            ThreadPool.QueueUserWorkItem(async state =>
            {
                // call API for current package data
                List<APPUserPackages> sPackages = await DataHelper.DownloadMyPackages(BookItApp.Auth);
                // Current packages are downloaded, and the one whose PackagePurchaseId equals
                // item.Id, if any, is passed to ShowPackages. Otherwise the quote's packages are
                // shown without a specific one. Old packages are removed before and the view is
                // toggled after, both on the UI thread.
                var userPackage = sPackages.Where(x => x.PackagePurchaseId == item.Id).FirstOrDefault();
                mActivity.RunOnUiThread(() =>
                {
                    serviceDetailView.RemovePackages();
                    if (userPackage != null)
                    {
                        serviceDetailView.ShowPackages(mWeOwnQuote, appt, userPackage);
                    }
                    else
                    {
                        serviceDetailView.ShowPackages(mWeOwnQuote, appt);
                    }

                    serviceDetailView.ToggleShowHide();
                });
            });
        }

        #endregion Show Service Details

        #region Paypal

        /// <summary>
        /// After a PayPal success, books through the btnBook found inside the serviceView of the
        /// root view.
        /// </summary>
        public void OnPayPalResultSuccess()
        {
            var pView = View.RootView.FindViewById<LinearLayout>(Resource.Id.serviceView);
            var pButton = pView.FindViewById<LoadingButton>(Resource.Id.btnBook);
            
            DoBookAppointment(pButton);
        }

        #endregion Paypal
    }
}
