/*
 * Drives the appointment detail screen by showing or hiding the status banner, button groups, chat
 * tab, rating block and cancellation-policy section according to the first appointment in
 * mAppointments, the current company settings and whether AWController is set. When AWController
 * is set, the page rebuilds a stack of service rows and uses the controller's state. When it is
 * not set, the page shows one existing appointment and branches on its Status code.
 * RefreshAppointment fetches fresh data, merges it into slot 0 and calls RefreshPage, which
 * reloads the pricing adapter before ConfigurePage because ConfigurePage reads that adapter's
 * balance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Subclasses;
using SharedCore.Domain;
using SharedCore.WebServices;
using BookItCore;
using TelleLio.Models.Enums;
using TelleLio.Models.Helpers;
using TelleLio.Models.Models;
using Google.Android.Material.Tabs;
using Newtonsoft.Json;
using SharedCore.Enums;

namespace TelleLio.AndroidNS.fragments
{
    public partial class AppointmentDetailFragment : AWFragment, IRedeemableAppointmentDelegate, IPayPalResultDelegate, WebServiceUploadCallbacks, IAppointmentReselectDateTimeDelegate
    {
        /// <summary>
        /// Does nothing visible until mViewsInitialized is true, but always sets mInitConfigureDone
        /// at the end. Each section starts hidden and is switched on only by the branch that
        /// matches the current state.
        /// </summary>
        public void ConfigurePage()
        {
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            if (mViewsInitialized)
            {
                // The chained assignment hides all seven sections at once. Later steps only turn
                // sections back on, so nothing left over from a previous state stays visible after
                // a refresh.
                mtvPageStatus.Visibility =
                    mllControlTabs.Visibility =
                        mllOpenButtons.Visibility =
                            mllClosedButtons.Visibility =
                                mllApprovalButtons.Visibility =
                                    mChatFrame.Visibility =
                                        mllRatingContainer.Visibility = ViewStates.Gone;

                // Service rows are rebuilt before any buttons are set, so the add-service and
                // reschedule buttons act on fresh rows.
                SetupServiceDetails();

                if (AWController != null)
                {
                    // In the reschedule state only the open-button group is shown, and inside it
                    // only Reschedule is visible, styled as the primary action.
                    if (AWController.mState == AWStates.RescheduleServiceAppointment)
                    {
                        mllOpenButtons.Visibility = ViewStates.Visible;

                        mBtnPay.Visibility = ViewStates.Gone;
                        mBtnCancel.Visibility = ViewStates.Gone;
                        mBtnReschedule.Visibility = ViewStates.Visible;
                        mBtnReschedule.IsPrimary = true;
                    }
                    else
                    {
                        // Add-service is hidden for a mobile first appointment or once the count
                        // reaches the company's MultiQuoteLimit. For example, with a limit of 3
                        // and 3 appointments, 3 <= 3 hides it.
                        if (mAppointments.First().IsMobile)
                            mAddServiceBtn.Visibility = ViewStates.Gone;
                        else if (BookItApp.CurrentCompany.MultiQuoteLimit <= mAppointments.Count)
                            mAddServiceBtn.Visibility = ViewStates.Gone;
                        else
                            mAddServiceBtn.Visibility = ViewStates.Visible;
                    }

                    ToggleBookButtons();
                }
                else
                {
                    // These flags are collected across the status branches below and applied
                    // together in the chat block after them.
                    bool shouldShowChatable = false;
                    bool shouldDisableChatInput = false;

                    // Pay starts visible and is narrowed by the checks that follow. Cancel and
                    // Reschedule follow the first appointment's own permissions.
                    mBtnPay.Visibility = ViewStates.Visible;
                    mBtnCancel.Visibility = mAppointments.First().CanCancel ? ViewStates.Visible : ViewStates.Gone;
                    mBtnReschedule.Visibility = mAppointments.First().CanReschedule ? ViewStates.Visible : ViewStates.Gone;

                    // When the price is shown and payment is enabled, a delinquent appointment
                    // keeps Pay visible. Otherwise Pay hides if payment is complete, the balance
                    // is 0 or Status is not 2. For example, status 2, unpaid, balance 50 leaves
                    // Pay visible. mPricingAdapter must already exist here.
                    if (!(mAppointments[0].PricingDetails.HidePrice) && BookItApp.CurrentCompany.IsPaymentEnabled)
                    {
                        if (mAppointments.First().IsDelinquent)
                            mBtnPay.Visibility = ViewStates.Visible;
                        else if (mAppointments.First().IsPaymentComplete || mPricingAdapter.GetTotalBalance() == 0 ||
                                 mAppointments.First().Status != 2)
                            mBtnPay.Visibility = ViewStates.Gone;
                    }
                    else mBtnPay.Visibility = ViewStates.Gone;

                    // NoBalancePay overrides the result above: Pay hides for any appointment that
                    // is not delinquent, even if the previous checks left it visible.
                    if (!mAppointments.First().IsDelinquent && BookItApp.CurrentCompany.NoBalancePay)
                        mBtnPay.Visibility = ViewStates.Gone;

                    // Status 3, which the code labels as an edited appointment awaiting review,
                    // swaps the open buttons for the approval buttons and shows a warning banner.
                    if (mAppointments.First().Status == 3)
                    {
                        shouldShowChatable = true;
                        mllOpenButtons.Visibility = ViewStates.Gone;
                        mllApprovalButtons.Visibility = ViewStates.Visible;

                        mtvPageStatus.Visibility = ViewStates.Visible;
                        mtvPageStatus.SetBackgroundColor(theme.BGWarning);
                        mtvPageStatus.Text = AppLocalization.Messages.appt_pleaseReviewEdited;

                        // The discount toast appears only when the discount is flagged as changed
                        // and CountChanges reports exactly one change. When other fields changed
                        // as well, no toast is shown.
                        if (mAppointments.First().PreviousSettings != null && mAppointments.First().AppliedDiscount != null)
                        {
                            long whatChanged = mAppointments.First().PreviousSettings.WhatChangedInt;
                            if (AppointmentChangeHelper.IsChanged(whatChanged, AppointmentChanges.Discount) && AppointmentChangeHelper.CountChanges(whatChanged) == 1)
                            {
                                mActivity.ToastMessage(string.Format(AppLocalization.Messages.appt_discountApplied,
                                     mAppointments.First().AppliedDiscount.DiscountCode), ToastMessageStatus.Info, ToastLength.Short);
                            }
                        }
                    }
                    else if (mAppointments.First().Status == 1 || mAppointments.First().Status == 4)
                    {
                        shouldShowChatable = mAppointments.First().Status == 4;
                        mllOpenButtons.Visibility = ViewStates.Visible;

                        mtvPageStatus.Visibility = ViewStates.Visible;
                        mtvPageStatus.SetBackgroundColor(theme.BGPending);
                        mtvPageStatus.Text = AppLocalization.Labels.appt_status_pendingApproval;
                    }
                    else
                    {
                        // Every status not handled above allows chat. Statuses 5 and 6
                        // additionally make it read-only.
                        shouldShowChatable = true;

                        // Status 6 (labelled completed) and status 5 (labelled cancelled) show the
                        // closed-button group. Review is primary unless the checks below demote
                        // it.
                        if (mAppointments.First().Status == 6 || mAppointments.First().Status == 5)
                        {
                            shouldDisableChatInput = true;

                            mllClosedButtons.Visibility = ViewStates.Visible;
                            mBtnBookAgain.Visibility = ViewStates.Visible;
                            mBtnReviewAppt.Visibility = ViewStates.Visible;
                            mBtnBookAgain.IsPrimary = false;
                            mBtnReviewAppt.IsPrimary = true;

                            if (!BookItApp.CurrentCompany.AllowClientBooking)
                                mBtnBookAgain.Visibility = ViewStates.Gone;

                            // When Review is hidden, because the appointment was already reviewed
                            // or was cancelled, Book Again becomes the primary button.
                            if (mAppointments.First().IsReviewed || mAppointments.First().Status == 5)
                            {
                                mBtnReviewAppt.Visibility = ViewStates.Gone;
                                mBtnBookAgain.IsPrimary = true;
                                mBtnReviewAppt.IsPrimary = false;
                            }

                            if (mAppointments.First().Status == 6)
                            {
                                mtvPageStatus.Visibility = ViewStates.Visible;
                                mtvPageStatus.SetBackgroundColor(theme.BGSuccess);
                                mtvPageStatus.Text = AppLocalization.Labels.appt_status_completed;

                                // The rating block appears only for a saved review. Each star
                                // fills when the rating reaches its position. For example, rating
                                // 3 fills stars 1 to 3 and dims stars 4 and 5.
                                if (mAppointments.First().ReviewId > 0 && mAppointments.First().IsReviewed)
                                {
                                    mtvRatingComment.Visibility = ViewStates.Gone;

                                    ColorInStar(mivStar1, mAppointments.First().ReviewRating >= 1);
                                    ColorInStar(mivStar2, mAppointments.First().ReviewRating >= 2);
                                    ColorInStar(mivStar3, mAppointments.First().ReviewRating >= 3);
                                    ColorInStar(mivStar4, mAppointments.First().ReviewRating >= 4);
                                    ColorInStar(mivStar5, mAppointments.First().ReviewRating == 5);

                                    if (!String.IsNullOrWhiteSpace(mAppointments.First().ReviewComments))
                                    {
                                        mtvRatingComment.Visibility = ViewStates.Visible;
                                        // The review text is shown wrapped in literal double
                                        // quotes.
                                        mtvRatingComment.Text = "\"" + mAppointments.First().ReviewComments + "\"";
                                        mtvRatingComment.Type = LabelType.SubtitleText;
                                    }

                                    mllRatingContainer.Visibility = ViewStates.Visible;
                                }
                            }
                            else if (mAppointments.First().Status == 5)
                            {
                                mtvPageStatus.Visibility = ViewStates.Visible;
                                mtvPageStatus.SetBackgroundColor(theme.BGError);
                                mtvPageStatus.Text = AppLocalization.Labels.appt_status_cancelled;
                            }
                        }
                        else
                        {
                            // Remaining statuses, such as 2, show the open buttons. A nonzero
                            // WhatChangedInt triggers the general edited toast, and the
                            // discount-only toast can follow it, giving two toasts.
                            mllOpenButtons.Visibility = ViewStates.Visible;
                            if (mAppointments.First().PreviousSettings != null && mAppointments.First().PreviousSettings.WhatChangedInt > 0)
                            {
                                mActivity.ToastMessage(AppLocalization.Messages.appt_apptDetailsEdited, ToastMessageStatus.Info, ToastLength.Short);

                                if (mAppointments.First().AppliedDiscount != null)
                                {
                                    long whatChanged = mAppointments.First().PreviousSettings.WhatChangedInt;
                                    if (AppointmentChangeHelper.IsChanged(whatChanged, AppointmentChanges.Discount) && AppointmentChangeHelper.CountChanges(whatChanged) == 1)
                                    {
                                        mActivity.ToastMessage(string.Format(AppLocalization.Messages.appt_discountApplied,
                                             mAppointments.First().AppliedDiscount.DiscountCode), ToastMessageStatus.Info, ToastLength.Short);
                                    }
                                }
                            }
                        }
                    }

                    // The chat tab needs all three: company chat enabled, a status that allows
                    // chat, and a service appointment.
                    if (BookItApp.CurrentCompany.HasInAppChat && shouldShowChatable && mAppointments.First().IsServiceAppointment)
                    {
                        mllControlTabs.Visibility = ViewStates.Visible;
                        if (mChatFragment != null)
                            mChatFragment.SetDisableSend(shouldDisableChatInput);

                        SetChatTabIconView(mActivity, mAppointments.First().UnreadChatCount);

                        // When the page should open straight on chat, the tab is selected only if
                        // the chat frame already holds a child view. The invalidations then force
                        // the frame and the chat fragment's view to redraw.
                        if (mOpenOnChatWindow)
                        {
                            SetupChatWindow();

                            if (mChatFrame.ChildCount > 0)
                            {
                                mtlControlTabs.GetTabAt((int)DetailsSegmentControlIndex.Chat).Select();

                                SetupChatWindow();

                                SelectChatTab();

                                mChatFrame.Invalidate();
                                mChatFragment.View.Invalidate();
                            }
                        }
                    }

                    // This runs after the status branches, so for a delinquent appointment not in
                    // status 5 or 6 it replaces any banner set above with the payment-required
                    // message.
                    if (mAppointments.First().IsDelinquent && mAppointments.First().Status != 6 && mAppointments.First().Status != 5)
                    {
                        mtvPageStatus.Visibility = ViewStates.Visible;
                        mtvPageStatus.SetBackgroundColor(theme.BGError);
                        mtvPageStatus.Text = AppLocalization.Messages.appt_client_error_paymentRequired;
                    }
                }

                // The policy checks cover every appointment in the list, not just the first.
                List<APPAppointmentItem> policyList = mAppointments.Where(x => x.CancellationOptions != null).ToList();

                mllAgreeToPolicy.Visibility = ViewStates.Gone;
                mllPaymentWarning.Visibility = ViewStates.Gone;
                // The agreement row shows if any appointment needs the policy agreed. Without
                // AWController the checkbox is disabled. With it and card payment enabled, the
                // warning shows for an acceptance-required cancellation charge above 0 until a
                // payment is selected.
                if (policyList.Count > 0 && policyList.Any(x => x.CancellationOptions.CancellationToBeAgreed))
                {
                    mllAgreeToPolicy.Visibility = ViewStates.Visible;
                    if (AWController == null)
                    {
                        mCBAgreeToPolicy.Enabled = false;
                        mllPaymentWarning.Visibility = ViewStates.Gone;
                    }
                    else if (BookItApp.CurrentCompany.IsCardPaymentEnabled)
                    {
                        if (policyList.Any(x => x.CancellationOptions.CancellationAcceptanceRequired && x.CancellationOptions.CancellationCharge > 0))
                        {
                            mllPaymentWarning.Visibility = ViewStates.Visible;
                            if (mPaymentSelected != null)
                                mllPaymentWarning.Visibility = ViewStates.Gone;
                        }
                    }
                }

                // This is the last step, so for an external-only booking it wins over everything
                // above. It hides every button group and replaces the banner, in both the
                // AWController and non-AWController paths.
                if (mAppointments.Count > 0 && mAppointments.First().ExternalBookableOnly)
                {
                    mllOpenButtons.Visibility = ViewStates.Gone;
                    mllClosedButtons.Visibility = ViewStates.Gone;
                    mllApprovalButtons.Visibility = ViewStates.Gone;

                    mtvPageStatus.Visibility = ViewStates.Visible;
                    mtvPageStatus.SetBackgroundColor(theme.BGInfo);
                    mtvPageStatus.Text = AppLocalization.Messages.appt_callToCancelOrReschedule;
                }
            }

            mInitConfigureDone = true;
        }

        /// <summary>
        /// The chat tab is found by casting the DetailsSegmentControlIndex.Chat value to a tab
        /// position.
        /// </summary>
        public void OpenChatTab()
        {
            this.mtlControlTabs.GetTabAt((int)DetailsSegmentControlIndex.Chat).Select();
        }

        /// <summary>
        /// Requires AWController. The controller's request item, with any package to redeem
        /// attached, goes into slot 0. The refresh flag is set both inside the posted UI work and
        /// straight after posting, so it is true whether or not that work has run yet.
        /// </summary>
        public override async Task GetPrereqData()
        {
            mActivity.RunOnUiThread(() =>
            {
                APPAppointmentItem ev = AWController.mRequestItem;
                if (AWController.mRedeemFromPackage != null)
                {
                    ev.RedeemablePackage = AWController.mRedeemFromPackage;
                }

                // Only the first slot is added or replaced. Any further appointments already in
                // the list are kept.
                if (mAppointments.Count == 0)
                    mAppointments.Add(ev);
                else
                    mAppointments[0] = ev;

                mShouldRefreshOnResume = true;
            });

            mShouldRefreshOnResume = true;
        }

        #region Setup Page
        /// <summary>
        /// Mutate gives this view its own drawable state, so tinting one star does not recolor
        /// other views that share the same drawable. Filled stars use the primary color at full
        /// alpha. Empty stars use the pending color at 0.2 alpha.
        /// </summary>
        private void ColorInStar(ImageView imageView, bool pShouldFillIn)
        {
            Drawable pDrawable = imageView.Drawable.Mutate();

            if (pShouldFillIn)
            {
                pDrawable.SetColorFilter(new Android.Graphics.PorterDuffColorFilter(BookItApp.Theme.PrimaryColor, Android.Graphics.PorterDuff.Mode.SrcIn));
                imageView.Alpha = 1;
            }
            else
            {
                imageView.Alpha = 0.2f;
                pDrawable.SetColorFilter(new Android.Graphics.PorterDuffColorFilter(BookItApp.Theme.BGPending, Android.Graphics.PorterDuff.Mode.SrcIn));
            }

            imageView.SetImageDrawable(pDrawable);
        }
        #endregion

        /// <summary>
        /// No alert is shown once the activity is finishing. The ignore action does nothing, and
        /// the refresh action reloads the appointment from the server.
        /// </summary>
        public void PromptRefreshAppointment(string subject, string body)
        {
            if (!mActivity.IsFinishing)
                mActivity.Alert(subject, body, AppLocalization.Labels.common_ignore, AppLocalization.Labels.common_refreshPage, () => { },
                () =>
                {
                    RefreshAppointment();
                });
        }
        /// <summary>
        /// Fetches the first appointment by id on a pool thread, then returns to the UI thread to
        /// hide loading. A null reply shows a connection error. A reply with Success and at least
        /// one appointment is merged into slot 0, along with its quote, and the page is redrawn.
        /// Any other reply toasts the server's message.
        /// </summary>
        public void RefreshAppointment()
        {
            ShowLoading();

            System.Threading.ThreadPool.QueueUserWorkItem(async state =>
            {
                var info = await WebHandler.Instance.GetAppointment(BookItApp.Auth, mAppointments.First().AppointmentId);
                var newAppointment = info;

                mActivity.RunOnUiThread(() =>
                {
                    HideLoading();

                    if (newAppointment != null)
                    {
                        if (newAppointment.Success && newAppointment.Appointments.Count > 0)
                        {
                            mAppointments[0] = CopyFromReturn(mAppointments[0], newAppointment.Appointments[0]);
                            mAppointments[0].ApplyQuoteItem(newAppointment.AppointmentQuote);

                            RefreshPage();
                        }
                        else mActivity.ToastMessage(newAppointment.Message, ToastMessageStatus.Error, ToastLength.Short);
                    }
                    else mActivity.ToastMessage(AppLocalization.Labels.common_connectionError, ToastMessageStatus.Error, ToastLength.Short);
                });
            });
        }
        /// <summary>
        /// Order matters: ConfigurePage reads the balance from mPricingAdapter, so the adapter is
        /// rebuilt first.
        /// </summary>
        public void RefreshPage()
        {
            if (mViewsInitialized)
            {
                ReloadPricingTable();
                ConfigurePage();
            }
        }

        /// <summary>
        /// A new adapter is built on every call, from the pricing of all appointments, the first
        /// appointment's status, the selected payment and the payment-required result.
        /// </summary>
        public void ReloadPricingTable()
        {
            List<APPPricingDetails> pricingList = mAppointments.Select(x => x.PricingDetails).ToList();
            mPricingAdapter = new PricingAdapter(mActivity, pricingList, IsPaymentMethodRequired(), mAppointments.First().Status, mPaymentSelected, this);
            mListView.Adapter = mPricingAdapter;
            mPricingAdapter.NotifyDataSetChanged();
        }
        /// <summary>
        /// Returns false for a null or empty list. Returns true only when some appointment requires
        /// a card, no payment is selected, and either a cancellation charge above 0 exists or an
        /// override applies with some total above 0. For example, an override with all totals at 0
        /// gives false.
        /// </summary>
        private bool IsPaymentMethodRequired()
        {
            bool required = false;

            if (this.mAppointments != null && mAppointments.Count > 0)
            {
                if (mAppointments.Any(x => x.IsCreditCardRequired) && mPaymentSelected == null)
                {
                    if (mAppointments.Any(x => x.CancellationOptions != null && x.CancellationOptions.CancellationCharge > 0))
                    {
                        required = true;
                    }
                    else if (mAppointments.Any(x => x.IsPaymentRequiredOverride(x.PricingDetails.Price, x.PricingDetails.Deposit)))
                    {
                        if (mAppointments.Any(x => x.PricingDetails.Total > 0))
                        {
                            required = true;
                        }
                    }
                }
            }

            return required;
        }

        #region List Handling
        /// <summary>
        /// With AWController, one row per appointment is built in mllServiceStack. Without it, a
        /// single row for the first appointment goes into mllServiceDetail. Either way the old rows
        /// and the mServiceDetailViews list are cleared first, and forms come from the first
        /// appointment only.
        /// </summary>
        public void SetupServiceDetails()
        {
            if (AWController != null)
            {
                int i = 0;

                if (mllServiceStack.ChildCount > 0)
                    mllServiceStack.RemoveAllViews();

                mServiceDetailViews = new List<ServiceDetailView>();
                foreach (var ev in mAppointments)
                {
                    int? stackIndex = null;
                    // The stack index stays null for a single appointment. Three appointments get
                    // indices 0, 1 and 2.
                    if (mAppointments.Count > 1)
                        stackIndex = i;

                    ViewGroup listItemView = (ViewGroup)LayoutInflater.From(mActivity).Inflate(Resource.Layout.listitem_service, null);
                    ServiceDetailView serviceHolder = new ServiceDetailView(mActivity, listItemView, ev, this, stackIndex);
                    serviceHolder.mRedeemablesDelegate = this;
                    // The remove handler reads StackIndex at click time, not when the row is
                    // built.
                    serviceHolder.btnRemoveDetail.Click += (s, e) =>
                    {
                        RemoveServiceFromAppointment(serviceHolder.StackIndex);
                    };

                    // The holder is kept on the view's Tag so code holding only the view can reach
                    // it.
                    listItemView.Tag = serviceHolder;

                    mllServiceStack.AddView(listItemView);

                    mServiceDetailViews.Add(serviceHolder);

                    // mAppointments[i] is the same item as ev, because i advances in step with the
                    // loop.
                    SetAddOnsStack(mAppointments[i]);

                    i++;
                }

                // Forms are listed only once, for the first appointment, after all service rows
                // and add-ons are built.
                SetFormsList(mAppointments[0]);
            }
            else
            {
                if (mllServiceDetail.ChildCount > 0)
                    mllServiceDetail.RemoveAllViews();

                mServiceDetailViews = new List<ServiceDetailView>();

                ViewGroup listItemView = (ViewGroup)LayoutInflater.From(mActivity).Inflate(Resource.Layout.listitem_service, null);
                // No stack index is passed here, so this single row is built without one.
                ServiceDetailView serviceHolder = new ServiceDetailView(mActivity, listItemView, mAppointments[0], this);
                serviceHolder.mRedeemablesDelegate = this;
                serviceHolder.btnRemoveDetail.Click += (s, e) =>
                {
                    RemoveServiceFromAppointment(serviceHolder.StackIndex);
                };

                listItemView.Tag = serviceHolder;

                mllServiceDetail.AddView(listItemView);

                mServiceDetailViews.Add(serviceHolder);
                SetAddOnsStack(mAppointments[0]);
                SetFormsList(mAppointments[0]);
            }
        }
        #endregion
    }
}
