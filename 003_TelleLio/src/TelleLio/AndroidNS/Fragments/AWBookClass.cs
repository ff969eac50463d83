/*
 * Runs the class-booking page, both inside a wizard and, when AWController is null, for an
 * appointment that already exists. On view creation it builds a list with a class-detail header,
 * PricingAdapter rows, and a footer holding the policy checkbox, the embedded web forms and the
 * Book and Book-and-pay buttons. DownloadNeededData reserves a quote through the controller, loads
 * payment methods and picks one. RefreshPage, ConfigurePage, ToggleBookButtons and
 * CheckEnableBookButton then keep the buttons in line with mAppointment, the selected payment and
 * form validity. Booking, payment, PayPal, coupon and package actions run web calls on thread-pool
 * workers, return to the UI thread through RunOnUiThread, and usually reserve the quote again so
 * pricing reflects the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.MauiFragments;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using BookItCore.AppLocalization;
using CustomControls.Android;
using Newtonsoft.Json;
using PayPalExpressCheckout;
using SharedCore;
using SharedCore.CustomControls;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helper;
using SharedCore.Helpers;
using SharedCore.WebServices;
using static Android.Views.ViewGroup;
using Exception = System.Exception;
using View = Android.Views.View;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// Page state lives in mAppointment, mPaymentSelected and the current mPricingAdapter.
    /// AWController is the wizard host; when it is null the code takes the existing-appointment
    /// paths (pay later, refresh in place) instead of the new-booking paths. The class implements
    /// the redeemable-appointment, PayPal-result and upload-callback interfaces so those
    /// collaborators can call back into it.
    /// </summary>
    public class AWBookClass : AWFragment, IRedeemableAppointmentDelegate, IPayPalResultDelegate, WebServiceUploadCallbacks
    {
        /// <summary>
        /// Request codes for StartActivityForResult; OnActivityResult switches on them to tell a
        /// package choice from a payment-method choice.
        /// </summary>
        const int RESULT_SELECT_PACKAGE = 0;
        const int RESULT_SELECT_PAYMENT = 1;
        Activity mActivity;
        View mLayout;
        ViewGroup mParentContainer;
        LinearLayout mllListView;
        LinearLayout mllClassDetailHeader;
        ClassDetailView mClassViewHolder;
        ListView mListView;
        CheckBox mCBAgreeToPolicy;
        LinearLayout mllAgreeToPolicy;
        LinearLayout mllPaymentWarning;
        PricingAdapter mPricingAdapter;
        LoadingButton mBookBtn;
        LoadingButton mBookAndPayBtn;
        ProgressBar pbFormsLoader;
        RelativeLayout mllFormsContainer;
        /// <summary>
        /// Set once OnViewCreated has found the views; DownloadNeededData, RefreshPage and
        /// ConfigurePage do nothing until it is true, because they all touch those views.
        /// </summary>
        bool mViewsInitialized;
        /// <summary>
        /// Null until SelectPaymentMethod runs. A Type of 2 is routed to the PayPal paths below,
        /// and other types are sent with their CardId as the payment token.
        /// </summary>
        APPPaymentMethod mPaymentSelected;
        public APPAppointmentItem mAppointment;
        /// <summary>
        /// Upload progress as a fraction from 0 to 1. mCompletedUploadProgress holds the progress
        /// reached by earlier photos, so the byte count of the next photo adds onto it; QueueUpload
        /// resets both.
        /// </summary>
        double mCurrentUploadProgress = 0;
        double mCompletedUploadProgress = 0;
        /// <summary>
        /// Total size of all request photos in bytes, with null entries counted as 0; for photos of
        /// 1000 and 3000 bytes it is 4000. UploadProgress divides by it to get a fraction.
        /// </summary>
        public long mTotalBytesToStream { get { return mAppointment.SpecialRequestPhotos != null ? mAppointment.SpecialRequestPhotos.Sum<byte[]>(z => z?.Length ?? 0) : 0; } }

        /// <summary>
        /// Amount the current action charges. With a wizard controller it is the deposit total when
        /// that is above zero, else the balance; for example, deposit 20 and balance 80 gives 20.
        /// Without a controller it is 0 for a fully paid appointment and the balance for an unpaid
        /// one. It stays 0 when Status is 0.
        /// </summary>
        private decimal mPaymentToBePaid {
            get {
                var amt = new decimal();
                if (AWController != null) {
                    if (mPricingAdapter.GetTotalDeposit() > 0) {
                        amt = mPricingAdapter.GetTotalDeposit();
                    } else {
                        amt = mPricingAdapter.GetTotalBalance();
                    }
                } else if (mAppointment.Status != 0) {
                    if (mAppointment.IsPaymentComplete) {
                        amt = 0;
                    } else {
                        amt = mPricingAdapter.GetTotalBalance();
                    }
                }
                return amt;
            }
        }

        /// <summary>
        /// True only for a deposit that is required, still unpaid (DepositPaid is 0) and above
        /// zero. Any appointment carrying a PackagePurchaseId above 0 returns false before that
        /// test. The result is sent to the server as the deposit flag in the card, PayPal and
        /// pay-later calls.
        /// </summary>
        public bool IsDepositBeingPaid(APPAppointmentItem pAppt) {
            if (pAppt.PackagePurchaseId.HasValue) {
                if (pAppt.PackagePurchaseId.Value > 0) {
                    return false;
                }
            }
            if (pAppt.IsDepositRequired && pAppt.DepositPaid == 0 && pAppt.PricingDetails.Deposit > 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Payment methods loaded by DownloadNeededData; CheckEnableBookButton treats an empty list
        /// as having no usable card.
        /// </summary>
        List<APPPaymentMethod> mUserPaymentMethods = new List<APPPaymentMethod>();
        /// <summary>
        /// One MauiPageFragment per embedded form, rebuilt by SetFormsList; ContinueBookingResults
        /// finds a form's fragment by matching the fragment Id with the page's Index.
        /// </summary>
        List<MauiPageFragment> mFragmentList = new List<MauiPageFragment>();

        /// <summary>
        /// This overload sets neither AWController nor the wizard title; OnCreate later fills
        /// mActivity from the attached Activity.
        /// </summary>
        public AWBookClass() { }

        /// <summary>
        /// Wizard overload: the host activity serves as both AWController and mActivity, and the
        /// title is the class-booking label.
        /// </summary>
        public AWBookClass(WizardActivity pInstanceActivity) : base(pInstanceActivity) {
            AWController = pInstanceActivity;
            mActivity = pInstanceActivity;
            WizardTitle = AppLocalization.Labels.class_bookClass;
        }

        /// <summary>
        /// Resets mActivity to the attached activity, so the fragment also works when built through
        /// the parameterless constructor.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The layout is inflated twice: the first, unattached copy is kept in mLayout, while the
            // returned view is the one OnViewCreated wires up (its fragment_content shows PayPal).
            mLayout = LayoutInflater.Inflate(Resource.Layout.content_confirm_quote, container, false);
            mParentContainer = container;
            return inflater.Inflate(Resource.Layout.content_confirm_quote, container, false);
        }

        /// <summary>
        /// Wires up the returned view. The pricing ListView gets an item-click handler, a footer
        /// inflated from content_bookclass_footer, and a header LinearLayout that SetupClassDetail
        /// fills later. Every view must be found before mViewsInitialized is set, because the
        /// refresh methods read them.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);
            var theme = BookItApp.Theme;
            mllListView = view.FindViewById<LinearLayout>(Resource.Id.llListView);
            mListView = view.FindViewById<ListView>(Resource.Id.listViewPricing);
            mListView.ItemClick += ClickedPricingList;

            // The footer is inflated without a parent and attached below as the list footer, so it
            // scrolls with the pricing rows.
            var paymentInfoFooter = (ViewGroup)LayoutInflater.From(mActivity).Inflate(Resource.Layout.content_bookclass_footer, null);

            pbFormsLoader = paymentInfoFooter.FindViewById<ProgressBar>(Resource.Id.pbFormsLoader);
            mllFormsContainer = paymentInfoFooter.FindViewById<RelativeLayout>(Resource.Id.llformsContainer);

            // Builds one agreement line: the lead-in text in the light text colour, a space, then
            // the policy title in the theme action colour. Tapping anywhere on the line opens the
            // policy dialog.
            SpannableStringBuilder spBuilder = new SpannableStringBuilder();

            SpannableString str = new SpannableString(AppLocalization.Labels.common_iAgreeToThe);
            str.SetSpan(new Android.Text.Style.ForegroundColorSpan(new Android.Graphics.Color(ContextCompat.GetColor(mActivity, Resource.Color.common_text_light))), 0, str.Length(), (SpanTypes)0);
            spBuilder.Append(str);
            spBuilder.Append(new SpannableString(" "));


            SpannableString str2 = new SpannableString(AppLocalization.Labels.appt_cancellationPolicy_title);
            str2.SetSpan(new Android.Text.Style.ForegroundColorSpan(BookItApp.Theme.ActionColor), 0, str2.Length(), (SpanTypes)0);
            spBuilder.Append(str2);


            var tvAgreeToPolicy = paymentInfoFooter.FindViewById<ThemeTextView>(Resource.Id.tvAgreeToPolicy);
            tvAgreeToPolicy.TextFormatted = spBuilder;
            tvAgreeToPolicy.Click += ViewCancellationPolicy;

            mBookBtn = paymentInfoFooter.FindViewById<LoadingButton>(Resource.Id.btnBook);
            // Plain Book passes pPaymentRequired false, so BookAppointment attaches no payment
            // request whatever the amount.
            mBookBtn.Click += (s, e) => {
                BookAppointment(pPaymentRequired: false);
            };
            mBookBtn.Text = AppLocalization.Labels.appt_book.ToLower();

            mBookAndPayBtn = paymentInfoFooter.FindViewById<LoadingButton>(Resource.Id.btnBookAndPay);
            mBookAndPayBtn.Click += BookAndPay;
            mBookAndPayBtn.Text = AppLocalization.Labels.appt_bookAndpay.ToLower();

            var tvFooterNotice = paymentInfoFooter.FindViewById<ThemeTextView>(Resource.Id.tvFooterNotice);
            tvFooterNotice.SetTextColor(theme.BGError);
            tvFooterNotice.Text = AppLocalization.Messages.appt_paymentMethodRequiredToBook_notice;

            mllAgreeToPolicy = paymentInfoFooter.FindViewById<LinearLayout>(Resource.Id.llAgreeToPolicy);
            mllPaymentWarning = paymentInfoFooter.FindViewById<LinearLayout>(Resource.Id.llPaymentWarning);

            mCBAgreeToPolicy = paymentInfoFooter.FindViewById<CheckBox>(Resource.Id.cbAgreeToPolicy);
            // Ticking or unticking the policy box re-evaluates both buttons, because
            // CheckEnableBookButton disables them while agreement is pending.
            mCBAgreeToPolicy.CheckedChange += (s, e) => {
                CheckEnableBookButton();
            };

            // Set here so that DownloadNeededData, called at the end of this method, passes its
            // guard.
            mViewsInitialized = true;
            // Empty padded container for the class-detail header; SetupClassDetail clears and
            // refills it on every ConfigurePage.
            mllClassDetailHeader = new LinearLayout(mActivity);
            mllClassDetailHeader.SetPadding(36, 30, 36, 30);
            mllClassDetailHeader.Orientation = Orientation.Vertical;

            mListView.AddHeaderView(mllClassDetailHeader);
            mListView.AddFooterView(paymentInfoFooter);

            // Only an appointment whose QuoteItemId is still 0 triggers the quote reservation and
            // payment-method load here; one that already carries a quote item skips it.
            if (mAppointment != null && mAppointment.QuoteItemId == 0) {
                DownloadNeededData();
            }
        }
        /// <summary>
        /// Only the payment row reacts (its id equals PricingAdapter.mPaymentCellIdentifier), and
        /// only when the company allows card payments. It clears the row's selected look and opens
        /// the payment-method picker.
        /// </summary>
        void ClickedPricingList(object sender, AdapterView.ItemClickEventArgs e) {
            if (e.Id == PricingAdapter.mPaymentCellIdentifier) {
                if (BookItApp.CurrentCompany.IsCardPaymentEnabled) {
                    e.View.ShowSelectedView(false);
                    ChoosePaymentCard();
                }
            }
        }
        /// <summary>
        /// Pay-later path for an appointment that already exists. With no payment chosen it alerts
        /// and then opens the picker. The amount is mPaymentToBePaid, replaced by the full deposit
        /// when IsDepositBeingPaid holds, and no prompt appears when the amount is 0. On
        /// confirmation a Type 1 method goes to PayForAppointment and any other type to
        /// PayByPayPal.
        /// </summary>
        private void TryPayForAppointment(object sender, EventArgs e) {
            if (mPaymentSelected == null) {
                mActivity.Alert(
                        AppLocalization.Labels.common_paymentRequired,
                        AppLocalization.Messages.common_paymentRequired_prompt,
                        () => {
                            ChoosePaymentCard();
                        });
                return;
            }

            var amt = mPaymentToBePaid;
            if (IsDepositBeingPaid(mAppointment)) {
                amt = mAppointment.PricingDetails.Deposit;
            }

            var amtString = StringFormatHelper.GetCurrency(amt);
            if (amt > 0) {
                var prompt = string.Format(AppLocalization.Messages.appt_pay_paymentPrompt,
                                      amtString);
                mActivity.Alert(
                    AppLocalization.Labels.pay_confirmPayment,
                    prompt,
                    AppLocalization.Labels.common_no,
                    AppLocalization.Labels.pay_payBtn,
                    null,
                    () => {
                        if (mPaymentSelected.Type == 1) {
                            PayForAppointment();
                        } else {
                            PayByPayPal();
                        }
                    });
            }
        }

        /// <summary>
        /// Charges the existing appointment on a worker thread with the selected method; the PayPal
        /// ids stay empty for card payments. Errors are keyed by appointment id as "service name -
        /// message", and a null result counts as a connection error. Back on the UI thread, a
        /// wizard moves to the success screen or cancels on failure. Outside a wizard the returned
        /// appointment replaces mAppointment and the page is redrawn.
        /// </summary>
        public void PayForAppointment(string pPaypalPaymentId = "", string pPaypalPayerId = "") {
            mBookAndPayBtn.ShowLoading();
            // appt holds the appointment as it was when the call started, so the request and any
            // error text refer to it even if mAppointment is reassigned meanwhile.
            var appt = mAppointment;
            var paymentErrors = new Dictionary<long, string>();
            ThreadPool.QueueUserWorkItem(async state => {
                BIAppointmentReturn appointmentReturn = null;
                var payResult = await WebHandler.Instance.PayForAppointment(
                    BookItApp.Auth,
                    appt.AppointmentId,
                    mPaymentSelected.Type,
                    mPaymentSelected.CardId,
                    pPaypalPaymentId,
                    pPaypalPayerId,
                    IsDepositBeingPaid(appt)
                    );
                if (payResult != null) {
                    if (!payResult.Success) {
                        paymentErrors.Add(appt.AppointmentId, string.Format("{0} - {1}", appt.ServiceName, payResult.Message));
                    } else {
                        appointmentReturn = payResult;
                    }
                } else {
                    paymentErrors.Add(appt.AppointmentId, string.Format("{0} - {1}", appt.ServiceName, AppLocalization.Labels.common_connectionError));
                }
                mActivity.RunOnUiThread(() => {
                    mBookAndPayBtn.HideLoading();
                    if (paymentErrors.Count == 0) {
                        if (AWController != null) {
                            ShowSuccessBookScreen();
                        } else {
                            if (appointmentReturn != null) {
                                // The server's appointment and quote rebuild mAppointment before
                                // RefreshPage, so the pricing rows show the returned figures; the
                                // cached schedule entry is updated from the same data.
                                mAppointment = CopyFromReturn(mAppointment, appointmentReturn.Appointments[0]);
                                mAppointment.ApplyQuoteItem(appointmentReturn.AppointmentQuote);
                                RefreshPage();
                                Data.UpdateClientAppointmentFromCache(BookItApp.Auth, new APPScheduleListItem(appointmentReturn.Appointments[0], ScheduleItemType.Appointment));
                            }
                            mActivity.ToastMessage(AppLocalization.Messages.appt_paid_success, ToastMessageStatus.Success);
                        }
                    } else {
                        // Inside a wizard a failed payment goes straight to
                        // TryCancelBecauseOfNonPayment, which cancels mAppointment on the server.
                        if (AWController != null) {
                            TryCancelBecauseOfNonPayment();
                        } else {
                            mActivity.Alert(
                                AppLocalization.Labels.appt_paymentNotProcessed,
                                string.Join("\n", paymentErrors.ToArray()),
                                () => {
                                    if (AWController != null) {
                                        TryCancelBecauseOfNonPayment();
                                    }
                                });
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Runs only inside a wizard. It cancels mAppointment with push disabled and a single-space
        /// note and title; a false or null result puts the appointment in the failed list. On
        /// success the item leaves the schedule cache and an alert offers OK, which closes the
        /// activity, or Try Again, which reserves a fresh quote. If cancelling failed, the user
        /// goes to the appointment's detail screen instead.
        /// </summary>
        public void TryCancelBecauseOfNonPayment() {
            if (AWController != null) {
                AWController.ShowLoading();
                ThreadPool.QueueUserWorkItem(async state => {
                    var failedToCancel = new List<APPAppointmentItem>();
                    var cancelledAppointments = new List<APPAppointmentItem>();
                    var req = new AppointmentUpdateRequest() {
                        AppointmentId = mAppointment.AppointmentId,
                        DisablePush = true,
                        AppointmentNote = " ",
                        NoteTitle = " "
                    };
                    var cancelRet = await WebHandler.Instance.CancelAppointment(BookItApp.Auth, req);
                    if (cancelRet != null) {
                        if (cancelRet.Success) {
                            cancelledAppointments.Add(mAppointment);
                        } else {
                            failedToCancel.Add(mAppointment);
                        }
                    } else {
                        failedToCancel.Add(mAppointment);
                    }
                    mActivity.RunOnUiThread(() => {
                        AWController.HideLoading();
                        if (failedToCancel.Count == 0) {
                            var scheduledItem = new APPScheduleListItem(mAppointment, ScheduleItemType.Appointment);
                            Data.RemoveScheduledItemFromCache(BookItApp.Auth, scheduledItem);
                            var title = AppLocalization.Labels.appt_paymentNotProcessed;
                            var message = string.Format(AppLocalization.Messages.appt_paymentRequired_notBooked,
                                                        StringFormatHelper.Get12HrTime(mAppointment.TimeFrom),
                                                        mAppointment.ServiceName);
                            mActivity.Alert(
                                title,
                                message,
                                AppLocalization.Labels.common_ok,
                                AppLocalization.Labels.common_tryAgain,
                                () => {
                                    mActivity.Finish();
                                },
                                () => {
                                    // Try Again clears the controller's quote and zeroes
                                    // AppointmentId and QuoteItemId before ReserveQuote. The
                                    // pricing adapter is then fed the newly reserved
                                    // PricingDetails.
                                    AWController.mCurrentQuote = null;
                                    AWController.ShowLoading();
                                    ThreadPool.QueueUserWorkItem(async state2 => {
                                        mAppointment.AppointmentId = 0;
                                        mAppointment.QuoteItemId = 0;
                                        await AWController.ReserveQuote(mAppointment, true);
                                        mActivity.RunOnUiThread(() => {
                                            mPricingAdapter.UpdateSource(new List<APPPricingDetails>() { mAppointment.PricingDetails });
                                            mPricingAdapter.NotifyDataSetChanged();
                                            AWController.HideLoading();
                                        });
                                    });
                                });
                        } else {
                            PromptForDelinquentAppointment(failedToCancel.First());
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Closes the wizard and opens the detail screen of the appointment that could not be
        /// cancelled.
        /// </summary>
        public void PromptForDelinquentAppointment(APPAppointmentItem pItem) {
            mActivity.Finish();
            AppointmentDetailActivity.OpenActivity(mActivity, pItem.AppointmentId, false);
        }

        /// <summary>
        /// Loads what the page needs once the view exists. It shows the controller's loading state
        /// and reserves a quote for mAppointment. It then reads the user's saved payment methods
        /// from local storage and, when none are stored and card payment is enabled, downloads
        /// them. UI steps go through RunOnUiThread while this method waits on tcs. It ends by
        /// picking a payment method, applying any discount already on the appointment, setting the
        /// buttons and calling RefreshPage.
        /// </summary>
        async Task DownloadNeededData() {
            if (!mViewsInitialized) return;

            var tcs = new TaskCompletionSource<bool>();
            mActivity.RunOnUiThread(() => {
                AWController.ShowLoading();
                tcs.TrySetResult(true);
            });
            tcs.Task.Wait();
            await AWController.ReserveQuote(mAppointment, true);
            mActivity.RunOnUiThread(() => {
                AWController.HideLoading();
                tcs.TrySetResult(true);
            });
            tcs.Task.Wait();

            var paySvc = await APPPaymentMethodService.NewService();
            mUserPaymentMethods = await paySvc.GetAllWithChildren(x => x.UserId == BookItApp.Auth.UserId, true);
            if (mUserPaymentMethods.Count == 0 && BookItApp.CurrentCompany.IsCardPaymentEnabled) {
                mUserPaymentMethods = await DataHelper.DownloadCustomerPaymentMethods(BookItApp.Auth);
            }
            var defaultCard = await paySvc.TryGetDefaultCard(BookItApp.Auth);
            // A method is picked only when none is chosen yet. With no earlier payment
            // transaction, the stored default card is preferred when cards are enabled; otherwise
            // a PayPal placeholder of Type 2 with an empty CardId is used when PayPal is enabled.
            // With an earlier transaction, the saved card whose CardId matches the transaction's
            // source is reselected, falling back to the PayPal placeholder. If neither option is
            // enabled, nothing is selected.
            mActivity.RunOnUiThread(() => {
                if (mPaymentSelected == null) {
                    if(mAppointment.PaymentTransaction == null) {
                        if (defaultCard != null && BookItApp.CurrentCompany.IsCardPaymentEnabled) {
                            SelectPaymentMethod(defaultCard);
                        } else if (BookItApp.CurrentCompany.IsPayPalEnabled) {
                            SelectPaymentMethod(new APPPaymentMethod() {
                                Type = 2,
                                CardId = ""
                            });
                        }
                    } else {
                        var isFound = false;
                        if (BookItApp.CurrentCompany.IsCardPaymentEnabled) {
                            foreach (var item in mUserPaymentMethods) {
                                if (item.CardId == mAppointment.PaymentTransaction.PaymentSource.CardId) {
                                    SelectPaymentMethod(item);
                                    isFound = true;
                                    break;
                                }
                            }
                        }
                        if (!isFound && BookItApp.CurrentCompany.IsPayPalEnabled) {
                            SelectPaymentMethod(new APPPaymentMethod() {
                                Type = 2,
                                CardId = ""
                            });
                        }
                    }
                }
                // A discount already on the appointment is copied into CouponId and the pricing
                // details, so the quote and the adapter's discount row agree.
                if (mAppointment.AppliedDiscount != null) {
                    mAppointment.CouponId = mAppointment.AppliedDiscount.DiscountId;
                    mAppointment.PricingDetails.AppliedDiscount = mAppointment.AppliedDiscount;
                    mPricingAdapter.UpdateSource(new List<APPPricingDetails> { mAppointment.PricingDetails });
                    mPricingAdapter.MarkChangedDetail(AppLocalization.Labels.common_pricing_discount);
                    mPricingAdapter.NotifyDataSetChanged();
                }
                CheckEnableBookButton();

                // When the wizard is redeeming from a package, Book becomes the main action and
                // Book-and-pay is hidden.
                if (AWController.mRedeemFromPackage != null) {
                    mBookBtn.IsPrimary = true;
                    mBookAndPayBtn.Visibility = ViewStates.Gone;
                }
                RefreshPage();
                tcs.TrySetResult(true);
            });
            tcs.Task.Wait();
        }

        /// <summary>
        /// Records the chosen method and pushes it to the adapter's payment row. For any type other
        /// than 2, the CardId becomes the appointment's PaymentId. The card is also added to an
        /// empty mUserPaymentMethods, because CheckEnableBookButton needs a non-empty list on the
        /// card path. The payment warning is hidden, since a method now exists.
        /// </summary>
        private void SelectPaymentMethod(APPPaymentMethod pItem) {
            mPaymentSelected = pItem;
            if (mPaymentSelected.Type != 2) {
                mAppointment.PaymentId = pItem.CardId;
                if (mUserPaymentMethods.Count == 0) {
                    mUserPaymentMethods.Add(pItem);
                }
            }
            mPricingAdapter.SelectPaymentMethod(pItem);
            mPricingAdapter.NotifyDataSetChanged();
            mllPaymentWarning.Visibility = ViewStates.Gone;
            CheckEnableBookButton();
        }

        /// <summary>
        /// Handler for Book-and-pay. Without a selected method it prompts and opens the picker.
        /// Otherwise it confirms using the amount from mPaymentToBePaid. On yes, a Type 2 method
        /// first goes through PayByPayPal, whose success callback books the appointment; a card
        /// books directly with payment required.
        /// </summary>
        public void BookAndPay(object sender, EventArgs args) {
            if (mPaymentSelected == null) {
                mActivity.Alert(
                        AppLocalization.Labels.common_paymentRequired,
                        AppLocalization.Messages.common_paymentRequired_prompt,
                        () => {
                            ChoosePaymentCard();
                        });
                return;
            }
            var amtString = StringFormatHelper.GetCurrency(mPaymentToBePaid);
            var prompt = string.Format(AppLocalization.Messages.appt_book_paymentPrompt, amtString);
            mActivity.Alert(
                AppLocalization.Labels.common_almostDone,
                prompt,
                AppLocalization.Labels.common_no,
                AppLocalization.Labels.common_yes,
                (Action)null,
                () => {
                    if (mPaymentSelected.Type == 2) { //paypal
                        PayByPayPal();
                    } else {
                        BookAppointment(pPaymentRequired: true);
                    }
                });


        }

        /// <summary>
        /// Books mAppointment on a worker thread, optionally with a payment request. Notifications
        /// are held from here until ShowSuccessBookScreen releases them. The request carries the
        /// wizard's current quote id (0 when there is none) and the consultation id the booking
        /// came from. On success the cache, local appointment and photo queue are updated. The flow
        /// ends in ContinueBookingResults, called directly or after QueueUpload.
        /// </summary>
        public void BookAppointment(bool pPaymentRequired, string pPaypalPaymentId = "", string pPaypalPayerId = "") {
            BookItApp.ShouldHoldNotications = true;

            // Both maps are keyed by appointment id with "service name - message" values;
            // ContinueBookingResults picks success, an error alert or cancellation from their
            // counts.
            var bookingErrors = new Dictionary<long, string>();
            var paymentErrors = new Dictionary<long, string>();
            if (pPaymentRequired) {
                mBookAndPayBtn.ShowLoading();
            } else {
                mBookBtn.ShowLoading();
            }
            ThreadPool.QueueUserWorkItem(async state => {
                var mre = new ManualResetEventSlim(false);
                var uploadedPhotos = new Dictionary<long, List<byte[]>>();
                var appt = mAppointment;
                appt.ClientId = BookItApp.Auth.UserId;
                var bookReq = appt.CreateBookingRequest(AWController.mCurrentQuote != null ? AWController.mCurrentQuote.QuoteId : 0);
                bookReq.Price = 0; //if payment is required at this point, it is either an existing quote that can be paid, or a pay at service scenario
                bookReq.InAppConsultId = AWController.mBookFromConsultationId;
                PurchaseAppointmentRequest paymentReq = null;
                // A payment request is attached only when there is something to pay and the caller
                // asked for payment. A card sends its CardId as a Stripe token. PayPal sends the
                // payer id as the token and the PayPal payment id as the transaction id, both
                // taken from the PayPal success callback.
                if (mPaymentToBePaid > 0) {
                    if (pPaymentRequired) {
                        if (mPaymentSelected.Type != 2) { 
                            paymentReq = new PurchaseAppointmentRequest() {
                                PaymentType = PaymentType.Stripe,
                                PaymentToken = mPaymentSelected.CardId,
                                TransactionUid = "",
                                IsDeposit = IsDepositBeingPaid(appt)
                            };
                        } else {
                            paymentReq = new PurchaseAppointmentRequest() {
                                PaymentType = PaymentType.PayPal,
                                PaymentToken = pPaypalPayerId,
                                TransactionUid = pPaypalPaymentId,
                                IsDeposit = IsDepositBeingPaid(appt)
                            };
                        }
                    }
                }
               
                var appointmentReturn = await WebHandler.Instance.BookAppointment(BookItApp.Auth, bookReq, paymentReq);
                if (appointmentReturn != null) {
                    if (appointmentReturn.Success) {
                        // Only the first returned appointment is used. It is added to the schedule
                        // cache, the reminder for its service is removed, and any consultation it
                        // was booked from is dropped from the cache.
                        if (appointmentReturn.Appointments.Count > 0) {
                            var scheduledItem = new APPScheduleListItem(appointmentReturn.Appointments[0], ScheduleItemType.Appointment);
                            Data.AddScheduledItemToCache(BookItApp.Auth, scheduledItem);
                            Data.RemoveReminderItemFromCache(BookItApp.Auth, scheduledItem.ServiceId);
                            if (AWController.mBookFromConsultationId > 0)
                                Data.RemoveInAppConsultationFromCache(BookItApp.Auth, AWController.mBookFromConsultationId);
                            // Photos are queued under the new server appointment id only when at
                            // least one exists; QueueUpload sends them after the booking has
                            // succeeded.
                            if (mAppointment.SpecialRequestPhotos != null) {
                                var photos = mAppointment.SpecialRequestPhotos.ToList<byte[]>();
                                if (mAppointment.SpecialRequestPhotos.Count > 0) {
                                    uploadedPhotos.Add(appointmentReturn.Appointments[0].AppointmentId, photos);
                                }
                            }
                            // Both the local appt and mAppointment are rebuilt from the server
                            // copy, keeping the local photos, so later steps use the new
                            // AppointmentId.
                            appt = CopyFromReturn(appt, appointmentReturn.Appointments[0]);
                            mAppointment = CopyFromReturn(mAppointment, appointmentReturn.Appointments[0]);
                            // EndBookingTime runs on the UI thread while the worker blocks on mre
                            // until that callback signals. Any exception here is swallowed, so the
                            // booking result is still reported.
                            try {
                                AWController.mCurrentQuote = null;
                                AWController.RunOnUiThread(() => {
                                    AWController.EndBookingTime();
                                    mre.Set();
                                });
                                mre.Wait();
                            } catch (Exception) { }
                        }
                    } else {
                        // A RequireValidEmail sub-status is not reported as an error. The spinners
                        // stop, the controller asks for an email, and the method returns. After
                        // the prompt, the quote is released and reserved again, both buttons
                        // return to their earlier enabled state, and the booking is retried with
                        // the same arguments if the prompt succeeded.
                        var subStatus = appointmentReturn.SubStatus;
                        if (subStatus == TelleLio.Models.Enums.ReturnCodes.RequireValidEmail.ToString()) {
                            AWController.RunOnUiThread(() => {
                                mBookAndPayBtn.HideLoading();
                                mBookBtn.HideLoading();
                                AWController.PromptEmailForAction((success) => {
                                    AWController.ShowLoadingPB();
                                    var enabledBookAndPay = mBookAndPayBtn.Enabled;
                                    var enabledBook = mBookBtn.Enabled;
                                    mBookAndPayBtn.DisableButton();
                                    mBookBtn.DisableButton();
                                    // The forms list is copied before the release and reassigned
                                    // after the new reservation, so the controller keeps the same
                                    // form items.
                                    var forms = AWController.mQuoteForms != null ? AWController.mQuoteForms.ToList<FormValidationItem>() : new List<FormValidationItem>();
                                    ThreadPool.QueueUserWorkItem(async state => {
                                        await AWController.ReleaseQuote(true);
                                        await AWController.ReserveQuote(mAppointment, true);
                                        mActivity.RunOnUiThread(() => {
                                            AWController.mQuoteForms = forms;
                                            AWController.HideLoadingPB();
                                            if (enabledBookAndPay) {
                                                mBookAndPayBtn.EnableButton();
                                            }
                                            if (enabledBook) {
                                                mBookBtn.EnableButton();
                                            }
                                            if (success) {
                                                BookAppointment(pPaymentRequired, pPaypalPaymentId, pPaypalPayerId);
                                            }
                                        });
                                    });

                                }, true);
                            });
                            return;
                        } else {
                            bookingErrors.Add(appt.AppointmentId, string.Format("{0} - {1}", appt.ServiceName, appointmentReturn.Message));
                        }
                    }
                } else {
                    bookingErrors.Add(appt.AppointmentId, string.Format("{0} - {1}", appt.ServiceName, AppLocalization.Labels.common_connectionError));
                }
                // After a failed booking the quote is released and reserved again, carrying the
                // form items across as in the email path, so a retry starts from a new
                // reservation.
                if (bookingErrors.Count > 0 && mAppointment != null) {
                    //refresh forms with new ids
                    var formsList = AWController.mQuoteForms.ToList<FormValidationItem>();
                    await AWController.ReleaseQuote(true);
                    await AWController.ReserveQuote(mAppointment, true);
                    AWController.mQuoteForms = formsList;
                }
                // With photos queued, the spinner stops and the controller's progress view
                // appears. ContinueBookingResults is passed to QueueUpload as its callback, so it
                // runs only after every photo has been attempted.
                if (uploadedPhotos.Count > 0) {
                    AWController.RunOnUiThread(() => {
                        if (pPaymentRequired) {
                            mBookAndPayBtn.HideLoading();
                        } else {
                            mBookBtn.HideLoading();
                        }
                        AWController.ShowProgressBar();
                        AWController.mProgressView.ShowProgress(AppLocalization.Labels.appt_preparingToBook);
                        mre.Set();
                    });
                    mre.Wait();
                    await QueueUpload(() => {
                        ContinueBookingResults(pPaymentRequired, bookingErrors, paymentErrors);
                    });
                } else {
                    ContinueBookingResults(pPaymentRequired, bookingErrors, paymentErrors);
                }
            });
        }
        
        /// <summary>
        /// Builds a new APPAppointmentItem from the server appointment and applies the first quote
        /// item when the returned quote has any. The local SpecialRequestPhotos are carried across
        /// as a new list, or an empty list when the local item had none. pLocal itself is not
        /// modified.
        /// </summary>
        public APPAppointmentItem CopyFromReturn(APPAppointmentItem pLocal, BIAppointment pReturned) {
            var appmt = new APPAppointmentItem();
            var photos = new List<byte[]>();
            if (pLocal.SpecialRequestPhotos != null) {
                photos = pLocal.SpecialRequestPhotos.ToList<byte[]>();
            }
            appmt = new APPAppointmentItem(pReturned);
            if (pReturned.Quote != null && pReturned.Quote.Items.Count > 0) {
                appmt.ApplyQuoteItem(pReturned.Quote.Items.First());
            }
            appmt.SpecialRequestPhotos = photos;
            return appmt;
        }

        /// <summary>
        /// Turns per-photo byte counts into one overall fraction. With 4000 bytes in total and a
        /// first photo of 1000, reports of 500 and 1000 give 0.125 and 0.25. When the second photo
        /// reports 200, 0.05 plus the completed 0 is below 0.25, so 0.25 becomes the completed
        /// base. Its 1000-byte report then gives 0.5, and the bar shows 50. Within one QueueUpload
        /// run the value never decreases.
        /// </summary>
        public void UploadProgress(long bytesUploaded, long totalBytes) {
            var currentUploadProgress = (bytesUploaded / (mTotalBytesToStream * 1.0));
            currentUploadProgress += mCompletedUploadProgress;
            if (currentUploadProgress > mCurrentUploadProgress) {
                mCurrentUploadProgress += (currentUploadProgress - mCurrentUploadProgress);
            } else {
                mCompletedUploadProgress = mCurrentUploadProgress;
            }
            // The calling thread blocks until the bar has been set on the UI thread.
            var tcs = new TaskCompletionSource<bool>();
            mActivity.RunOnUiThread(() => {
                AWController.mProgressView.SetProgress((int)(mCurrentUploadProgress * 100), true);
                tcs.TrySetResult(true);
            });
            tcs.Task.Wait();
        }

        /// <summary>
        /// Uploads each non-null request photo to the booked appointment, one after another. Each
        /// goes as a PNG named from a fixed prefix and the current tick count, with this fragment
        /// passed as the callbacks argument. Both progress fields are reset first. Whatever the
        /// upload results, pCallback runs on the UI thread once the loop ends.
        /// </summary>
        public async Task QueueUpload(Action pCallback) {
            var tcs = new TaskCompletionSource<bool>();
            mCurrentUploadProgress = 0;
            mCompletedUploadProgress = 0;
            int uploadSuccessCount = 0;
            int actualUploadAttempt = 0;
            mActivity.RunOnUiThread(() => {
                AWController.mProgressView.ShowProgress(AppLocalization.Labels.common_uploadPhotos);
                tcs.TrySetResult(true);
            });
            tcs.Task.Wait();
            foreach (var img in mAppointment.SpecialRequestPhotos) {
                actualUploadAttempt++;
                if (img != null) {
                    var imgName = "Lannenix_Appointment_" + string.Format("{0}.png", DateTime.Now.Ticks);
                    var mimeType = "image/png";

                    var ret = await WebHandler.Instance.UploadPhotoFor(BookItApp.Auth, this, imgName, mimeType, img, mAppointment.AppointmentId, null);
                    if (ret.Success) {
                        uploadSuccessCount++;
                    }
                }
            }
            mActivity.RunOnUiThread(() => {
                pCallback();
                tcs.TrySetResult(true);
            });
            tcs.Task.Wait();
        }

        /// <summary>
        /// Shows the request-submitted message when the class needs confirmation and the booked
        /// message otherwise. It then closes this activity and releases the notification hold that
        /// BookAppointment set.
        /// </summary>
        void ShowSuccessBookScreen() {
            var message = "";
            if (mAppointment.IsConfirmationRequired) {
                message = AppLocalization.Messages.class_request_submitSuccess;
            } else {
                message = AppLocalization.Messages.class_confirmed_bookSuccess;
            }
            ResultActivity.OpenActivity(
                mActivity,
                AppLocalization.Labels.common_thankYou,
                message
                );
            mActivity.Finish();
            BookItApp.ShouldHoldNotications = false;
        }


        /// <summary>
        /// Runs on the UI thread. With no errors and form pages present, each form is submitted
        /// through its fragment's handler, and the success screen waits for the Submitted callbacks
        /// wired in SetFormsList; with no forms it opens at once. Booking errors appear in one
        /// alert, with a no-charge note added for a Type 2 choice when no payment error was
        /// recorded. Payment errors alone lead to cancellation. The spinner of the starting button
        /// is always stopped.
        /// </summary>
        void ContinueBookingResults(bool pPaymentRequired, Dictionary<long, string> bookingErrors, Dictionary<long, string> paymentErrors) {
            mActivity.RunOnUiThread(() => {
                if (bookingErrors.Count == 0 && paymentErrors.Count == 0) {
                    if (AWController.mFormPageInstances != null && AWController.mFormPageInstances.Count > 0) {
                        foreach (FormExtPageCS form in AWController.mFormPageInstances) {
                            if (form != null) {
                                (mFragmentList.FirstOrDefault(x => x.Id == form.Index).MauiPageView._handler as CustomControls.Android.FormExtViewHandler).SubmitForm();
                            }
                        }
                    } else {
                        ShowSuccessBookScreen();
                    }
                } else if (bookingErrors.Count > 0) {
                    var allErrors = bookingErrors.Select(x => x.Value).ToList();
                    var paymentErrorsList = paymentErrors.Select(x => x.Value).ToList();
                    allErrors.AddRange(paymentErrorsList);
                    var stringerBell = string.Join("\n", allErrors.ToArray());
                    if (paymentErrorsList.Count == 0 && mPaymentSelected != null && mPaymentSelected.Type == 2) {
                        stringerBell += System.Environment.NewLine;
                        stringerBell += System.Environment.NewLine;
                        stringerBell += AppLocalization.Messages.appt_bookFailed_noChargeInfo;
                    }
                    mActivity.Alert(AppLocalization.Labels.appt_unableToBook, string.Join("\n", stringerBell), () => { });
                } else if (paymentErrors.Count > 0) {
                    TryCancelBecauseOfNonPayment();
                }
                if (pPaymentRequired) {
                    mBookAndPayBtn.HideLoading();
                } else {
                    mBookBtn.HideLoading();
                }
            });
        }

        /// <summary>
        /// Starts PayPal checkout for the current quote item; inside a wizard, a missing current
        /// quote stops it with an alert. The server call creates the PayPal payment, passing the
        /// deposit flag. On success the returned AuthUrl opens in a PayPalWebView that replaces
        /// fragment_content and goes on the back stack, so Back returns here. Otherwise the
        /// server's message or a connection-error alert is shown.
        /// </summary>
        public void PayByPayPal() {
            if (AWController != null && AWController.mCurrentQuote == null) {
                AWController.Alert(AppLocalization.Labels.appt_quoteISNull, AppLocalization.Messages.appt_quoteIsNull_Instruction);
                return;
            }
            var client = new PayPalApiClient();

            AWController.ShowLoading();

            ThreadPool.QueueUserWorkItem(async state => {
                BIPayPalReturn ret = new BIPayPalReturn();
                ret = await WebHandler.Instance.PPCreatePaymentWithQuote(BookItApp.Auth, AWController.mCurrentQuote.QuoteId, mAppointment.QuoteItemId, IsDepositBeingPaid(mAppointment));

                mActivity.RunOnUiThread(() => {
                    AWController.HideLoading();
                    if (ret != null) {
                        if (ret.Success) {
                            var paypalFrag = new MauiPageFragment(new PayPalWebView(ret.AuthUrl), 0);
                            // The client gets the wizard as its parent and this fragment as its
                            // result delegate; the Success, Error and Cancelled handlers are at
                            // the end of this class.
                            client.ParentController = AWController;
                            client.ResultDelegate = this;
                            var transaction = AWController.SupportFragmentManager.BeginTransaction();
                            transaction.Replace(Resource.Id.fragment_content, paypalFrag, "Paypal");
                            transaction.AddToBackStack("paypalFragment");
                            transaction.Commit();
                        } else {
                            mActivity.Alert(AppLocalization.Labels.common_error, ret.Message);
                        }
                    } else {
                        mActivity.Alert(AppLocalization.Labels.common_error, AppLocalization.Messages.paypal_couldNotConnect);
                    }
                });
            });
        }

        /// <summary>
        /// Opens PaymentMethodsActivity in selection mode; the chosen method returns as JSON in the
        /// "data" extra and is applied in OnActivityResult.
        /// </summary>
        public void ChoosePaymentCard() {
            var intent = new Intent(mActivity, typeof(PaymentMethodsActivity));
            intent.PutExtra("isForSelection", true);
            StartActivityForResult(intent, RESULT_SELECT_PAYMENT);
        }

        /// <summary>
        /// Shows the appointment's cancellation text. Agree ticks the policy box and re-checks the
        /// buttons; Close changes nothing.
        /// </summary>
        private void ViewCancellationPolicy(object sender, EventArgs e) {
            var msg = mAppointment.CancellationOptions.CancellationMessage;
            mActivity.Alert(
                AppLocalization.Labels.appt_cancellationPolicy_title,
                msg,
                AppLocalization.Labels.common_agree,
                AppLocalization.Labels.common_close,
                () => {
                    mCBAgreeToPolicy.Checked = true;
                    CheckEnableBookButton();
                },
                () => {

                });
        }


        /// <summary>
        /// Chooses which booking buttons show and which one is primary, checked in this order. A
        /// package redemption shows only Book. A payment-required appointment shows only
        /// Book-and-pay, labelled for deposit or full payment and for request or booking. A total
        /// of 0 shows only Book. Otherwise Book shows, and Book-and-pay joins it unless the class
        /// needs confirmation or payment is disabled; no-prepay companies and hidden prices also
        /// hide it.
        /// </summary>
        void ToggleBookButtons() {
            mBookBtn.IsPrimary = false;
            mBookAndPayBtn.IsPrimary = false;

            // Confirmation-required classes relabel both buttons as request actions; the
            // payment-required branch below may replace Book-and-pay's text again.
            if (mAppointment.IsConfirmationRequired) {
                mBookBtn.Text = AppLocalization.Labels.appt_submitRequest;
                mBookAndPayBtn.Text = AppLocalization.Labels.appt_submitAndPay;
            }

            // A null PackagePurchaseId compares as false here, so only a positive id counts as a
            // redemption.
            if (mAppointment.PackagePurchaseId > 0) { //for redemptions
                mBookBtn.Visibility = ViewStates.Visible;
                mBookBtn.EnableButton();
                mBookAndPayBtn.Visibility = ViewStates.Gone;
                mBookBtn.IsPrimary = true;
                mBookAndPayBtn.IsPrimary = false;
            } else if (mAppointment.IsPaymentRequired) {
                mBookBtn.Visibility = ViewStates.Gone;
                mBookBtn.DisableButton();
                mBookAndPayBtn.Visibility = ViewStates.Visible;
                mBookAndPayBtn.IsPrimary = true;
                if (mAppointment.IsDepositRequired) {
                    if (mAppointment.IsConfirmationRequired) {
                        mBookAndPayBtn.Text = AppLocalization.Labels.appt_submitAndPay_deposit;
                    } else {
                        mBookAndPayBtn.Text = AppLocalization.Labels.appt_bookAndpay_deposit;
                    }
                } else {
                    if (mAppointment.IsConfirmationRequired) {
                        mBookAndPayBtn.Text = AppLocalization.Labels.appt_submitAndPay_full;
                    } else {
                        mBookAndPayBtn.Text = AppLocalization.Labels.appt_bookAndpay_full;
                    }
                }
            } else if (mPricingAdapter.GetTotal() == 0) {
                mBookAndPayBtn.Visibility = ViewStates.Gone;
                mBookAndPayBtn.DisableButton();
                mBookBtn.Visibility = ViewStates.Visible;
                mBookBtn.IsPrimary = true;
            } else {
                // For example, a total of 40 with no confirmation, payment enabled and prepay
                // allowed leaves both buttons visible, with Book-and-pay primary.
                if (mAppointment.IsConfirmationRequired) {
                    mBookBtn.Visibility = ViewStates.Visible;
                    mBookBtn.IsPrimary = true;
                    mBookAndPayBtn.Visibility = ViewStates.Gone;
                    mBookAndPayBtn.DisableButton();
                } else {
                    mBookBtn.Visibility = ViewStates.Visible;
                    mBookBtn.IsPrimary = false;
                    mBookAndPayBtn.IsPrimary = true;
                    if (BookItApp.CurrentCompany.IsPaymentEnabled) {
                        mBookAndPayBtn.Visibility = ViewStates.Visible;
                    } else {
                        mBookAndPayBtn.Visibility = ViewStates.Gone;
                        mBookAndPayBtn.DisableButton();
                    }
                }
                if (BookItApp.CurrentCompany.NoPrePay || mAppointment.PricingDetails.HidePrice) {
                    mBookAndPayBtn.Visibility = ViewStates.Gone;
                }
            }

            // Disabled payments hide Book-and-pay whichever branch ran above.
            if (!BookItApp.CurrentCompany.IsPaymentEnabled) {
                mBookAndPayBtn.Visibility = ViewStates.Gone;
            }

            // Primary status is settled last from visibility alone, so exactly one button ends up
            // primary.
            if (mBookAndPayBtn.Visibility == ViewStates.Gone) {
                mBookAndPayBtn.IsPrimary = false;
                mBookBtn.IsPrimary = true;
            } else {
                mBookAndPayBtn.IsPrimary = true;
                mBookBtn.IsPrimary = false;
            }

            CheckEnableBookButton();
        }

        /// <summary>
        /// Computes separate enable flags: payValid for Book-and-pay and bookValid for Book.
        /// </summary>
        void CheckEnableBookButton() {
            var payValid = true;
            // When payment is required, paying needs payment enabled for the company, a usable
            // channel (cards with at least one saved method, or PayPal) and a selected method.
            // When it is not required, only a selected method is needed. For example, cards
            // enabled with no saved methods and PayPal disabled leaves Book-and-pay disabled.
            if (mAppointment.IsPaymentRequired) {
                if (BookItApp.CurrentCompany.IsPaymentEnabled) {
                    if (BookItApp.CurrentCompany.IsCardPaymentEnabled && mUserPaymentMethods.Count > 0) {
                        if (mPaymentSelected != null) {
                            payValid = true;
                        } else {
                            payValid = false;
                        }
                    } else if (BookItApp.CurrentCompany.IsPayPalEnabled) {
                        if (mPaymentSelected != null) {
                            payValid = true;
                        } else {
                            payValid = false;
                        }
                    } else {
                        payValid = false;
                    }
                } else {
                    payValid = false;
                }
            } else {
                if (mPaymentSelected == null) {
                    payValid = false;
                } else {
                    payValid = true;
                }
            }
            // Book is blocked only when IsPaymentMethodRequired is true and nothing is selected.
            var bookValid = IsPaymentMethodRequired() ? (IsPaymentMethodRequired() && mPaymentSelected != null) : true;
            // An unticked required policy agreement, or any invalid embedded form, disables both
            // buttons regardless of the payment checks.
            if (mAppointment.CancellationOptions != null && mAppointment.CancellationOptions.CancellationToBeAgreed && mCBAgreeToPolicy.Checked == false) {
                payValid = false;
                bookValid = false;
            }
            if (AWController != null && AWController.mQuoteForms != null && !AWController.CheckIfFormsValid()) {
                payValid = false;
                bookValid = false;
            }
            if (payValid) {
                mBookAndPayBtn.EnableButton();
            } else {
                mBookAndPayBtn.DisableButton();
            }
            if (bookValid) {
                mBookBtn.EnableButton();
            } else {
                mBookBtn.DisableButton();
            }
        }

        /// <summary>
        /// Each time the wizard resumes this page, the adapter and layout are rebuilt from
        /// mAppointment.
        /// </summary>
        public override void OnResumeFragment() {
            base.OnResumeFragment();
            RefreshPage();
        }
        /// <summary>
        /// Redraws the class header and forms and sets the buttons. The policy row shows only when
        /// the appointment needs agreement. Outside a wizard the checkbox is disabled, so the
        /// policy can be read but not agreed again. Inside a wizard, a payment warning appears when
        /// card payments are enabled, acceptance is required and the cancellation charge is above
        /// 0, unless a payment method is already chosen.
        /// </summary>
        public void ConfigurePage() {
            var theme = BookItApp.Theme;

            if (mViewsInitialized) {
                SetupClassDetail();
                ToggleBookButtons();
                var hasCancellationFees = mAppointment.CancellationOptions != null;

                mllAgreeToPolicy.Visibility = ViewStates.Gone;
                mllPaymentWarning.Visibility = ViewStates.Gone;
                if (hasCancellationFees && mAppointment.CancellationOptions.CancellationToBeAgreed) {
                    mllAgreeToPolicy.Visibility = ViewStates.Visible;
                    if (AWController == null) {
                        mCBAgreeToPolicy.Enabled = false;
                    } else {
                        if (BookItApp.CurrentCompany.IsCardPaymentEnabled && mAppointment.CancellationOptions.CancellationAcceptanceRequired && mAppointment.CancellationOptions.CancellationCharge > 0) {
                            mllPaymentWarning.Visibility = ViewStates.Visible;
                            if (mPaymentSelected != null) {
                                mllPaymentWarning.Visibility = ViewStates.Gone;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the wizard's request item into mAppointment on the UI thread, attaching the
        /// package to redeem when the wizard has one, and then calls DownloadNeededData.
        /// </summary>
        public override async Task GetPrereqData() {

            var tcs = new TaskCompletionSource<bool>();
            mActivity.RunOnUiThread(() => {
                var request = AWController.mRequestItem;
                if (AWController.mRedeemFromPackage != null) {
                    request.RedeemablePackage = AWController.mRedeemFromPackage;
                }
                mAppointment = request;
                tcs.TrySetResult(true);
            });
            tcs.Task.Wait();

            DownloadNeededData();
        }

        /// <summary>
        /// Creates a new PricingAdapter on each call from the single PricingDetails of
        /// mAppointment, together with the payment-method requirement, status and current
        /// selection, and attaches it to the list. ConfigurePage then updates the rest of the page.
        /// </summary>
        public void RefreshPage() {
            if (mViewsInitialized) {
                var coll = new List<APPPricingDetails> {mAppointment.PricingDetails};
                mPricingAdapter = new PricingAdapter(mActivity, coll, IsPaymentMethodRequired(), mAppointment.Status, mPaymentSelected, this);
                mListView.Adapter = mPricingAdapter;
                mPricingAdapter.NotifyDataSetChanged();
                ConfigurePage();
            }
        }

        /// <summary>
        /// A method is required only when the appointment needs a credit card and either a
        /// cancellation charge above 0 applies or payment is required with a total above 0. For
        /// example, a required card with no cancellation options, payment required and a total of 0
        /// gives false.
        /// </summary>
        bool IsPaymentMethodRequired() {
            var required = false;
            if (mAppointment.IsCreditCardRequired) {
                if (mAppointment.CancellationOptions != null && mAppointment.CancellationOptions.CancellationCharge > 0) {
                    required = true; //cancellation charge for no shows/cancels
                } else if (mAppointment.IsPaymentRequired && mAppointment.PricingDetails.Total > 0) {
                    required = true;
                }
            }
            return required;
        }


        /// <summary>
        /// Replaces the header with a freshly inflated appointment row bound through
        /// ClassDetailView. The holder is kept in mClassViewHolder for the package-selection
        /// result, and the embedded forms are rebuilt.
        /// </summary>
        public void SetupClassDetail() {
            mllClassDetailHeader.RemoveAllViews();
            var header = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.content_listitem_appointment, null);
            var holder = new ClassDetailView(header);
            holder.SetContent(mActivity, mAppointment, false, this);
            header.Tag = holder;
            mClassViewHolder = holder;
            mllClassDetailHeader.AddView(header);

            SetFormsList(mAppointment);
        }

        /// <summary>
        /// Rebuilds one embedded web form for each item in the wizard's mQuoteForms, stacking each
        /// in its own FrameLayout inside mllFormsContainer. Each container starts 10 pixels tall at
        /// full width and grows when its page reports a height. All fragments go into one
        /// transaction committed after the loop. Nothing happens outside a wizard or when
        /// mQuoteForms is null; an empty list only clears the containers and page lists.
        /// </summary>
        public void SetFormsList(APPAppointmentItem pAppt) {
            if (AWController != null && AWController.mQuoteForms != null) {
                if (AWController.mQuoteForms.Count > 0) {
                    pbFormsLoader.Visibility = ViewStates.Visible;
                    mllFormsContainer.RemoveAllViews();
                    AWController.mFormWebViewContainers = new Dictionary<long, FrameLayout>();
                    AWController.mFormPageInstances = new List<FormExtPageCS>();
                    mFragmentList = new List<MauiPageFragment>();
                    var fragmentTrans = AWController.SupportFragmentManager.BeginTransaction();
                    int prevId = 0;
                    int index = 0;
                    foreach (var item in AWController.mQuoteForms) {
                        // index is 1-based and serves as both the page's Index and the fragment's
                        // Id; ContinueBookingResults relies on that match to find each page's
                        // fragment.
                        index += 1;
                        item.PageInstance = new FormExtPageCS();
                        item.PageInstance.SetUri(item.FormUrl);
                        item.PageInstance.Index = index;
                        var newFragment = new MauiPageFragment(item.PageInstance, index);
                        mFragmentList.Add(newFragment);
                        var container = new FrameLayout(mActivity);
                        // The view id is a fixed offset plus the form's own Index. Each form
                        // therefore needs a distinct Index for the Below rules to work, and
                        // because the container dictionary's Add throws on a repeated key.
                        container.Id = 101 + (int)item.Index;
                        var layoutParams = new RelativeLayout.LayoutParams(-1, 10);
                        // Each container is anchored below the previous one; the first aligns to
                        // the top of the forms container.
                        if (prevId > 0) {
                            layoutParams.AddRule(LayoutRules.Below, prevId);
                        } else {
                            layoutParams.AddRule(LayoutRules.AlignParentTop);
                        }
                        container.LayoutParameters = layoutParams;
                        container.SetBackgroundColor(Android.Graphics.Color.White);
                        mllFormsContainer.AddView(container);
                        fragmentTrans.Add(container.Id, newFragment, item.FormUrl);
                        AWController.mFormWebViewContainers.Add(item.Index, container);
                        // Resize converts the page's reported height to pixels after adding 50. A
                        // report of 400 on a density of 2.0 gives (400 + 50) × 2 = 900 pixels. The
                        // first resize also hides the forms spinner.
                        item.PageInstance.Resize = height => {
                            mActivity.RunOnUiThread(() => {
                                pbFormsLoader.Visibility = ViewStates.Gone;
                                int newHeight = (int)((height + 50) * mActivity.Resources.DisplayMetrics.Density); // increased height to stop scroll bars from popping up
                                AWController.mFormWebViewContainers[item.Index].LayoutParameters.Height = newHeight;
                                mllFormsContainer.Invalidate();
                                AWController.mFormWebViewContainers[item.Index].Invalidate();
                                if (View != null) {
                                    View.RequestLayout();
                                    View.Invalidate();
                                }
                            });
                        };
                        // Validation stores the page's validity on its form item and re-checks the
                        // buttons, which stay disabled while any form is invalid.
                        item.PageInstance.Validation = isValid =>
                        {
                            mActivity.RunOnUiThread(() =>
                            {
                                AWController.mQuoteForms.First(r => r.Index == item.Index).IsValid = isValid;
                                CheckEnableBookButton();
                            });
                        };
                        // While a form is being touched, the list view is told not to intercept
                        // touches, so scrolling inside the form does not scroll the list; TouchEnd
                        // hands scrolling back.
                        item.PageInstance.TouchStart = () => {
                            mListView.RequestDisallowInterceptTouchEvent(true);
                        };
                        item.PageInstance.TouchEnd = () => {
                            mListView.RequestDisallowInterceptTouchEvent(false);
                        };
                        // Submitted marks its form as submitted and opens the success screen once
                        // the controller's CheckIfFormsSubmitted returns true; this completes the
                        // flow that ContinueBookingResults started.
                        item.PageInstance.Submitted = () => {
                            mActivity.RunOnUiThread(() => {
                                AWController.mQuoteForms.First(r => r.Index == item.Index).IsSubmitted = true;
                                if (AWController.CheckIfFormsSubmitted()) {
                                    ShowSuccessBookScreen();
                                }
                            });
                        };
                        mllFormsContainer.RequestDisallowInterceptTouchEvent(true);
                        container.RequestDisallowInterceptTouchEvent(true);
                        prevId = container.Id;
                        AWController.mFormPageInstances.Add(item.PageInstance);
                    }
                    fragmentTrans.Commit();

                } else {
                    mllFormsContainer.RemoveAllViews();
                    AWController.mFormWebViewContainers = new Dictionary<long, FrameLayout>();
                    AWController.mFormPageInstances = new List<FormExtPageCS>();
                }
            }
        }

        /// <summary>
        /// Applies pDiscount only if it is among the appointment's available coupons, then reserves
        /// the quote again so pricing reflects it. The adapter highlights the DISCOUNT and TOTAL
        /// rows, and a toast names the code.
        /// </summary>
        public void RedeemCoupon(BIServiceDiscount pDiscount, LoadingButton pButton) {
            pButton.ShowLoading();
            ThreadPool.QueueUserWorkItem(async state => {
                var currentDiscounts = mAppointment.PricingDetails.AvailableCoupons;
                if (currentDiscounts.Any(x => x.DiscountId == pDiscount.DiscountId)) {
                    mAppointment.CouponId = pDiscount.DiscountId;
                    mAppointment.PricingDetails.AppliedDiscount = pDiscount;
                    await AWController.ReserveQuote(mAppointment, true);
                }
                mActivity.RunOnUiThread(() => {
                    pButton.HideLoading();
                    mPricingAdapter.UpdateSource(new List<APPPricingDetails> { mAppointment.PricingDetails });
                    mPricingAdapter.MarkChangedDetail("DISCOUNT");
                    mPricingAdapter.MarkChangedDetail("TOTAL");
                    mListView.Invalidate();
                    mPricingAdapter.NotifyDataSetChanged();
                    var message = string.Format(AppLocalization.Messages.appt_discount_appliedCode, pDiscount.DiscountCode);
                    mActivity.ToastMessage(message, ToastMessageStatus.Success);
                });
            });
        }

        /// <summary>
        /// Removes any coupon from the appointment and its pricing, reserves the quote again and
        /// refreshes the rows.
        /// </summary>
        public void UnredeemCoupons(LoadingButton pButton) {
            pButton.ShowLoading();
            ThreadPool.QueueUserWorkItem(async state => {
                mAppointment.CouponId = null;
                mAppointment.PricingDetails.AppliedDiscount = null;
                await AWController.ReserveQuote(mAppointment, true);
                mActivity.RunOnUiThread(() => {
                    pButton.HideLoading();
                    mPricingAdapter.UpdateSource(new List<APPPricingDetails> { mAppointment.PricingDetails });
                    mListView.Invalidate();
                    mPricingAdapter.NotifyDataSetChanged();
                    var message = string.Format(AppLocalization.Messages.appt_discount_removeCode);
                    mActivity.ToastMessage(message, ToastMessageStatus.Info);
                });
            });
        }

        /// <summary>
        /// Applies a package or membership to the appointment. With several packages and none
        /// specified, it opens SelectListActivity and returns true; the choice comes back through
        /// OnActivityResult, which calls this method again with the chosen package. A missing or
        /// non-redeemable package shows an alert and returns false. Otherwise the package ids are
        /// set, any coupon is cleared, the quote is reserved again, and the header and forms are
        /// refreshed.
        /// </summary>
        public bool RedeemFromPackage(APPAppointmentItem pAppt, LoadingButton pButton, ThemeTextView pLabel, bool pAnimate, APPUserPackages pRedeemSpecificPackage) {
            if (pAppt.PackagesAvailableIn.Count > 1) {
                if (pRedeemSpecificPackage != null) {
                    if (pAnimate) {
                        pButton.ShowLoading();
                    }
                    var package = pAppt.PackagesAvailableIn.Where(x => x.PackagePurchaseId == pRedeemSpecificPackage.PackagePurchaseId).FirstOrDefault();
                    if (package == null) {
                        mActivity.RunOnUiThread(() => {
                            mActivity.Alert(AppLocalization.Labels.package_cannotRedeem, AppLocalization.Messages.package_redeem_unavailableForApptDate);
                            pButton.HideLoading();
                        });
                        return false;
                    } else {
                        if (!package.PackageOptions.IsRedeemable) {
                            mActivity.RunOnUiThread(() => {
                                mActivity.Alert(AppLocalization.Labels.package_cannotRedeem, AppLocalization.Messages.package_redeem_unavailableForApptDate);
                                pButton.HideLoading();
                            });
                            return false;
                        }
                        // A package and a coupon are never kept together: setting the package
                        // clears CouponId and the applied discount before the new reservation.
                        mAppointment.PackageId = package.PackageId;
                        mAppointment.PackagePurchaseId = package.PackagePurchaseId;
                        mAppointment.RedeemablePackage = pRedeemSpecificPackage;
                        mAppointment.CouponId = null;
                        mAppointment.PricingDetails.AppliedDiscount = null;

                        ThreadPool.QueueUserWorkItem(async state => {
                            await AWController.ReserveQuote(mAppointment, true);
                            mActivity.RunOnUiThread(() => {
                                pButton.HideLoading();
                                ShowRedeemPackageChanges(pButton, pLabel, mAppointment, pAnimate);
                                SetFormsList(mAppointment);
                            });
                        });
                    }
                } else {
                    var intent = new Intent(mActivity, typeof(SelectListActivity));
                    List<SelectListItem> items = pAppt.PackagesAvailableIn.Select(x =>
                        new SelectListItem(x.PackagePurchaseId, x.PackageName, "", null, "")).ToList();
                    intent.PutExtra("items", JsonConvert.SerializeObject(items));
                    intent.PutExtra("instructions", AppLocalization.Messages.package_redeem_choosePackage);
                    // Only the service, start time and staff id are serialized as the sender;
                    // OnActivityResult reads a "sender" extra from the result and needs it to be
                    // non-null.
                    var sender = new APPAppointmentItem() {
                        ServiceId = pAppt.ServiceId,
                        TimeFrom = pAppt.TimeFrom,
                        Staff = new BIEmployee() {
                            EmployeeId = pAppt.Staff.EmployeeId
                        }
                    };
                    intent.PutExtra("sender", JsonConvert.SerializeObject(sender));
                    StartActivityForResult(intent, RESULT_SELECT_PACKAGE);
                }
            } else {
                // With at most one package, the first one is used, and an empty list ends in the
                // cannot-redeem alert. On this path the user's packages are fetched again before
                // the reservation.
                if (pAnimate) {
                    pButton.ShowLoading();
                }
                var package = pAppt.PackagesAvailableIn.FirstOrDefault();

                if (package == null) {
                    mActivity.RunOnUiThread(() => {
                        mActivity.Alert(AppLocalization.Labels.package_cannotRedeem, AppLocalization.Messages.package_redeem_unavailableForApptDate);
                        pButton.HideLoading();
                    });
                    return false;
                } else {
                    if (!package.PackageOptions.IsRedeemable) {
                        mActivity.RunOnUiThread(() => {
                            mActivity.Alert(AppLocalization.Labels.package_cannotRedeem, AppLocalization.Messages.package_redeem_unavailableForApptDate);
                            pButton.HideLoading();
                        });
                        return false;
                    }
                    mAppointment.PackageId = package.PackageId;
                    mAppointment.PackagePurchaseId = package.PackagePurchaseId;
                    mAppointment.RedeemablePackage = pRedeemSpecificPackage;
                    mAppointment.CouponId = null;
                    mAppointment.PricingDetails.AppliedDiscount = null;

                    ThreadPool.QueueUserWorkItem(async state => {
                        await DataHelper.GetMyPackages(BookItApp.Auth);
                        await AWController.ReserveQuote(mAppointment, true);
                        mActivity.RunOnUiThread(() => {
                            pButton.HideLoading();
                            ShowRedeemPackageChanges(pButton, pLabel, mAppointment, pAnimate);
                            SetFormsList(mAppointment);
                        });
                    });
                }
            }
            return true;
        }

        /// <summary>
        /// Drops the package from the appointment and from the wizard's redeem setting, then
        /// reserves the quote again. It recomputes whether a payment method is needed for the
        /// adapter and resets the package button, label, booking buttons and forms. It always
        /// returns true.
        /// </summary>
        public bool UnRedeemFromPackage(APPAppointmentItem pAppt, LoadingButton pButton, ThemeTextView pLabel) {
            if (AWController != null) {
                AWController.mRedeemFromPackage = null;
            }
            var theme = BookItApp.Theme;
            mAppointment.PackageId = null;
            mAppointment.PackagePurchaseId = null;
            mAppointment.RedeemablePackage = null;
            pButton.ShowLoading();

            ThreadPool.QueueUserWorkItem(async state => {
                await AWController.ReserveQuote(mAppointment, true);
                mActivity.RunOnUiThread(() => {
                    pButton.HideLoading();
                    mPricingAdapter.UpdateSourceAndPaymentRequirement(new List<APPPricingDetails> { mAppointment.PricingDetails }, IsPaymentMethodRequired(), mPaymentSelected);
                    mPricingAdapter.NotifyDataSetChanged();
                    mActivity.ToastMessage(AppLocalization.Messages.package_unredeem_success, ToastMessageStatus.Info);

                    ShowUnredeemPackageChanges(pButton, pLabel, mAppointment, true);
                    ToggleBookButtons();
                    SetFormsList(mAppointment);
                });
            });
            return true;
        }

        /// <summary>
        /// Updates the pricing with the package applied and highlights the TOTAL and REDEEMED rows.
        /// It shows the package name and a redeemed label, with membership wording for a membership
        /// package, in the success colour. The toast appears only when pAnimate is true.
        /// </summary>
        public void ShowRedeemPackageChanges(LoadingButton pButton, ThemeTextView pLabel, APPAppointmentItem pAppt, bool pAnimate) {
            mPricingAdapter.UpdateSourceAndPaymentRequirement(new List<APPPricingDetails> { mAppointment.PricingDetails }, IsPaymentMethodRequired(), mPaymentSelected);
            mPricingAdapter.MarkChangedDetail("TOTAL");
            mPricingAdapter.MarkChangedDetail("REDEEMED");
            mPricingAdapter.NotifyDataSetChanged();
            pLabel.Text = pAppt.AppliedPackageName;
            pButton.Text = AppLocalization.Labels.pkg_redeemed_from_package;
            if (pAppt.AppliedPackageType == Package.PackageTypes.Membership) {
                pButton.Text = AppLocalization.Labels.pkg_redeemed_from_membership;
            }
            pButton.SetBackgroundColor(BookItApp.Theme.BGSuccess);
            pButton.SetTextColor(Android.Graphics.Color.White);
            if (pAnimate) {
                mActivity.ToastMessage(AppLocalization.Messages.package_redeem_success, ToastMessageStatus.Success);
            }
            ToggleBookButtons();
        }

        /// <summary>
        /// Restores the redeem button and label. The label shows the only package's name, or a
        /// choose-from-options prompt otherwise. The button reads package-or-membership when
        /// several packages include a membership, membership when every package is one, and package
        /// otherwise. Because All is true on an empty list, having no packages gives the membership
        /// text.
        /// </summary>
        public void ShowUnredeemPackageChanges(LoadingButton pButton, ThemeTextView pLabel, APPAppointmentItem pAppt, bool pAnimate) {
            mPricingAdapter.UpdateSourceAndPaymentRequirement(new List<APPPricingDetails> { mAppointment.PricingDetails }, IsPaymentMethodRequired(), mPaymentSelected);
            mPricingAdapter.NotifyDataSetChanged();

            pButton.Text = AppLocalization.Labels.package_redeemFromPackage.ToLower();
            pButton.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, null, null);
            pButton.IsPrimary = false;
            if (pAppt.PackagesAvailableIn.Count == 1) {
                pLabel.Text = pAppt.PackagesAvailableIn.First().PackageName;
            } else {
                pLabel.Text = AppLocalization.Labels.pkg_select_from_options.ToLower();
            }
            if (pAppt.PackagesAvailableIn.Count > 1 && pAppt.PackagesAvailableIn.Any(r => r.PackageType == Package.PackageTypes.Membership)) {
                pButton.Text = AppLocalization.Labels.pkg_redeem_from_package_membership;
            } else {
                if (pAppt.PackagesAvailableIn.All(r => r.PackageType == Package.PackageTypes.Membership)) {
                    pButton.Text = AppLocalization.Labels.pkg_redeem_from_membership;
                } else {
                    pButton.Text = AppLocalization.Labels.pkg_redeem_from_package;
                }
            }
            ToggleBookButtons();
        }
        /// <summary>
        /// Results from cancelled or failed child activities are ignored.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data) {
            if (resultCode != (int)Result.Ok)
                return;

            switch (requestCode) {
                case RESULT_SELECT_PACKAGE:
                    // The selected item's Id is matched against the package purchase ids after a
                    // fresh download. The matching package, or null if none matches, is passed to
                    // RedeemFromPackage; there a null package on an appointment with several
                    // packages opens the picker again.
                    var item = JsonConvert.DeserializeObject<SelectListItem>(data.Extras.GetString("data"));
                    var sender = JsonConvert.DeserializeObject<APPAppointmentItem>(data.Extras.GetString("sender"));

                    if (sender != null && mClassViewHolder != null) {
                        mClassViewHolder.btnRedeemFromPackage.ShowLoading();
                        ThreadPool.QueueUserWorkItem(async state => {
                            var userPackage = await DataHelper.DownloadMyPackages(BookItApp.Auth);

                            var availableAtStore = userPackage.FirstOrDefault(x => x.PackagePurchaseId == item.Id);

                            mActivity.RunOnUiThread(() => {
                                mClassViewHolder.btnRedeemFromPackage.HideLoading();
                                RedeemFromPackage(
                                    mClassViewHolder.mItem,
                                    mClassViewHolder.btnRedeemFromPackage,
                                    mClassViewHolder.tvPackageLabel,
                                    true,
                                    availableAtStore);
                            });
                        });
                    }
                    break;
                // The chosen payment method arrives as JSON and goes through SelectPaymentMethod,
                // which updates the adapter and buttons.
                case RESULT_SELECT_PAYMENT:
                    var payment = JsonConvert.DeserializeObject<APPPaymentMethod>(data.Extras.GetString("data"));
                    SelectPaymentMethod(payment);
                    break;
                default:
                    break;
            }
        }

        #region Delegates
        /// <summary>
        /// On PayPal approval, a wizard books with payment using the PayPal ids; otherwise the
        /// existing appointment is paid.
        /// </summary>
        void IPayPalResultDelegate.Success(string pPayerId, string pPaymentId, object pSender) {
            if (AWController != null) { //new booking
                BookAppointment(true, pPaymentId, pPayerId);
            } else {
                PayForAppointment(pPaymentId, pPayerId);
            }
        }

        /// <summary>
        /// A PayPal error is only shown to the user; no booking or payment call follows.
        /// </summary>
        void IPayPalResultDelegate.Error(string pError) {
            mActivity.Alert(AppLocalization.Labels.appt_paymentNotAuthorized, pError);
        }

        void IPayPalResultDelegate.Cancelled() {

        }

        /// <summary>
        /// Leaves the appointment with neither a coupon nor a package; used before applying a promo
        /// code and after a failed one.
        /// </summary>
        void ClearRedemptionsAndDiscounts(APPAppointmentItem pAppt) {
            pAppt.CouponId = null;
            pAppt.PricingDetails.AppliedDiscount = null;
            pAppt.PackageId = null;
            pAppt.PackagePurchaseId = null;
            pAppt.RedeemablePackage = null;
        }


        /// <summary>
        /// Shows or hides the promo-code entry in the adapter and clears its applied-code state. If
        /// the appointment has a coupon or a package, both are removed and the quote is reserved
        /// again before the rows refresh.
        /// </summary>
        void IRedeemableAppointmentDelegate.TogglePromoCode(bool pShow) {
            mPricingAdapter.ClearPromoApplied();
            mPricingAdapter.mUsePromoCode = pShow;
            AWController.ShowLoading();
            ThreadPool.QueueUserWorkItem(async state => {
                if (mAppointment.CouponId.HasValue || mAppointment.PackagePurchaseId.HasValue) {
                    ClearRedemptionsAndDiscounts(mAppointment);
                    await AWController.ReserveQuote(mAppointment, false);
                }
                mActivity.RunOnUiThread(() => {
                    AWController.HideLoading();
                    mPricingAdapter.UpdateSource(new List<APPPricingDetails> { mAppointment.PricingDetails });
                    mListView.Invalidate();
                    mPricingAdapter.NotifyDataSetChanged();
                });
            });
        }

        /// <summary>
        /// An empty code is ignored. Otherwise the keyboard is hidden and the code is checked on
        /// the server against the service, time, quantity, location, staff, add-ons and quote item.
        /// </summary>
        void IRedeemableAppointmentDelegate.TryApplyPromoCode(EditText pTextField, string pCode) {
            if (string.IsNullOrEmpty(pCode)) {
                return;
            }
            pTextField.ClearFocus();
            var inputMethodManager = (InputMethodManager)AWController.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(pTextField.WindowToken, 0);
            AWController.ShowLoading();
            ThreadPool.QueueUserWorkItem(async state => {
                // The location is the store location id, else the mobile location's starting id,
                // else null. Add-ons are sent as a list of ids, or null when none are selected.
                var ret = await WebHandler.Instance.CheckPromoCode(
                    BookItApp.Auth,
                    pCode,
                    mAppointment.ServiceId,
                    true,
                    0,
                    BookItApp.Auth.UserId,
                    mAppointment.AppointmentDate,
                    mAppointment.TimeFrom,
                    mAppointment.TimeTo,
                    mAppointment.Qty,
                    mAppointment.StoreLocation != null ? (long?)mAppointment.StoreLocation.LocationId : mAppointment.MobileLocationDistance != null ? (long?)mAppointment.MobileLocationDistance.FromLocationId : null,
                    mAppointment.Staff?.EmployeeId,
                    mAppointment.SelectedAddOns != null && mAppointment.SelectedAddOns.Count > 0 ?
                        mAppointment.SelectedAddOns.Select<BIAddOn, long>(r => r.AddOnId).ToList() : null,
                    mAppointment.QuoteItemId
                    );

                // A valid code replaces any package or coupon with the returned discount and sets
                // a success message; if the follow-up reservation fails, the message and discount
                // are cleared again. An invalid code shows the server's message, or a generic
                // retry message when no result came back.
                if (ret != null && ret.Success) {
                    ClearRedemptionsAndDiscounts(mAppointment);
                    mAppointment.CouponId = ret.Discount.DiscountId;
                    mAppointment.PricingDetails.AppliedDiscount = ret.Discount;
                    mPricingAdapter.mPromoCodeApplied = pCode;
                    mPricingAdapter.mIsPromoCodeValid = true;
                    mPricingAdapter.mPromoCodeMessage = $"'{pCode}' applied successfully!";

                    var reserved = await AWController.ReserveQuote(mAppointment, false, ret.Discount.DiscountId);
                    if (!reserved) {
                        mPricingAdapter.mPromoCodeMessage = "";
                        ClearRedemptionsAndDiscounts(mAppointment);
                    }
                } else {
                    mPricingAdapter.mPromoCodeMessage = ret != null ? ret.Message : BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater;
                    ClearRedemptionsAndDiscounts(mAppointment);
                }
                // The pricing rows and booking buttons are refreshed in every case, since the
                // total and payment need may have changed.
                mActivity.RunOnUiThread(() => {
                    AWController.HideLoading();
                    mPricingAdapter.UpdateSource(new List<APPPricingDetails>() { mAppointment.PricingDetails });
                    mListView.Invalidate();
                    mPricingAdapter.NotifyDataSetChanged();
                    ToggleBookButtons();
                });
            });
        }
        #endregion
    }
}
