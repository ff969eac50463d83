/*
 * Shows a list of appointment items in one of two modes: as the review step of a booking wizard
 * when AWController is set, or as the detail page of an existing appointment when it is not.
 * OnCreate registers three local broadcast receivers and OnDestroy removes them. OnCreateView
 * inflates the layout, and OnViewCreated then looks up and wires every view and picks the header,
 * footer, chat and loading setup for the mode. The payment members work out amounts from the
 * pricing adapter or from each item's pricing details. The broadcast handlers act only when the
 * incoming appointment id matches the first item in mAppointments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using TelleLio.NotificationModels.FormattedNotification.Models;
using Google.Android.Material.Tabs;
using Newtonsoft.Json;
using TelleLio.NotificationModels;
using BookItCore.AppLocalization;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.MauiFragments;
using TelleLio.AndroidNS.Subclasses;
using SharedCore.Enums;
using SharedCore.Domain;
using SharedCore.WebServices;
using File = Java.IO.File;
using static Android.Views.View;

namespace TelleLio.AndroidNS.fragments
{
    public partial class AppointmentDetailFragment : AWFragment, IRedeemableAppointmentDelegate, IPayPalResultDelegate, WebServiceUploadCallbacks, IAppointmentReselectDateTimeDelegate
    {
        const int RESULT_SELECT_PACKAGE = 0;
        const int RESULT_ADDED_SERVICE = 1;
        const int RESULT_RESCHEDULED = 2;
        const int RESULT_SELECT_PAYMENT = 3;
        const int RESULT_ADD_TIP = 4;
        public long? mAppliedCouponId;
        public long? mAppliedPackageId;
        public long? mAppliedPurchasedPackageId;

        private Activity mActivity;
        private View mLayout;
        private ViewGroup mParentContainer;

        public FrameLayout mChatFrame;
        private ThemeTextView mtvPageStatus;
        private LinearLayout mllButtonsContainer;
        private ChatFragment mChatFragment;
        private LinearLayout mllListView;
        private LinearLayout mllServiceDetail;
        private LinearLayout mllControlTabs;
        private TabLayout mtlControlTabs;
        private LinearLayout mllServiceStack;
        private ListView mListView;
        private LoadingButton mAddServiceBtn;
        private CheckBox mCBAgreeToPolicy;
        private LinearLayout mllAgreeToPolicy;
        private LinearLayout mllPaymentWarning;

        private LinearLayout mllOpenButtons;
        private LinearLayout mllClosedButtons;
        private LinearLayout mllApprovalButtons;
        private List<ServiceDetailView> mServiceDetailViews;
        private PricingAdapter mPricingAdapter;
        private List<MauiPageFragment> mFragmentList = new List<MauiPageFragment>();
        private LoadingButton mBookBtn;
        private LoadingButton mBookAndPayBtn;

        private LoadingButton mBtnCancel;
        private LoadingButton mBtnReschedule;
        private LoadingButton mBtnPay;
        private LoadingButton mBtnBookAgain;
        private LoadingButton mBtnReviewAppt;
        private LoadingButton mBtnApprove;
        private LoadingButton mBtnReject;
        private RelativeLayout mReviewViewGroup;
        private LinearLayout mllRatingContainer;
        private ImageView mivStar1;
        private ImageView mivStar2;
        private ImageView mivStar3;
        private ImageView mivStar4;
        private ImageView mivStar5;
        private ThemeTextView mtvRatingComment;

        private ProgressBar pbFormsLoader;
        private RelativeLayout mllFormsContainer;
        private WrappableListView mFormsListView;
        private FormsAdapter mFormsAdapter;

        public bool mNotifiedDelinquencyDone = false; //used to only show declining doalog once
        public bool mInitConfigureDone = false; //used to not send webservice configure, it should only be sent once.
        public bool mOpenOnChatWindow = false; //used to open chat window if this is the flag
        private bool mShouldRefreshOnResume = false;
        private ProgressDialog mProgressDialog = null;
        /// <summary>
        /// Set to true only at the end of OnViewCreated, after every view field has been looked up.
        /// </summary>
        private bool mViewsInitialized = false;
        private APPPaymentMethod mPaymentSelected = null;
        /// <summary>
        /// Exposed to the reselect-date delegate through ReselectRequestItem below.
        /// </summary>
        private APPAppointmentItem mAppointmentReselectDateTimeTarget;
        private double mCurrentUploadProgress = 0;
        private double mCompletedUploadProgress = 0;
        const string GlobalLogTag = "AppointmentDetailFragment";

        /// <summary>
        /// Shows pAppointments as this screen's appointments: the service rows, add-ons and forms
        /// and the pricing table are built again from them.
        /// </summary>
        void UpdateServices(List<APPAppointmentItem> pAppointments)
        {
            // Assigned first so that the rebuild calls below read the new list.
            mAppointments = pAppointments;
            SetupServiceDetails();
            RefreshPage();
        }

        /// <summary>
        /// Reads the first item, so it throws InvalidOperationException if mAppointments is empty.
        /// </summary>
        DateTime IAppointmentReselectDateTimeDelegate.OriginalStartDate => mAppointments.First().FullAppointmentStartDateTime;
        APPAppointmentItem IAppointmentReselectDateTimeDelegate.ReselectRequestItem => mAppointmentReselectDateTimeTarget;
        /// <summary>
        /// Is true only when the wizard's consultation id is positive; it is false for zero or a
        /// negative id.
        /// </summary>
        bool IAppointmentReselectDateTimeDelegate.ShouldBypassCanBook => AWController.mBookFromConsultationId > 0;
        /// <summary>
        /// Starts empty; the constructor that takes an item replaces it with a one-item list.
        /// </summary>
        public List<APPAppointmentItem> mAppointments = new List<APPAppointmentItem>(); // List used for Admin Approval Book feature.
        private List<APPAppointmentItem> mAppointmentsPendingPaypalPayments = new List<APPAppointmentItem>();
        private List<APPPaymentMethod> mUserPaymentMethods = new List<APPPaymentMethod>();

        /// <summary>
        /// Adds up the Length of every special request photo across all items, counting a null
        /// photo list or a null photo as 0. Example: one item with photos of 100 and 250 and a
        /// second item with a null list gives 350.
        /// </summary>
        public long mTotalBytesToStream => mAppointments.Sum(x =>
        {
            if (x.SpecialRequestPhotos == null)
                return 0;

            return x.SpecialRequestPhotos.Sum(z => z?.Length ?? 0);
        });

        ChatReceiver mChatListener;
        AppointmentNotificationReceiver mApptNotifListener;
        AppointmentNotificationReceiver mSilentRefreshListener;

        /// <summary>
        /// In wizard mode only the CreateServiceAppointment state yields an amount: the adapter's
        /// total deposit if it is positive, otherwise its total balance. Example: deposit 20 with
        /// balance 80 gives 20. Any other wizard state gives 0. In detail mode the first item
        /// decides: a cancelled or fully paid appointment gives 0, otherwise the adapter's total
        /// balance.
        /// </summary>
        private decimal mPaymentToBePaid
        {
            get
            {
                decimal paymentToBePaid = 0.0M;
                if (AWController != null){
                    if (AWController.mState == SharedCore.Enums.AWStates.CreateServiceAppointment){
                        if (mPricingAdapter.GetTotalDeposit() > 0){
                            paymentToBePaid = mPricingAdapter.GetTotalDeposit();
                        } else {
                            paymentToBePaid = mPricingAdapter.GetTotalBalance();
                        }
                    }
                }else{
                    if (mAppointments.First().Status != TelleLio.Models.Enums.AppointmentStatus.Cancelled){
                        if (mAppointments.First().IsPaymentComplete){
                            paymentToBePaid = 0.0M;
                        }else{
                            paymentToBePaid = mPricingAdapter.GetTotalBalance();
                        }
                    }
                }

                return paymentToBePaid;
            }
        }

        /// <summary>
        /// Works out the amount charged for one item at booking. In wizard mode an item with a
        /// positive required deposit pays that deposit, and an item that needs full payment pays
        /// its Total. Any other item pays its Total only if no item in the list needs a deposit or
        /// full payment, and 0 otherwise. Example: A needs a deposit of 25 and B needs nothing, so
        /// A pays 25 and B pays 0. In detail mode the item pays its Balance unless the first item
        /// is cancelled or paid.
        /// </summary>
        public decimal PaymentToBePaidByApptForBooking(APPAppointmentItem pItem)
        {
            decimal paymentToBePaid = 0.0M;
            if (AWController != null)
            {
                if (AWController.mState == SharedCore.Enums.AWStates.CreateServiceAppointment)
                {
                    bool hasAppointmentsThatHaveDeposit = false;
                    // Full-payment items also set this flag, despite its name.
                    if (mAppointments.Any(x => (x.IsDepositRequired == true && x.PricingDetails.Deposit > 0) || x.IsFullPaymentRequired == true))
                    {
                        hasAppointmentsThatHaveDeposit = true;
                    }

                    //if the current appt has deposit, then only show the deposit amount.
                    if (pItem.IsDepositRequired == true && pItem.PricingDetails.Deposit > 0)
                    {
                        paymentToBePaid = pItem.PricingDetails.Deposit;
                    }
                    else if (pItem.IsFullPaymentRequired)
                    {
                        paymentToBePaid = pItem.PricingDetails.Total;
                    }
                    else if (hasAppointmentsThatHaveDeposit == false)
                    {
                        paymentToBePaid = pItem.PricingDetails.Total;
                    }
                    else
                    {
                        paymentToBePaid = 0.0M;
                    }
                }
            }
            else
            {
                // In detail mode the first item's status and payment state apply to every pItem
                // passed in.
                if (mAppointments.First().Status != TelleLio.Models.Enums.AppointmentStatus.Cancelled)
                {
                    if (mAppointments.First().IsPaymentComplete)
                    {
                        paymentToBePaid = 0.0M;
                    }
                    else
                    {
                        paymentToBePaid = pItem.PricingDetails.Balance;
                    }
                }
            }
            return paymentToBePaid;
        }

        /// <summary>
        /// Is false for any item bought through a package with a positive purchase id. Otherwise it
        /// is true only when a deposit is required, nothing has been paid toward it and the deposit
        /// is positive. Example: a deposit of 30 with DepositPaid 0 gives true, and with
        /// DepositPaid 30 gives false.
        /// </summary>
        public bool IsDepositBeingPaid(APPAppointmentItem pAppt)
        {
            if (pAppt.PackagePurchaseId != null)
            {
                if (pAppt.PackagePurchaseId.Value > 0)
                {
                    return false;
                }
            }

            if (pAppt.IsDepositRequired == true && pAppt.DepositPaid == 0.0M && pAppt.PricingDetails.Deposit > 0.0M)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Android recreates fragments through a public parameterless constructor, so this one must
        /// stay.
        /// </summary>
        public AppointmentDetailFragment()
        {
        }

        /// <summary>
        /// Wizard-mode constructor: setting AWController here is what sends every later branch down
        /// the wizard path.
        /// </summary>
        public AppointmentDetailFragment(WizardActivity pInstanceActivity) : base(pInstanceActivity)
        {
            this.Identifier = "AWReview";
            this.AWController = pInstanceActivity;
            this.mActivity = pInstanceActivity;
            this.WizardTitle = AppLocalization.Labels.appt_wizard_bookAppointment;
        }

        /// <summary>
        /// Detail-mode constructor: it never assigns AWController. Activity is read before the
        /// fragment is attached, so OnCreate assigns mActivity again, and later code relies on that
        /// second value.
        /// </summary>
        public AppointmentDetailFragment(APPAppointmentItem pItem, bool pOpenChatOnLoad = false)
        {
            this.Identifier = "AWReview";
            this.mActivity = Activity;
            this.mOpenOnChatWindow = pOpenChatOnLoad;
            mAppointments = new List<APPAppointmentItem> { pItem };
        }

        /// <summary>
        /// Each receiver keeps a reference to this fragment and a handler: NewChat goes to
        /// NewChatRecieved, AppointmentBooked to ApointmentNotificationRecieved and
        /// SilentAppointmentRefresh to NotifySilentAppointmentRefresh.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Assigned before registration because the receivers below are registered on
            // mActivity's LocalBroadcastManager instance.
            this.mActivity = this.Activity;

            //register local broadcast.
            mChatListener = new ChatReceiver(NewChatRecieved, this, Activity);
            var intentFilter = new IntentFilter(BroadcastKeys.NewChat);        
            LocalBroadcastManager.GetInstance(mActivity).RegisterReceiver(mChatListener, intentFilter);

            mApptNotifListener = new AppointmentNotificationReceiver(ApointmentNotificationRecieved, this, Activity);
            var intentAppFilter = new IntentFilter(BroadcastKeys.AppointmentBooked);
            LocalBroadcastManager.GetInstance(mActivity).RegisterReceiver(mApptNotifListener, intentAppFilter);

            var intentAppRefreshFilter = new IntentFilter(BroadcastKeys.SilentAppointmentRefresh);
            mSilentRefreshListener = new AppointmentNotificationReceiver(NotifySilentAppointmentRefresh, this, Activity);
            LocalBroadcastManager.GetInstance(mActivity).RegisterReceiver(mSilentRefreshListener, intentAppRefreshFilter);
        }

        public override void OnDestroy()
        {
            // The receivers registered in OnCreate go with the fragment, so a closed screen is
            // not kept or refreshed.
            LocalBroadcastManager.GetInstance(mActivity).UnregisterReceiver(mChatListener);
            LocalBroadcastManager.GetInstance(mActivity).UnregisterReceiver(mApptNotifListener);
            LocalBroadcastManager.GetInstance(mActivity).UnregisterReceiver(mSilentRefreshListener);
            // The base call comes after unregistering, while mActivity is still usable.
            base.OnDestroy();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState); // changed this so fragment was showing in the register login step
            // Inflated with attachToRoot false because the fragment manager adds the returned view
            // to the container itself.
            this.mLayout = inflater.Inflate(Resource.Layout.fragment_awreview, container, false);
            this.mParentContainer = container;
            return this.mLayout;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var theme = BookItApp.Theme;

            mllListView = view.FindViewById<LinearLayout>(Resource.Id.llListView);
            mListView = view.FindViewById<ListView>(Resource.Id.lvRows);
            // Taps on pricing rows go to ClickedPricingList; header and footer rows added later
            // share this list.
            mListView.ItemClick += ClickedPricingList;

            mllButtonsContainer = view.FindViewById<LinearLayout>(Resource.Id.llButtonsContainer);

            /*CHAT*/
            mChatFrame = view.FindViewById<FrameLayout>(Resource.Id.chatFrame);
            mtvPageStatus = view.FindViewById<ThemeTextView>(Resource.Id.tvPageStatus);
            mtvPageStatus.Type = LabelType.SubtitleText;
            mtvPageStatus.SetTextColor(Color.White);

            this.mllServiceDetail = view.FindViewById<LinearLayout>(Resource.Id.llServiceDetail);

            /*SegmentedControl*/
            mllControlTabs = view.FindViewById<LinearLayout>(Resource.Id.llControlTabs);
            mtlControlTabs = view.FindViewById<TabLayout>(Resource.Id.segmentedControl);
            // The tabs must be added in the order of the DetailsSegmentControlIndex values,
            // because GetTabAt below finds each tab by casting those values.
            mtlControlTabs.AddTab(mtlControlTabs.NewTab().SetText(AppLocalization.Labels.common_details));
            mtlControlTabs.AddTab(mtlControlTabs.NewTab().SetText(AppLocalization.Labels.common_chat));

            // A single LayoutParams instance is shared by both pill containers and both labels, so
            // changing it changes all four.
            var layoutParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            //here we create the new layout with all new formatted text
            ThemeTextView tvDetailsTab = new ThemeTextView(mActivity)
            {
                Text = AppLocalization.Labels.common_details,
                Type = LabelType.SubtitleText
            };
            tvDetailsTab.SetTextColor(Color.Black);

            ThemeTextView tvChatTab = new ThemeTextView(mActivity)
            {
                Text = AppLocalization.Labels.common_chat,
                Type = LabelType.SubtitleText
            };
            tvChatTab.SetTextColor(Color.Black);

            // need a new container because the container that is returned in the tab is stretched by default.
            var containerDetailsPill = new RelativeLayout(mActivity)
            {
                LayoutParameters = layoutParam
            };
            tvDetailsTab.LayoutParameters = layoutParam;
            containerDetailsPill.AddView(tvDetailsTab);

            //here we apply the change to the gui object.
            mtlControlTabs.GetTabAt((int)DetailsSegmentControlIndex.Details).SetCustomView(containerDetailsPill);

            var containerChatPill = new RelativeLayout(mActivity)
            {
                LayoutParameters = layoutParam
            };
            tvChatTab.LayoutParameters = layoutParam;
            containerChatPill.AddView(tvChatTab);
            mtlControlTabs.GetTabAt((int)DetailsSegmentControlIndex.Chat).SetCustomView(containerChatPill);

            // Switching tabs goes through ToggleDetailsSegmentControl; NewChatRecieved reads the
            // selected position to decide whether to count unread messages.
            mtlControlTabs.TabSelected += ToggleDetailsSegmentControl;

            this.mllOpenButtons = view.FindViewById<LinearLayout>(Resource.Id.llOpenButtons);
            this.mllClosedButtons = view.FindViewById<LinearLayout>(Resource.Id.llClosedButtons);
            this.mllApprovalButtons = view.FindViewById<LinearLayout>(Resource.Id.llApprovalButtons);
            this.mBtnCancel = view.FindViewById<LoadingButton>(Resource.Id.btnCancel);
            this.mBtnCancel.Click += this.TryCancelAppointment;
            // Button labels are lowercased with ToLower, which uses the current culture.
            this.mBtnCancel.Text = AppLocalization.Labels.common_cancelBtn.ToLower();

            this.mBtnReschedule = view.FindViewById<LoadingButton>(Resource.Id.btnReschedule);
            this.mBtnReschedule.Click += this.TryRescheduleAppointment;
            this.mBtnReschedule.Text = AppLocalization.Labels.common_reschedule.ToLower();

            this.mBtnPay = view.FindViewById<LoadingButton>(Resource.Id.btnPay);
            this.mBtnPay.Click += this.TryPayForAppointment;
            // Pay, Book Again, Review and Approve are marked primary; Cancel, Reschedule and
            // Reject are not.
            this.mBtnPay.IsPrimary = true;
            this.mBtnPay.Text = AppLocalization.Labels.appt_payBtn.ToLower();

            this.mBtnBookAgain = view.FindViewById<LoadingButton>(Resource.Id.btnBookAgain);
            this.mBtnBookAgain.Click += this.BookAgain;
            this.mBtnBookAgain.IsPrimary = true;
            this.mBtnBookAgain.Text = AppLocalization.Labels.appt_bookAgain.ToLower();

            this.mBtnReviewAppt = view.FindViewById<LoadingButton>(Resource.Id.btnReviewAppt);
            this.mBtnReviewAppt.Click += this.ReviewAppointment;
            this.mBtnReviewAppt.IsPrimary = true;
            this.mBtnReviewAppt.Text = AppLocalization.Labels.appt_review.ToLower();

            this.mBtnApprove = view.FindViewById<LoadingButton>(Resource.Id.btnApprove);
            this.mBtnApprove.Click += this.ApproveAdminChanges;
            this.mBtnApprove.IsPrimary = true;
            this.mBtnApprove.Text = AppLocalization.Labels.appt_accept.ToLower();

            this.mBtnReject = view.FindViewById<LoadingButton>(Resource.Id.btnReject);
            this.mBtnReject.Click += this.RejectAdminChanges;
            this.mBtnReject.Text = AppLocalization.Labels.appt_reject.ToLower();

            LayoutInflater linf = LayoutInflater.From(mActivity);
            // Inflated with a null root, so the XML root's layout parameters are ignored and the
            // ListView supplies its own when it adds the footer.
            ViewGroup footerView = (ViewGroup)linf.Inflate(Resource.Layout.footer_appointment_details, null);

            //Creating text
            var policySpecialBuilder = new SpannableStringBuilder();
            var policyNormalText = new SpannableString(AppLocalization.Labels.common_iAgreeToThe);
            policyNormalText.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(mActivity, Resource.Color.white_transparent))), 0, policyNormalText.Length(), 0);
            policySpecialBuilder.Append(policyNormalText);
            policySpecialBuilder.Append(new SpannableString(" "));
            var policySpecialText = new SpannableString(AppLocalization.Labels.appt_cancellationPolicy_title);
            policySpecialText.SetSpan(new ForegroundColorSpan(BookItApp.Theme.ActionColor), 0, policySpecialText.Length(), 0);
            policySpecialBuilder.Append(policySpecialText);

            ThemeTextView lblCancelNotice = footerView.FindViewById<ThemeTextView>(Resource.Id.tvCancellationMessage);
            lblCancelNotice.TextFormatted = policySpecialBuilder;
            lblCancelNotice.Click += ViewCancellationPolicy;

            pbFormsLoader = footerView.FindViewById<ProgressBar>(Resource.Id.pbFormsLoader);
            mllFormsContainer = footerView.FindViewById<RelativeLayout>(Resource.Id.llFormsContainer);

            mAddServiceBtn = footerView.FindViewById<LoadingButton>(Resource.Id.btnAddService);
            mAddServiceBtn.Text = AppLocalization.Labels.appt_addServiceBtn;
            mAddServiceBtn.Click += AddServiceInit;

            mBookBtn = footerView.FindViewById<LoadingButton>(Resource.Id.btnBook);
            // Book passes false to BookAppointment, while Book and Pay has its own handler.
            mBookBtn.Click += (s,e) => BookAppointment(false);
            mBookBtn.Text = AppLocalization.Labels.appt_book.ToLower();

            mBookAndPayBtn = footerView.FindViewById<LoadingButton>(Resource.Id.btnBookAndPay);
            mBookAndPayBtn.Click += this.BookAndPay;
            mBookAndPayBtn.Text = AppLocalization.Labels.appt_bookAndpay.ToLower();

            var tvNotice = footerView.FindViewById<ThemeTextView>(Resource.Id.tvNotice);
            tvNotice.SetTextColor(theme.BGError);
            tvNotice.Text = BookItCore.AppLocalization.Messages.appt_paymentMethodRequiredToBook_notice;

            this.mllAgreeToPolicy = footerView.FindViewById<LinearLayout>(Resource.Id.llAgreeToPolicy);
            this.mllPaymentWarning = footerView.FindViewById<LinearLayout>(Resource.Id.llPaymentWarning);

            this.mCBAgreeToPolicy = footerView.FindViewById<CheckBox>(Resource.Id.cbAgreeToPolicy);
            // Each tick or untick of the policy box checks again whether the book button may be
            // enabled.
            this.mCBAgreeToPolicy.CheckedChange += (object s, CompoundButton.CheckedChangeEventArgs e) =>
            {
                this.CheckEnableBookButton();
            };

            // This rating layout is added only as a list footer, and only in detail mode for a
            // completed appointment.
            ViewGroup headerViewRating = (ViewGroup)linf.Inflate(Resource.Layout.footer_appointment_details_rating, null);
            
            mllRatingContainer = headerViewRating.FindViewById<LinearLayout>(Resource.Id.llRatingContainer);
            mivStar1 = headerViewRating.FindViewById<ImageView>(Resource.Id.ivStar1);
            mivStar2 = headerViewRating.FindViewById<ImageView>(Resource.Id.ivStar2);
            mivStar3 = headerViewRating.FindViewById<ImageView>(Resource.Id.ivStar3);
            mivStar4 = headerViewRating.FindViewById<ImageView>(Resource.Id.ivStar4);
            mivStar5 = headerViewRating.FindViewById<ImageView>(Resource.Id.ivStar5);
            mtvRatingComment = headerViewRating.FindViewById<ThemeTextView>(Resource.Id.tvRatingComment);
            mViewsInitialized = true;

            // Detail mode draws the page at once from the items it already holds, then shows the
            // loader while DownloadNeededData runs on a pool thread. The lambda is async and its
            // continuation may not run on the UI thread, so HideLoading is marshalled with
            // RunOnUiThread.
            if (AWController == null) {
                RefreshPage();
                ShowLoading();
                ThreadPool.QueueUserWorkItem(async state => {
                    //get all data that is not critical to be displayed in page load, and update the loading pane accordingly.
                    await DownloadNeededData();
                    mActivity.RunOnUiThread(() => HideLoading());
                });
                SetupChatWindow();
                // The rating footer depends on the first item's status at the time the view is
                // created.
                if (mAppointments.First().Status == TelleLio.Models.Enums.AppointmentStatus.Complete){
                    mListView.AddFooterView(headerViewRating);
                }
            } else {
                // Wizard mode puts the service stack, with no padding, at the top of the list as a
                // header view.
                this.mllServiceStack = new LinearLayout(mActivity);
                this.mllServiceStack.SetPadding(0, 0, 0, 0);
                this.mllServiceStack.Orientation = Android.Widget.Orientation.Vertical;
                this.mListView.AddHeaderView(this.mllServiceStack);
                // The booking footer, with the policy box, forms, add-service and book buttons, is
                // shown only in these two create states; in any other wizard state the list has no
                // footer.
                if (AWController.mState == SharedCore.Enums.AWStates.CreateServiceAppointment ||
                    AWController.mState == SharedCore.Enums.AWStates.CreateInStoreConsultationAppointment)
                {
                    this.mListView.AddFooterView(footerView);
                }
            }
        }

        //open rating screen
        private void ReviewAppointment(object sender, EventArgs e)
        {
            // All fields come from the first item, so this handler needs a non-empty list with
            // Staff, StoreLocation and PricingDetails set.
            var notificationModel = new AppointmentNotificationModel();

            notificationModel.AppointmentId = mAppointments.First().AppointmentId;
            notificationModel.EmployeeName = mAppointments.First().Staff.FirstName;
            notificationModel.ServiceName = mAppointments.First().ServiceName;
            notificationModel.LocationName = mAppointments.First().StoreLocation.LocationName;
            notificationModel.AppointmentDate = mAppointments.First().AppointmentDate;
            notificationModel.TotalBeforeTax = mAppointments.First().PricingDetails.SubTotal;
            // A card id is passed on only when the chosen payment method is of the Stripe type;
            // otherwise CardId keeps its default.
            if (mPaymentSelected != null && mPaymentSelected.Type == (int)TelleLio.Models.Models.ProcessPaymentType.Stripe)
            {
                notificationModel.CardId = mPaymentSelected.CardId;
            }

            string formattedMessage = string.Format(BookItCore.AppLocalization.Messages.appt_review_description, notificationModel.EmployeeName, notificationModel.ServiceName, notificationModel.LocationName);

            // The final argument tells the rating screen whether the first item already has a tip
            // above 0.
            RateAppointmentActivity.OpenActivity(mActivity, notificationModel.AppointmentId, formattedMessage, notificationModel.EmployeeName, notificationModel.AppointmentDate, notificationModel.CardId,notificationModel.TotalBeforeTax, mAppointments.First().PricingDetails.Tip > 0);
        }

        /// <summary>
        /// Builds the chat fragment only once, for the first item's staff member, appointment id
        /// and latest chat log. The child fragment manager puts it into chatFrame under the tag
        /// "ChatFragment", and later calls leave the existing chat alone.
        /// </summary>
        void SetupChatWindow()
        {
            if (mChatFragment == null)
            {
                mChatFragment = new ChatFragment(new APPUser(mAppointments[0].Staff), mAppointments[0].AppointmentId, null, mAppointments[0].LatestChatLog);
                var fragmentTransaction = this.ChildFragmentManager.BeginTransaction();
                fragmentTransaction.Replace(Resource.Id.chatFrame, mChatFragment, "ChatFragment");
                fragmentTransaction.Commit();
            }
            return;
        }

        //only increment the chat number if the user is not viewing the chat window right now.
        public void NewChatRecieved(long pAppointmentId, long pConsultationId)
        {
            // pConsultationId is not used. The tab check also skips counting until OnViewCreated
            // has created the tabs.
            if (mAppointments != null && mAppointments.Count > 0 && pAppointmentId == mAppointments.First().AppointmentId && mtlControlTabs != null && mtlControlTabs.SelectedTabPosition != (int)DetailsSegmentControlIndex.Chat)
            {
                mAppointments.First().UnreadChatCount += 1;
                SetChatTabIconView(mActivity, mAppointments.First().UnreadChatCount);
            }
        }

        /// <summary>
        /// A booked-appointment broadcast for another appointment is ignored; a matching one
        /// prompts the user to refresh, showing the broadcast's title and body.
        /// </summary>
        public void ApointmentNotificationRecieved(long pAppointmentId, string title, string body)
        {
            if (mAppointments != null && mAppointments.Count > 0 && pAppointmentId == mAppointments.First().AppointmentId)
            {
                PromptRefreshAppointment(title, body);
            }
        }

        /// <summary>
        /// A matching silent broadcast refreshes the appointment without asking the user.
        /// </summary>
        public void NotifySilentAppointmentRefresh(long pAppointmentId)
        {
            if (mAppointments != null && mAppointments.Count > 0 && pAppointmentId == mAppointments.First().AppointmentId)
            {
                RefreshAppointment();
            }
        }
    }
}
