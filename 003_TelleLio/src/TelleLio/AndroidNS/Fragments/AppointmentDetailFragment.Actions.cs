/*
 * Handles the user's actions on an appointment's detail screen: the chat tab badge, switching
 * between details and chat, approving or rejecting changes made by the business, booking again,
 * paying (with an optional tip first), rescheduling and cancelling. Most server actions follow one
 * shape: show loading on the button, run the web call on a thread-pool thread, then return to the
 * UI thread to hide the loading and either apply the returned appointment or show an alert.
 * Successful results are copied into mAppointments[0] and written to the cached schedule list
 * through Data.UpdateClientAppointmentFromCache. The page is then refreshed, or the host finishes
 * with the appointment as JSON under "data". Payment and charged cancellation read
 * mPaymentSelected, whose Type chooses between the direct call and the PayPal flow.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels;
using TelleLio.Models.RequestModels.Impl;
using BookItCore;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Tabs;
using Microsoft.AspNet.SignalR.Client.Http;
using Newtonsoft.Json;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using SharedCore.WebServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Uri = Android.Net.Uri;

namespace TelleLio.AndroidNS.fragments
{
    public partial class AppointmentDetailFragment : AWFragment, IRedeemableAppointmentDelegate, IPayPalResultDelegate, SharedCore.WebServices.WebServiceUploadCallbacks, IAppointmentReselectDateTimeDelegate
    {
        /// <summary>
        /// Builds the chat tab's custom view: a RelativeLayout holding the "chat" label and a 15 dp
        /// oval badge in the theme's primary color, pinned to the top and pushed 40 dp in from the
        /// left edge. The badge shows the count, "+" above 99, and is hidden at 0. SelectChatTab
        /// calls this with the default 0 to clear the badge.
        /// </summary>
        public void SetChatTabIconView(Context pContext, long pBadgeNumber = 0)
        {
            ThemeTextView lLabel = new ThemeTextView(pContext);
            lLabel.Text = AppLocalization.Labels.common_chat;
            lLabel.Type = LabelType.SubtitleText;
            lLabel.SetTextColor(Color.Black);
            LinearLayout.LayoutParams parentLP = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            RelativeLayout.LayoutParams labelLP = new RelativeLayout.LayoutParams
                (RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            RelativeLayout.LayoutParams lBadgeLP = new RelativeLayout.LayoutParams
                ((int)StaticHelper.ConvertDpToPixels(15, pContext), (int)StaticHelper.ConvertDpToPixels(15, pContext));
            lBadgeLP.AddRule(LayoutRules.AlignParentTop);
            // Measure(0, 0) passes UNSPECIFIED measure specs, so the label is sized to its own
            // text before it is placed in the layout.
            lLabel.Measure(0, 0);

            lLabel.Gravity = GravityFlags.Center;

            lLabel.TextAlignment = TextAlignment.Center;

            lBadgeLP.LeftMargin = (int)StaticHelper.ConvertDpToPixels(40, pContext);

            ThemeTextView lBadgeCount = new ThemeTextView(pContext);
            GradientDrawable lGradientDrawable = new GradientDrawable();
            lGradientDrawable.SetColor((int)BookItApp.Theme.PrimaryColor);
            lGradientDrawable.SetShape(ShapeType.Oval);
            lBadgeCount.Background = lGradientDrawable;

            lBadgeCount.SetTextColor(BookItApp.Theme.PrimaryTextColor);
            lBadgeCount.Type = LabelType.SubtitleText;
            // The 8 dp size is turned into pixels and set in Px units, so the badge text scales
            // with screen density but not with the user's font-size setting.
            lBadgeCount.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(8, pContext));
            lBadgeCount.Gravity = GravityFlags.Center;
            lBadgeCount.ClipToOutline = false;

            // Worked values: 5 shows "5", 99 shows "99", 150 shows "+". This keeps the text inside
            // the 15 dp circle.
            if (pBadgeNumber > 99)
            {
                lBadgeCount.Text = "+";
            }
            else
            {
                lBadgeCount.Text = pBadgeNumber.ToString();
            }

            lBadgeCount.TextAlignment = TextAlignment.Center;

            RelativeLayout lParent = new RelativeLayout(pContext);
            // With clipping turned off, a badge that runs past the parent's bounds is still drawn
            // instead of being cut off.
            lParent.SetClipChildren(false);
            lParent.LayoutParameters = parentLP;
            lLabel.LayoutParameters = labelLP;
            lBadgeCount.LayoutParameters = lBadgeLP;

            lParent.AddView(lLabel);
            lParent.AddView(lBadgeCount);

            // Gone rather than Invisible, so a zero badge takes no space and the tab shows only
            // the label.
            if (pBadgeNumber == 0)
            {
                lBadgeCount.Visibility = ViewStates.Gone;
            }

            // The tab's old custom view is cleared first, then the new parent is set. Each call
            // fully replaces the badge layout built on the previous call.
            this.mtlControlTabs.GetTabAt((int)DetailsSegmentControlIndex.Chat).SetCustomView(null);
            this.mtlControlTabs.GetTabAt((int)DetailsSegmentControlIndex.Chat).SetCustomView(lParent);
        }

        /// <summary>
        /// Only a tap on the payment row opens the card chooser. The row is found by comparing the
        /// item id with PricingAdapter.mPaymentCellIdentifier, and the current company must have
        /// card payment enabled. Taps on any other row are ignored.
        /// </summary>
        private void ClickedPricingList(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (e.Id == PricingAdapter.mPaymentCellIdentifier && BookItApp.CurrentCompany.IsCardPaymentEnabled)
            {
                e.View.ShowSelectedView(false);
                ChoosePaymentCard();
            }
        }
        /// <summary>
        /// mProgressDialog ends up holding the dialog returned by GetLoadingDialog. HideLoading
        /// dismisses that instance, so ShowLoading must run before HideLoading.
        /// </summary>
        public void ShowLoading()
        {
            mProgressDialog = new ProgressDialog(this.mActivity);
            mProgressDialog = mActivity.GetLoadingDialog();
        }

        public void HideLoading()
        {
            mProgressDialog.Dismiss();
        }
        /// <summary>
        /// Tab 0 shows the details list and the action buttons and hides the chat frame. Tab 1
        /// hands off to SelectChatTab. On either tab, the first appointment's last-read value is
        /// then set to 0.
        /// </summary>
        private void ToggleDetailsSegmentControl(object sender, TabLayout.TabSelectedEventArgs e)
        {
            if (e.Tab.Position == 0)
            {
                mllListView.Visibility = ViewStates.Visible;
                mChatFrame.Visibility = ViewStates.Gone;
                mllButtonsContainer.Visibility = Android.Views.ViewStates.Visible;

            }
            else if (e.Tab.Position == 1)
            {
                SelectChatTab();
            }
            Data.UpdateLastReadFor(mAppointments[0].AppointmentId, 0);
        }

        /// <summary>
        /// Switches to chat, rebuilds the tab icon with no badge, and sets the unread count to 0
        /// both in the cached chat counts and on the in-memory appointment. The cache and the model
        /// then agree that nothing is unread.
        /// </summary>
        private void SelectChatTab()
        {
            mllListView.Visibility = ViewStates.Gone;
            mChatFrame.Visibility = ViewStates.Visible;
            mllButtonsContainer.Visibility = ViewStates.Gone;

            this.SetChatTabIconView(mActivity);

            Data.UpdateCachedChatCount(BookItApp.Auth, ScheduleItemType.Appointment, mAppointments[0].AppointmentId, 0);

            mAppointments[0].UnreadChatCount = 0;
        }

        /// <summary>
        /// Asks for confirmation first; "no" runs an empty action. The request carries only the
        /// appointment id. A null return is a connection error, and an unsuccessful return shows
        /// the server's message.
        /// </summary>
        private void RejectAdminChanges(object sender, EventArgs e)
        {
            mActivity.Alert(AppLocalization.Labels.common_areYouSure, AppLocalization.Messages.appt_reject_confirm,
                    AppLocalization.Labels.common_no, AppLocalization.Labels.common_yes, () => { }, () =>
                    {
                        AppointmentUpdateRequest request = new AppointmentUpdateRequest();
                        request.AppointmentId = mAppointments.First().AppointmentId;
                        mBtnReject.ShowLoading();

                        // The web call runs on a pool thread. All view work is sent back through
                        // RunOnUiThread, because Android views may only be touched from the main
                        // thread.
                        ThreadPool.QueueUserWorkItem(async (state) =>
                        {
                            BIAppointmentReturn ret = await WebHandler.Instance.RejectAppointment(BookItApp.Auth, request);

                            mActivity.RunOnUiThread(() =>
                            {
                                mBtnReject.HideLoading();

                                if (ret != null)
                                {
                                    if (ret.Success)
                                    {
                                        mActivity.Alert(AppLocalization.Labels.appt_rejected, AppLocalization.Messages.appt_rejectedByClient_success,
                                            () =>
                                            {
                                                // The returned appointment is applied only when the
                                                // user dismisses the success alert. Until then, the
                                                // screen and the cache keep the pre-reject state.
                                                // The first returned appointment is merged into the
                                                // local one, and the first quote item is laid over
                                                // it when a quote came back.
                                                mAppointments[0] = CopyFromReturn(mAppointments[0], ret.Appointments[0]);
                                                if (ret.Appointments[0].Quote != null)
                                                {
                                                    mAppointments[0].ApplyQuoteItem(ret.Appointments[0].Quote.Items.First());
                                                }
                                                APPScheduleListItem item = new APPScheduleListItem(mAppointments[0], ScheduleItemType.Appointment);
                                                Data.UpdateClientAppointmentFromCache(BookItApp.Auth, item);

                                                RefreshPage();
                                            });
                                    }
                                    else
                                    {
                                        mActivity.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
                                    }
                                }
                                else
                                {
                                    mActivity.Alert(AppLocalization.Labels.common_connectionError,
                                        AppLocalization.Messages.common_pleaseTryAgainLater);
                                }
                            });
                        });

                    });
        }
        /// <summary>
        /// Unlike reject, approve sends the request at once with no confirmation. On success the
        /// result is applied immediately, a toast is shown and the page is refreshed.
        /// </summary>
        private void ApproveAdminChanges(object sender, EventArgs e)
        {
            AppointmentUpdateRequest request = new AppointmentUpdateRequest();
            request.AppointmentId = mAppointments.First().AppointmentId;
            mBtnApprove.ShowLoading();

            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                BIAppointmentReturn ret = await WebHandler.Instance.ApproveAppointment(BookItApp.Auth, request);

                mActivity.RunOnUiThread(() =>
                {
                    mBtnApprove.HideLoading();

                    if (ret != null)
                    {
                        if (ret.Success)
                        {
                            mAppointments[0] = CopyFromReturn(mAppointments[0], ret.Appointments[0]);
                            if (ret.Appointments[0].Quote != null)
                            {
                                mAppointments[0].ApplyQuoteItem(ret.Appointments[0].Quote.Items.First());
                            }
                            APPScheduleListItem item = new APPScheduleListItem(mAppointments[0], ScheduleItemType.Appointment);
                            Data.UpdateClientAppointmentFromCache(BookItApp.Auth, item);

                            mActivity.ToastMessage(AppLocalization.Messages.appt_approvedByClient_success, ToastMessageStatus.Success);

                            RefreshPage();
                        }
                        else
                        {
                            mActivity.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
                        }
                    }
                    else
                    {
                        mActivity.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
                    }
                });
            });
        }

        /// <summary>
        /// Fetches the service again by the appointment's ServiceId. It then opens the booking
        /// wizard with a new appointment already filled in with the same service, location and
        /// staff. The category, service, location and staff pages are skipped, so the user
        /// continues from the remaining steps. On a null or failed reply the loading just stops and
        /// no alert is shown.
        /// </summary>
        private void BookAgain(object sender, EventArgs e)
        {
            mBtnBookAgain.ShowLoading();

            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                BIServiceReturn serviceRet = await WebHandler.Instance.GetService(BookItApp.Auth, mAppointments.First().ServiceId);
                mActivity.RunOnUiThread(() =>
                {
                    mBtnBookAgain.HideLoading();
                    if (serviceRet != null && serviceRet.Success)
                    {
                        // Only the first service in the reply is used, both for the new
                        // appointment and for the bundle's preselected service and category.
                        APPAppointmentItem lPreloadedAppointment = new APPAppointmentItem(serviceRet.Services[0]);
                        lPreloadedAppointment.StoreLocation = mAppointments.First().StoreLocation;
                        lPreloadedAppointment.Staff = mAppointments.First().Staff;

                        WizardBundle lBundle = new WizardBundle();
                        lBundle.State = AWStates.CreateServiceAppointment;
                        lBundle.PreSelectedService = serviceRet.Services[0];
                        lBundle.CategoryId = serviceRet.Services[0].ServiceCategoryId;
                        lBundle.PreSelectedAppointment = lPreloadedAppointment;
                        lBundle.SkipPages = new List<Type>();
                        lBundle.SkipPages.Add(typeof(CategoriesFragment));
                        lBundle.SkipPages.Add(typeof(ServicesFragment));
                        lBundle.SkipPages.Add(typeof(AWLocationFragment));
                        lBundle.SkipPages.Add(typeof(AWStaffFragment));

                        AWHelper.OpenWizard(mActivity, lBundle);
                    }
                });
            });
        }

        /// <summary>
        /// With no payment method chosen, the user is alerted and then sent to the card chooser. If
        /// a method is chosen and no tip is set yet, the user is offered a tip first. "Maybe later"
        /// goes straight to PromptPayment. "Add tip" opens the rating screen in tip-only mode. A
        /// tip that is already non-zero skips the offer.
        /// </summary>
        private void TryPayForAppointment(object sender, EventArgs e)
        {
            if (mPaymentSelected == null)
            {
                mActivity.Alert(AppLocalization.Labels.common_paymentRequired, AppLocalization.Messages.common_paymentRequired_prompt, () =>
                {
                    ChoosePaymentCard();
                });
            }
            else
            {
                if (mAppointments[0].PricingDetails.Tip == 0)
                {
                    string lDescription = string.Format(AppLocalization.Messages.appt_tip_before_pay_prompt, this.mAppointments[0].Staff.FirstName);
                    mActivity.Alert(AppLocalization.Labels.appt_addTip, lDescription,
                        AppLocalization.Labels.common_maybe_later, AppLocalization.Labels.appt_addTip, () =>
                        {
                            PromptPayment();
                        },
                        () =>
                        {
                            string lServiceName = mAppointments.First().ServiceName;
                            string lStoreName = mAppointments.First().StoreLocation.LocationName;
                            decimal lSubTotal = mAppointments.First().PricingDetails.SubTotal;
                            string lStaffFirstName = mAppointments.First().Staff.FirstName;
                            DateTime lDateOfAppointment = mAppointments.First().AppointmentDate;
                            var lShortDescriptionOfAppointment = string.Format(AppLocalization.Messages.appt_review_description, lStaffFirstName, lServiceName, lStoreName);

                            // Request code 4 marks this tip-only launch. With sendBackResult set
                            // to true, the rating screen is asked to return a result.
                            Intent lIntent = new Intent(mActivity, typeof(RateAppointmentActivity));
                            lIntent.PutExtra("appointmentId", mAppointments.First().AppointmentId);
                            lIntent.PutExtra("message", lShortDescriptionOfAppointment);
                            lIntent.PutExtra("apptStaffName", lStaffFirstName);
                            // The DateTime is passed as its Ticks count, a long that Intent extras
                            // can carry.
                            lIntent.PutExtra("apptDate", lDateOfAppointment.Ticks);
                            // A card id is added only for a Type 1 method. For other types the tip
                            // screen gets no card.
                            if (mPaymentSelected != null && mPaymentSelected.Type == 1)
                            {
                                lIntent.PutExtra("apptPayCardId", mPaymentSelected.CardId);
                            }
                            // The subtotal, not the total, is the base the tip is offered against.
                            // It is sent as a decimal string, for example "45.50".
                            lIntent.PutExtra("apptTotalForTip", lSubTotal.ToString());
                            lIntent.PutExtra("skipTip", false);
                            lIntent.PutExtra("showTipOnly", true);
                            lIntent.PutExtra("sendBackResult", true);
                            StartActivityForResult(lIntent, 4);
                        });
                }
                else
                {
                    PromptPayment();
                }
            }
        }

        /// <summary>
        /// The amount shown is mPaymentToBePaid, or the deposit when IsDepositBeingPaid is true.
        /// Example: 80 due with a 20 deposit being paid prompts for 20. If the amount is 0 or less,
        /// no prompt is shown and nothing is charged. On confirm, Type 1 pays directly. Any other
        /// type stores the appointments in mAppointmentsPendingPaypalPayments and starts PayPal
        /// with false; TryCancelAppointment passes true.
        /// </summary>
        private void PromptPayment()
        {
            decimal lFinalPrice = mPaymentToBePaid;
            if (IsDepositBeingPaid(mAppointments[0]))
            {
                lFinalPrice = mAppointments[0].PricingDetails.Deposit;
            }
            string lString = lFinalPrice.GetCurrency();
            if (lFinalPrice > 0)
            {
                string lMessage = string.Format(AppLocalization.Messages.appt_pay_paymentPrompt, lString);

                mActivity.Alert(AppLocalization.Labels.pay_confirmPayment, lMessage,
                AppLocalization.Labels.common_no, AppLocalization.Labels.pay_payBtn, null,
                () =>
                {
                    if (this.mPaymentSelected.Type == 1)
                    {
                        PayForAppointment(mAppointments);
                    }
                    else
                    {
                        this.mAppointmentsPendingPaypalPayments = mAppointments;
                        PayByPayPal(false);
                    }
                });

            }
        }

        /// <summary>
        /// Public so it can also be called after a PayPal approval, with its payment and payer ids.
        /// Direct payment leaves both ids empty. Both pay buttons show loading until the UI step at
        /// the end. Replies that are null are dropped. Successful ones are applied and cached.
        /// Failed ones either become an error entry or, for automatic-bank appointments, trigger
        /// cancellation for non-payment.
        /// </summary>
        public void PayForAppointment(List<APPAppointmentItem> pAppointments, string pPaypalPaymentId = "", string pPaypalPayerId = "")
        {
            Dictionary<long, string> paymentErrors = new Dictionary<long, string>();

            this.mBtnPay.ShowLoading();
            this.mBookAndPayBtn.ShowLoading();

            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                // The method's type and card id are read once at the start of the work item, so
                // every appointment in the batch is paid with the same method.
                var inputType = mPaymentSelected.Type;
                var cardId = mPaymentSelected.CardId;
                List<BIAppointmentReturn> lRets = new List<BIAppointmentReturn>();
                // Each appointment is paid with its own call, and a tip chosen before paying
                // (stored on its pricing) is paid once the appointment is.
                foreach (var appt in pAppointments)
                {
                    // Example: two appointments, the first with a tip of 5. The first is paid, and
                    // only after its reply succeeds is a gratuity of 5 charged. If the second
                    // reply is null, it is not added to lRets. The gratuity call's own reply is
                    // not checked.
                    var ret = await WebHandler.Instance.PayForAppointment(BookItApp.Auth, appt.AppointmentId, inputType, cardId, pPaypalPaymentId, pPaypalPayerId, IsDepositBeingPaid(appt));
                    if (ret?.Success == true && appt.PricingDetails.Tip > 0)
                        await WebHandler.Instance.PayAppointmentGratuity(BookItApp.Auth, appt.AppointmentId, appt.PricingDetails.Tip, cardId, pPaypalPaymentId, pPaypalPayerId);
                    if (ret != null) lRets.Add(ret);
                }

                // An empty lRets means every payment call returned null, so only the generic
                // connection alert is shown.
                if (lRets.Any())
                {
                    try
                    {
                        List<SharedCore.Domain.APPScheduleListItem> lItems = new List<SharedCore.Domain.APPScheduleListItem>();

                        // Each reply is matched to its local appointment through the id of its
                        // first returned appointment.
                        foreach (BIAppointmentReturn ret in lRets)
                        {
                            if (ret.Success)
                            {
                                SharedCore.Domain.APPAppointmentItem item = pAppointments.FirstOrDefault(x => x.AppointmentId == ret.Appointments.FirstOrDefault().AppointmentId);
                                item.CopyFromReturn(ret.Appointments.FirstOrDefault());
                                SharedCore.Domain.APPScheduleListItem lScheduleItem = new SharedCore.Domain.APPScheduleListItem(item, SharedCore.Enums.ScheduleItemType.Appointment);

                                lItems.Add(lScheduleItem);
                                Data.UpdateClientAppointmentFromCache(BookItApp.Auth, lScheduleItem);
                            }
                            else
                            {
                                // A failed payment on a non-automatic-bank appointment is recorded
                                // by appointment id and later shows the alert. An automatic-bank
                                // failure is not recorded. Its appointment is updated from the
                                // reply and sent to TryCancelBecauseOfNonPayment.
                                if (!ret.Appointments.FirstOrDefault().AutomaticBank)
                                {
                                    paymentErrors.Add(ret.Appointments.FirstOrDefault().AppointmentId, ret.Message);
                                }
                                else
                                {
                                    SharedCore.Domain.APPAppointmentItem item = pAppointments.FirstOrDefault(x => x.AppointmentId == ret.Appointments.FirstOrDefault().AppointmentId);
                                    item.CopyFromReturn(ret.Appointments.FirstOrDefault());
                                    TryCancelBecauseOfNonPayment(new List<APPAppointmentItem>() { item });
                                }


                            }
                        }

                        // paymentErrors is filled on the worker thread before this UI work is
                        // posted. The UI step therefore sees the final set of errors.
                        mActivity.RunOnUiThread(() =>
                        {
                            mBtnPay.HideLoading();
                            mBookAndPayBtn.HideLoading();

                            // With no recorded errors, the wizard controller, if there is one,
                            // gets an OK result and closes. Otherwise, a detail activity that has
                            // a reschedule delegate is given the first appointment and closes with
                            // OK. Any recorded error shows only the connection alert; the server's
                            // messages are not shown.
                            if (paymentErrors.Count == 0)
                            {
                                Android.Content.Intent intent = new Android.Content.Intent();
                                // On the direct path from PromptPayment, pAppointments is
                                // mAppointments itself. mAppointments[0] therefore already holds
                                // the reply copied in above.
                                intent.PutExtra("data", Newtonsoft.Json.JsonConvert.SerializeObject(mAppointments[0]));

                                if (AWController != null)
                                {
                                    AWController.SetResult(Result.Ok, intent);
                                    AWController.Finish();
                                }
                                else if (mActivity is AppointmentDetailActivity)
                                {
                                    if (((AppointmentDetailActivity)mActivity).mRescheduleDelegate != null)
                                    {
                                        ((AppointmentDetailActivity)mActivity).mAppointment = mAppointments.First();
                                        mActivity.SetResult(Result.Ok, intent);
                                        mActivity.Finish();
                                    }
                                }

                                //Update messages
                                if (!pAppointments.FirstOrDefault().IsPaymentComplete)
                                {
                                    ((AppointmentDetailActivity)mActivity).UpdateMessagesStaff(SystemMessageCode.PAYMENT_PENDING, ScheduleItemType.Appointment);
                                    ((AppointmentDetailActivity)mActivity).UpdateMessagesAdmin(SystemMessageCode.PAYMENT_PENDING, ScheduleItemType.Appointment);
                                }
                                // These checks, and the payment-pending check above, read the
                                // first appointment after its reply was copied in. Unpaid sends
                                // PAYMENT_PENDING. Complete but not reviewed sends REQUEST_RATING.
                                // Complete and reviewed sends PREBOOKED_DATES_AVAILABLE. Staff and
                                // admin get the same code.
                                if (pAppointments.FirstOrDefault().Status == TelleLio.Models.Enums.AppointmentStatus.Complete && !pAppointments.FirstOrDefault().IsReviewed)
                                {
                                    ((AppointmentDetailActivity)mActivity).UpdateMessagesStaff(SystemMessageCode.REQUEST_RATING, ScheduleItemType.Appointment);
                                    ((AppointmentDetailActivity)mActivity).UpdateMessagesAdmin(SystemMessageCode.REQUEST_RATING, ScheduleItemType.Appointment);
                                }
                                if (pAppointments.FirstOrDefault().Status == TelleLio.Models.Enums.AppointmentStatus.Complete && pAppointments.FirstOrDefault().IsReviewed)
                                {
                                    ((AppointmentDetailActivity)mActivity).UpdateMessagesStaff(SystemMessageCode.PREBOOKED_DATES_AVAILABLE, ScheduleItemType.Appointment);
                                    ((AppointmentDetailActivity)mActivity).UpdateMessagesAdmin(SystemMessageCode.PREBOOKED_DATES_AVAILABLE, ScheduleItemType.Appointment);
                                }
                                // When either review setting is on, a detail activity shows its
                                // rating overlay. Any other host opens the appointment's detail
                                // screen with both flags set to true and then finishes itself.
                                if (BookItApp.CurrentCompany.IsReviewInAppBookingDetailEnabled || BookItApp.CurrentCompany.IsReviewInAppBookingListEnabled)
                                {
                                    if (mActivity is AppointmentDetailActivity)
                                    {
                                        ((AppointmentDetailActivity)mActivity).ShowHideRateOverlay();
                                    }
                                    else
                                    {
                                        AppointmentDetailActivity.OpenActivity(mActivity, pAppointments.First().AppointmentId, true, true);
                                        mActivity.Finish();
                                    }
                                }
                            }
                            else
                            {
                                ActivityExtensions.Alert(mActivity, AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
                            }
                        });

                        // Posted from the worker thread once the UI work is queued. It runs
                        // whenever no exception was thrown, even if some payments failed.
                        SendBroadCastUpdateAndroidDueAmount();
                    }
                    catch (Exception e)
                    {
                        // A result that cannot be applied ends the wait with the error alert.
                        mActivity.RunOnUiThread(() =>
                        {
                            mBtnPay.HideLoading();
                            mBookAndPayBtn.HideLoading();
                            mActivity.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
                        });
                    }
                }
                else
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        mBtnPay.HideLoading();
                        mBookAndPayBtn.HideLoading();
                        mActivity.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
                    });
                }
            });
        }

        /// <summary>
        /// Charges the cancellation fee for the first appointment with the selected method, plus
        /// the PayPal ids when they are given. CancelAppointment runs only after the fee call
        /// succeeds, so a failed charge leaves the appointment booked.
        /// </summary>
        private void PayForCancel(string pPaypalPaymentId = "", string pPaypalPayerId = "")
        {
            mBtnCancel.ShowLoading();

            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                APPAppointmentItem appt = mAppointments.First();
                BIAppointmentReturn ret = await WebHandler.Instance.PayForCancel(
                    BookItApp.Auth, appt.AppointmentId, mPaymentSelected.Type, mPaymentSelected.CardId, pPaypalPaymentId, pPaypalPayerId);

                mActivity.RunOnUiThread(() =>
                {
                    mBtnCancel.HideLoading();

                    if (ret != null)
                    {
                        if (ret.Success)
                        {
                            CancelAppointment();
                        }
                        else
                        {
                            mActivity.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
                        }
                    }
                    else
                    {
                        mActivity.Alert(AppLocalization.Labels.common_connectionError,
                            AppLocalization.Messages.common_pleaseTryAgainLater);
                    }
                });
            });
        }

        /// <summary>
        /// Works in two modes. Inside the wizard (AWController set), it sends a reschedule request
        /// built from the first appointment and the controller's current quote. Outside the wizard,
        /// it asks for confirmation, checks the cancellation window, and opens the wizard in
        /// reschedule mode with request code 2.
        /// </summary>
        private void TryRescheduleAppointment(object sender, EventArgs e)
        {
            if (AWController != null)
            {
                TelleLio.Models.RequestModels.Impl.UpdateAppointmentStatusRequest request = mAppointments.First().CreateRescheduleRequest(AWController.mCurrentQuote);
                mBtnReschedule.ShowLoading();

                ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    BIAppointmentReturn ret = await WebHandler.Instance.UpdateAppointment(BookItApp.Auth, request);

                    mActivity.RunOnUiThread(() =>
                    {
                        mBtnReschedule.HideLoading();

                        if (ret != null)
                        {
                            if (ret.Success)
                            {
                                mAppointments[0] = CopyFromReturn(mAppointments[0], ret.Appointments[0]);
                                if (ret.Appointments[0].Quote != null)
                                {
                                    mAppointments[0].ApplyQuoteItem(ret.Appointments[0].Quote.Items.First());
                                }
                                APPScheduleListItem item = new APPScheduleListItem(mAppointments[0], ScheduleItemType.Appointment);

                                Data.UpdateClientAppointmentFromCache(BookItApp.Auth, item);
                                // When a reschedule delegate is waiting, the updated appointment
                                // goes back to it as JSON under "data". Otherwise a confirmation
                                // alert is shown, and the activity closes when it is dismissed.
                                if (AWController.mRescheduleApptDelegate != null)
                                {
                                    Intent intent = new Intent();

                                    var apptCopy = mAppointments[0];
                                    // Photos are set to an empty list before serializing, so the
                                    // JSON in the result carries no photo bytes.
                                    apptCopy.SpecialRequestPhotos = new List<byte[]>();

                                    intent.PutExtra("data", JsonConvert.SerializeObject(apptCopy));
                                    AWController.SetResult(Result.Ok, intent);
                                    mActivity.Finish();
                                }
                                else
                                {
                                    mActivity.Alert(AppLocalization.Labels.appt_rescheduleSent,
                                        AppLocalization.Messages.appt_reschedule_requestSentSuccess, () =>
                                        {
                                            mActivity.Finish();
                                        });
                                }
                            }
                            else
                            {
                                mActivity.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
                            }
                        }
                        else
                        {
                            mActivity.Alert(AppLocalization.Labels.common_connectionError,
                                AppLocalization.Messages.common_pleaseTryAgainLater);
                        }
                    });
                });
            }
            else
            {
                string lDateTime = mAppointments.First().AppointmentDate.GetMonthAndDay() + " " + mAppointments.First().TimeFrom.Get12HrTime();

                mActivity.Alert(AppLocalization.Labels.common_areYouSure,
                    string.Format(AppLocalization.Labels.appt_reschedule_prompt, lDateTime),
                        AppLocalization.Labels.common_no, AppLocalization.Labels.common_yes, () => { }, () =>
                        {

                            BIServiceCancellationOptions lCancelPeriodOptions = mAppointments.First().CancellationOptions;

                            // The start time is the appointment's date plus its TimeFrom offset.
                            // Example: start 14:00 with CancellationTimeHrs 24 means that from
                            // 14:00 the day before, rescheduling is refused with an alert. This
                            // happens only when both CancellationToBeAgreed and
                            // CancellationAcceptanceRequired are true.
                            DateTime apptStart = mAppointments.First().AppointmentDate.Date + mAppointments.First().TimeFrom;
                            if (lCancelPeriodOptions.CancellationToBeAgreed && lCancelPeriodOptions.CancellationAcceptanceRequired && DateTime.Now > apptStart.AddHours(-(double)lCancelPeriodOptions.CancellationTimeHrs))
                            {
                                string lCancellationPeriodData = AppLocalization.Labels.appt_cancellationPeriod_penalty_title;
                                string lCancellationPeriodDescription = string.Format(AppLocalization.Messages.appt_reschedule_cancellationPeriod_prompt, lCancelPeriodOptions.CancellationTimeHrs.ToString("N0"));
                                mActivity.Alert(lCancellationPeriodData, lCancellationPeriodDescription);
                            }
                            else
                            {
                                mBtnReschedule.ShowLoading();

                                ThreadPool.QueueUserWorkItem(async (state) =>
                                {
                                    // The service is fetched again for the wizard. If the result
                                    // is null, the loading stops and nothing opens.
                                    var lServiceRet = await SharedCore.Helpers.DataHelper.GetService(BookItApp.Auth, this.mAppointments[0].ServiceId);
                                    var service = lServiceRet;

                                    mActivity.RunOnUiThread(() =>
                                    {
                                        mBtnReschedule.HideLoading();

                                        if (service != null)
                                        {
                                            var original = this.mAppointments.First();
                                            // The photos and special-request message are cleared
                                            // on the shown appointment itself, which then becomes
                                            // the delegate's OriginalRequest. The reschedule
                                            // therefore starts without them.
                                            original.SpecialRequestPhotos = new List<byte[]>();
                                            original.SpecialRequestMessage = "";
                                            RescheduleAppointmentDelegate lRescheduleDelegate = new RescheduleAppointmentDelegate();
                                            lRescheduleDelegate.OriginalRequest = original;

                                            Intent lIntent = new Intent(mActivity, typeof(WizardActivity));
                                            lIntent.PutExtra("state", (int)AWStates.RescheduleServiceAppointment);

                                            // The service and the delegate are handed to the
                                            // wizard through cache entries keyed by these names
                                            // and the user id. Only the state travels in the
                                            // Intent.
                                            SharedCore.Helpers.DataHelper.SaveCachedData<BIService>(service, "wizardBundle_preSelectedService", BookItApp.Auth.UserId);
                                            SharedCore.Helpers.DataHelper.SaveCachedData<RescheduleAppointmentDelegate>(lRescheduleDelegate, "wizardBundle_rescheduleDelegate", BookItApp.Auth.UserId);
                                            StartActivityForResult(lIntent, 2);
                                        }
                                    });
                                });
                            }



                        });
            }
        }

        /// <summary>
        /// After the first confirmation, the same window test as rescheduling decides the path.
        /// Outside the window, the appointment is cancelled with no charge. Inside it, a second
        /// alert states the hours and the fee. Confirming then needs a payment method: Type 2
        /// starts PayPal in cancel mode, and any other type pays the fee directly before
        /// cancelling.
        /// </summary>
        private void TryCancelAppointment(object sender, EventArgs e)
        {
            mActivity.Alert(AppLocalization.Labels.appt_cancel, AppLocalization.Messages.appt_cancel_prompt,
                AppLocalization.Labels.common_no, AppLocalization.Labels.appt_yes_cancel, () => { }, () =>
                {
                    var lCancelPeriodOptions = mAppointments.First().CancellationOptions;
                    DateTime apptStart = mAppointments.First().AppointmentDate.Date + mAppointments.First().TimeFrom;
                    if (lCancelPeriodOptions.CancellationToBeAgreed && lCancelPeriodOptions.CancellationAcceptanceRequired && DateTime.Now > apptStart.AddHours(-(double)lCancelPeriodOptions.CancellationTimeHrs))
                    {
                        string lCancellationPeriodData = AppLocalization.Labels.appt_cancellationPeriod_penalty_title;
                        // The charge is formatted with the "C" currency format of the current
                        // culture, not with GetCurrency as in PromptPayment.
                        string lCancellationPeriodDescription = string.Format(AppLocalization.Messages.appt_cancel_cancellationPeriod_prompt, lCancelPeriodOptions.CancellationTimeHrs.ToString("N0"), lCancelPeriodOptions.CancellationCharge.ToString("C"));
                        mActivity.Alert(lCancellationPeriodData, lCancellationPeriodDescription, AppLocalization.Labels.appt_doNotCancel_btn, AppLocalization.Labels.appt_cancel, () =>
                        {

                        }, () =>
                        {
                            if (mPaymentSelected == null)
                            {
                                mActivity.Alert(AppLocalization.Labels.common_paymentRequired, AppLocalization.Messages.common_paymentRequired_prompt, () =>
                                {
                                    ChoosePaymentCard();
                                });
                            }
                            else
                            {
                                if (this.mPaymentSelected.Type == 2)
                                {
                                    PayByPayPal(true);
                                }
                                else
                                {
                                    PayForCancel();
                                }
                            }
                        });
                    }
                    else
                    {
                        CancelAppointment();
                    }
                });
        }

        /// <summary>
        /// The note and note title are sent as a single space each. On success, inside the wizard
        /// the controller gets OK, a toast and closes. A detail activity just closes. Any other
        /// host refreshes, shows a toast and closes.
        /// </summary>
        private void CancelAppointment()
        {
            AppointmentUpdateRequest request = new AppointmentUpdateRequest();
            request.AppointmentId = mAppointments.First().AppointmentId;
            request.AppointmentNote = " ";
            request.NoteTitle = " ";
            mBtnCancel.ShowLoading();

            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                BIAppointmentReturn ret = await WebHandler.Instance.CancelAppointment(BookItApp.Auth, request);

                mActivity.RunOnUiThread(() =>
                {
                    mBtnCancel.HideLoading();

                    if (ret != null)
                    {
                        if (ret.Success)
                        {
                            if (AWController != null)
                            {
                                Android.Content.Intent intent = new Intent();
                                intent.PutExtra("data", Newtonsoft.Json.JsonConvert.SerializeObject(mAppointments[0]));
                                AWController.SetResult(Result.Ok, intent);
                                AWController.ToastMessage(AppLocalization.Messages.appt_cancelledByClient_success, ToastMessageStatus.Success, ToastLength.Long);
                                AWController.Finish();
                            }
                            else
                            {
                                if (mActivity is AppointmentDetailActivity)
                                {
                                    mActivity.Finish();
                                }
                                else
                                {
                                    RefreshPage();
                                    mActivity.ToastMessage(AppLocalization.Messages.appt_cancelledByClient_success, ToastMessageStatus.Success, ToastLength.Long);
                                    mActivity.Finish();
                                }
                            }
                        }
                        else
                        {
                            mActivity.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
                        }
                    }
                    else
                    {
                        mActivity.Alert(AppLocalization.Labels.common_connectionError,
                            AppLocalization.Messages.common_pleaseTryAgainLater);
                    }
                });
            });
        }

        /// <summary>
        /// Acts only when a wizard controller is present; otherwise it does nothing. If no payment
        /// method is selected, the server's method for the first appointment is fetched and kept in
        /// mPaymentSelected. The cancellation fee is then charged without PayPal ids. Any non-null
        /// reply, whether it succeeded or not, leads to CancelUnpaidBookings, except for Type 2.
        /// </summary>
        public void TryCancelBecauseOfNonPayment(List<APPAppointmentItem> pItems)
        {
            if (AWController != null)
            {
                AWController.ShowLoading();

                ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    APPAppointmentItem appt = pItems.First();

                    if (mPaymentSelected == null)
                    {
                        BIPaymentMethod ret = await WebHandler.Instance.GetPaymentMethodForAppointment(BookItApp.Auth, appt.AppointmentId);
                        if (ret != null)
                        {
                            mPaymentSelected = new APPPaymentMethod { CardId = ret.CardId, Type = ret.Type };
                        }
                    }
                    BIAppointmentReturn lAppointmentReturn = await WebHandler.Instance.PayForCancel(
                        BookItApp.Auth,
                        appt.AppointmentId,
                        mPaymentSelected.Type,
                        mPaymentSelected.CardId,
                        "",
                        "");

                    AWController.RunOnUiThread(() =>
                    {
                        AWController.HideLoading();

                        if (lAppointmentReturn != null)
                        {
                            if (mPaymentSelected.Type != 2)
                            {
                                CancelUnpaidBookings(pItems);
                            }
                        }
                        else
                        {
                            AWController.Alert(AppLocalization.Labels.common_connectionError,
                            AppLocalization.Messages.common_pleaseTryAgainLater);
                        }
                    });
                });
            }
        }

        public void PromptForDelinquentAppointment(APPAppointmentItem pItem)
        {
            // Finish only schedules the activity's teardown, so mActivity can still serve as the
            // context that opens the detail screen for the given appointment.
            mActivity.Finish();

            AppointmentDetailActivity.OpenActivity(mActivity, pItem.AppointmentId, false);
        }

        /// <summary>
        /// Tells the open screens that what is due on these appointments changed, so they reload them.
        /// </summary>
        void SendBroadCastUpdateAndroidDueAmount()
        {
            // One broadcast is sent per appointment in mAppointments, each carrying its id under
            // "pAppointmentId". LocalBroadcastManager delivers it only inside this app's process.
            foreach (var appt in mAppointments)
            {
                Intent intent = new Intent(BroadcastKeys.SilentAppointmentRefresh);
                intent.PutExtra("pAppointmentId", appt.AppointmentId);
                AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(mActivity).SendBroadcast(intent);
            }
        }
    }
}
