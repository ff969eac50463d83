/*
 * Sends add-on changes for the first loaded appointment to the web service, keeps the detail page
 * in step with the server's replies, and passes events from embedded form views back into the
 * page. UpdateAppointment makes up to three calls in a fixed order: append, change, then remove.
 * After each call it merges the reply into mAppointments[0] on the UI thread, and at the end it
 * dismisses the dialog and shows either an alert or a success toast. ReserveQuoteAndRedraw
 * reserves a quote for one appointment and redraws the service and pricing views. The form
 * callbacks update per-form state in AWController's lists, looked up by the form item's Index, and
 * drive the book button and the success screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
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
        /// added, changed and deleted may each be null or empty, and such a list skips its web
        /// call, so three empty lists only refresh the page and show the success toast.
        /// progressDialog is dismissed at the end whatever the outcome.
        /// </summary>
        void UpdateAppointment(List<BIAddOn> added, List<BIAddOn> changed, List<BIAddOn> deleted, ProgressDialog progressDialog)
        {
            // Shared by all three steps, and each failure overwrites it: if both the append and
            // the remove fail, only the remove's message is shown. An empty value means success.
            var errorMessage = string.Empty;

            async void update(object state)
            {
                // Lets this flow wait until the UI-thread lambda sets it after merging the reply
                // or recording an error.
                ManualResetEventSlim se = new ManualResetEventSlim(false);
                if (added?.Count > 0)
                {
                    var addedRet = await WebHandler.Instance.AppendAddOnToAppointment(BookItApp.Auth, this.mAppointments[0].AppointmentId, added);

                    this.mActivity.RunOnUiThread(() =>
                    {
                        if (addedRet != null)
                        {
                            if (addedRet.Success)
                            {
                                // Only the first returned appointment is used, and it is merged
                                // into the existing entry instead of replacing it. The quote, when
                                // present, is applied afterwards.
                                var retAppointment = addedRet.Appointments[0];
                                this.mAppointments[0] = this.CopyFromReturn(this.mAppointments[0], retAppointment);
                                if (addedRet.AppointmentQuote != null)
                                {
                                    this.mAppointments[0].ApplyQuoteItem(addedRet.AppointmentQuote);
                                }

                            }
                            else
                            {
                                errorMessage = addedRet.Message;
                            }
                        }
                        else
                        {
                            // A null reply counts as a connection failure rather than a rejection
                            // from the server.
                            errorMessage = Labels.common_connectionError;
                        }

                        se.Set();
                        return;
                    });
                    se.Wait();
                }

                // Runs even when the append step failed, because the steps never stop early.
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

                // Runs once after all steps, so the page is redrawn from the merged
                // mAppointments[0] even when a step failed.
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

            // Called directly, so it runs on the calling thread until its first await, and
            // UpdateAppointment returns without waiting for the requests.
            update(null);
        }

        /// <summary>
        /// pAppointmentIndex indexes mAppointments. The completion handler runs on the UI thread after
        /// the reservation and the page redraw.
        /// </summary>
        public void ReserveQuoteAndRedraw(int pAppointmentIndex, BIAddOn pItem, Action completionHandler)
        {
            async void ReserveAndRedraw(object state)
            {
                // The applied coupon, package and purchased package ids are passed so that the
                // reservation uses the fragment's current selections.
                await this.AWController.ReserveQuote(this.mAppointments[pAppointmentIndex], false, this.mAppliedCouponId, this.mAppliedPackageId, this.mAppliedPurchasedPackageId);
                this.mActivity.RunOnUiThread(() =>
                {
                    // Details and pricing are rebuilt before completionHandler runs, so the
                    // handler sees the updated views.
                    this.HideLoading();
                    this.SetupServiceDetails();
                    this.ReloadPricingTable();
                    completionHandler();
                });
            }

            ReserveAndRedraw(null);
        }

        void OnFormHeightChanged(SharedCore.Helper.FormValidationItem item, int height)
        {
            this.mActivity.RunOnUiThread(() =>
            {
                this.pbFormsLoader.Visibility = ViewStates.Gone;

                // Adds 50 to the reported height and scales it by screen density to get pixels.
                // For example, height 300 at density 2.0 gives (300 + 50) * 2.0 = 700, and the
                // cast drops any fraction.
                var height2 = (int)((height + 50) * this.mActivity.Resources.DisplayMetrics.Density);

                // item.Index selects the container, so it must be a valid index into
                // mFormWebViewContainers.
                this.AWController.mFormWebViewContainers[item.Index].LayoutParameters.Height = height2;

                // Layout is requested on the whole page and the affected views are invalidated, so
                // the new height takes effect.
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
                // First throws InvalidOperationException if no quote form has this Index. The book
                // button is rechecked after every change in validity.
                this.AWController.mQuoteForms.First(r => r.Index == item.Index).IsValid = isValid;
                this.CheckEnableBookButton();
            });
        }

        void OnFormSubmitted(SharedCore.Helper.FormValidationItem item)
        {
            this.mActivity.RunOnUiThread(() =>
            {
                this.AWController.mQuoteForms.First(r => r.Index == item.Index).IsSubmitted = true;
                // The success screen appears only once the controller reports the forms as
                // submitted; submissions before that only record their flag.
                if (this.AWController.CheckIfFormsSubmitted())
                {
                    this.ShowSuccessBookScreen();
                }
            });
        }
    }
}
