/*
 * Collects a star rating and optional comment for one appointment, then optionally a tip charged
 * to a saved card or through PayPal. OnCreate reads the intent extras, decides whether tipping is
 * offered, wires the views and starts in either Review or Tip mode. Submitting or skipping the
 * review calls the server, then CheckDoTip either switches to Tip mode or calls DismissPage. A tip
 * comes from one of three percentage circles or a custom amount; AddTip settles on a payment
 * method and asks for confirmation. A card goes straight to SendTip, while PayPal first shows a
 * hosted approval page whose success callback calls SendTip with the PayPal ids. Web calls run on
 * the thread pool and hand their results back through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content.Res;
using Android.Graphics.Drawables;
using TelleLio.AndroidNS.backend;
using SharedCore.Helpers;
using SharedCore.Domain;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.InputFilters;
using TelleLio.Models.Models;
using TelleLio.AndroidNS.MauiFragments;
using PayPalExpressCheckout;
using SharedCore.WebServices;
using Plugin.Connectivity;
using AndroidX.RecyclerView.Widget;
using static Android.Views.View;
using AndroidX.SwipeRefreshLayout.Widget;
using Newtonsoft.Json;
using SharedCore.DataServices.Implementation;
using TelleLio.AndroidNS.Helpers;

namespace TelleLio.AndroidNS
{
    /// <summary>
    /// Not exported, so only the app starts it, through OpenActivity or through another caller that
    /// uses the same extra keys. Only such a caller can set "showTipOnly" or "sendBackResult",
    /// because OpenActivity never writes them.
    /// </summary>
    [Activity(Label = "Rate Appointment", MainLauncher = false, Theme = "@style/MyAppTheme", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class RateAppointmentActivity : BaseActivity, IPayPalResultDelegate
    {
        /// <summary>
        /// Request code for the payment-method picker; OnActivityResult checks it so that only the
        /// picker's answer reaches AddTip.
        /// </summary>
        const int RESULT_SELECT_PAYMENT = 1;
        
        /// <summary>
        /// Star count from 1 to 5, set by SelectRating; 0 means no rating. SkipFeedback forces it
        /// back to 0, and DismissPage reads it to decide whether to show the result screen.
        /// </summary>
        public int mRating = 0;
        /// <summary>
        /// Read from the "appointmentId" extra and 0 when that extra is absent; every review, skip
        /// and tip call sends it.
        /// </summary>
        public long mAppointmentId = 0;
        /// <summary>
        /// Shown as the subtitle and passed on to ResultActivity.
        /// </summary>
        public string? mMessage;

        /// <summary>
        /// The staff name and the appointment date both appear in the tip confirmation text; the
        /// date is rebuilt from ticks.
        /// </summary>
        public string? mApptStaffName;
        public DateTime mApptDate;

        /// <summary>
        /// Card the appointment was paid with; AddTip looks it up among the user's methods to
        /// preselect the same card for the tip.
        /// </summary>
        public String? mPayCardId;

        /// <summary>
        /// Replaced on each AddTip run, from local storage or, when storage is empty and card
        /// payment is on, from the server.
        /// </summary>
        private List<APPPaymentMethod> mUserPaymentMethods = new List<APPPaymentMethod>();
        /// <summary>
        /// Review shows the stars, the comment box and the feedback buttons. Tip shows the tip
        /// options and tip buttons, with the stars disabled.
        /// </summary>
        private enum FeedbackViewMode {
            Review,
            Tip
        }
        /// <summary>
        /// True only when the company has payments enabled and the appointment total is non-zero;
        /// CheckDoTip uses it to choose between the tip step and closing the page.
        /// </summary>
        private bool mCanAddTip = false;
        /// <summary>
        /// Mode last passed to SetViewMode.
        /// </summary>
        private FeedbackViewMode mFeedbackViewMode;

        /// <summary>
        /// Method the tip will be charged to. It stays null until AddTip picks one or the picker
        /// returns one. Once it is set, later AddTip runs keep it and skip selection.
        /// </summary>
        public APPPaymentMethod? mPaymentSelected;

        /// <summary>
        /// Base for the tip percentages, parsed from the "apptTotalForTip" string extra; 0 when
        /// that extra is blank.
        /// </summary>
        public decimal mTotalBeforeTax;

        /// <summary>
        /// Tip chosen by a percentage circle or the custom field; 0 means no tip. It is sent to the
        /// server, returned to the caller or shown on the result screen.
        /// </summary>
        public decimal mTotalTip;


        // UI Elements
        private ThemeTextView tvTitle;
        private ThemeTextView tvSubTitle;
        //START stars
        LinearLayout llStarContainer;
        ImageView ivStar1;
        ImageView ivStar2;
        ImageView ivStar3;
        ImageView ivStar4;
        ImageView ivStar5;
        //END stars
        ThemeTextView tvInstructions;
        EditText etContentArea;
        LoadingButton btnSkip;
        LoadingButton btnSubmit;

        //START submitted stuff
        ThemeTextView tvSubmittedMessage;
        //END submitted stuff

        //START tip stuff
        LinearLayout llTipContainer;
        ThemeTextView tvTipTitle;
        LinearLayout llTipOptions;
        LinearLayout llTipTier1;
        LinearLayout llTipTier2;
        LinearLayout llTipTier3;
        ThemeTextView tvTipTier1Percentage;
        ThemeTextView tvTipTier1Dollar;
        ThemeTextView tvTipTier2Percentage;
        ThemeTextView tvTipTier2Dollar;
        ThemeTextView tvTipTier3Percentage;
        ThemeTextView tvTipTier3Dollar;

        Button btnCustomTip;

        LinearLayout llFeedbackButtons;
        LinearLayout llTipButtons;
        LoadingButton btnSkipTip;
        LoadingButton btnSubmitTip;

        //START custom tip stuff
        RelativeLayout rlCustomTipContainer;
        EditText etCustomTip;
        ImageView ivCloseCustomTip;
        LoadingButton btnSetCustomTip;
        ThemeTextView tvCustomTipDesc;
        //END custom tip stuff


        bool mSkipTip = false;
        /// <summary>
        /// Tip-only mode opens straight into the Tip view with the rating section hidden. mSkipTip,
        /// just above, makes CheckDoTip close the page instead of offering a tip.
        /// </summary>
        bool mShowTipOnly = false;
        /// <summary>
        /// When set, DismissPage hands the tip back to the starting activity through SetResult
        /// instead of opening ResultActivity.
        /// </summary>
        bool mSendBackResultOnDismiss = false;
        #region Override Methods

        /// <summary>
        /// Packs the arguments into extras under the keys OnCreate reads. The date travels as
        /// ticks. The total travels as decimal.ToString text in the current culture and is parsed
        /// back with ToDecimalFromMoneyFormattedDecimal, so 45.50m goes out as "45.50" under an
        /// invariant-style culture.
        /// </summary>
        public static void OpenActivity(Context pCtx, long pApptID, string pMessage, string pApptStaffName, DateTime pApptDate, String pApptPayCardId, decimal pApptTotalForTip, bool pSkipTip = false)
        {
            Intent intent = new Intent(pCtx, typeof(RateAppointmentActivity));
            intent.PutExtra("appointmentId", pApptID);
            intent.PutExtra("message", pMessage);
            intent.PutExtra("apptStaffName", pApptStaffName);
            intent.PutExtra("apptDate", pApptDate.Ticks);
            intent.PutExtra("apptPayCardId", pApptPayCardId);
            intent.PutExtra("apptTotalForTip", pApptTotalForTip.ToString());
            intent.PutExtra("skipTip", pSkipTip);
            pCtx.StartActivity(intent);
        }
        /// <summary>
        /// Order matters here. The extras and mTotalBeforeTax must be read before SetLayout, which
        /// computes each tier's dollar amount from that total. Every view must be found before any
        /// handler or text is attached to it.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RegisterSubclass(this);

            SetContentView(Resource.Layout.activityratesubmit);

            mAppointmentId = Intent.GetLongExtra("appointmentId", 0);
            mMessage = Intent.GetStringExtra("message");
            mApptStaffName = Intent.GetStringExtra("apptStaffName");
            // A missing "apptDate" extra gives 0 ticks, which is DateTime.MinValue; the rebuilt
            // value has Unspecified kind.
            mApptDate = new DateTime(Intent.GetLongExtra("apptDate", 0));
            mPayCardId = Intent.GetStringExtra("apptPayCardId");
            mSkipTip = Intent.GetBooleanExtra("skipTip", false);
            mShowTipOnly = Intent.GetBooleanExtra("showTipOnly", false);

            mSendBackResultOnDismiss = Intent.GetBooleanExtra("sendBackResult", false);


            mTotalBeforeTax = 0;

            // A blank or missing total leaves the base at 0, which turns tipping off below.
            if (!string.IsNullOrWhiteSpace(Intent.GetStringExtra("apptTotalForTip"))) {
                mTotalBeforeTax = Intent.GetStringExtra("apptTotalForTip").ToDecimalFromMoneyFormattedDecimal();
            }

            // Example: payments are enabled but the total parses to 0. The flag is set true here
            // and then reset to false below, so finishing the review closes the page without
            // offering a tip.
            if (TelleLioApp.CurrentCompany != null && TelleLioApp.CurrentCompany.IsPaymentEnabled) {
                mCanAddTip = true;
            }
            if (mTotalBeforeTax == 0)
            {
                mCanAddTip = false;
            }

            tvTitle = FindViewById<ThemeTextView>(Resource.Id.tvTitle);
            tvSubTitle = FindViewById<ThemeTextView>(Resource.Id.tvSubTitle);

            //START stars
            llStarContainer = FindViewById<LinearLayout>(Resource.Id.llStarContainer);
            ivStar1 = FindViewById<ImageView>(Resource.Id.UpvoteImageView);
            ivStar2 = FindViewById<ImageView>(Resource.Id.UpvoteImageView2);
            ivStar3 = FindViewById<ImageView>(Resource.Id.UpvoteImageView3);
            ivStar4 = FindViewById<ImageView>(Resource.Id.UpvoteImageView4);
            ivStar5 = FindViewById<ImageView>(Resource.Id.UpvoteImageView5);
            //END stars


            tvInstructions = FindViewById<ThemeTextView>(Resource.Id.tvInstructions);

            etContentArea = FindViewById<EditText>(Resource.Id.etContentArea);
            btnSkip = FindViewById<LoadingButton>(Resource.Id.btnSkip);
            btnSubmit = FindViewById<LoadingButton>(Resource.Id.btnSubmit);

            //START submitted stuff
            tvSubmittedMessage = FindViewById<ThemeTextView>(Resource.Id.tvSubmittedMessage);
            //END submitted stuff

            //START tip stuff
            llTipContainer = FindViewById<LinearLayout>(Resource.Id.llTipContainer);
            tvTipTitle = FindViewById<ThemeTextView>(Resource.Id.tvTipTitle);
            llTipOptions = FindViewById<LinearLayout>(Resource.Id.llTipOptions);
            llTipTier1 = FindViewById<LinearLayout>(Resource.Id.llTipTier1);
            llTipTier2 = FindViewById<LinearLayout>(Resource.Id.llTipTier2);
            llTipTier3 = FindViewById<LinearLayout>(Resource.Id.llTipTier3);
            tvTipTier1Percentage = FindViewById<ThemeTextView>(Resource.Id.tvTipTier1Percentage);
            tvTipTier1Dollar = FindViewById<ThemeTextView>(Resource.Id.tvTipTier1Dollar);
            tvTipTier2Percentage = FindViewById<ThemeTextView>(Resource.Id.tvTipTier2Percentage);
            tvTipTier2Dollar = FindViewById<ThemeTextView>(Resource.Id.tvTipTier2Dollar);
            tvTipTier3Percentage = FindViewById<ThemeTextView>(Resource.Id.tvTipTier3Percentage);
            tvTipTier3Dollar = FindViewById<ThemeTextView>(Resource.Id.tvTipTier3Dollar);

            btnCustomTip = FindViewById<Button>(Resource.Id.btnCustomTip);

            llFeedbackButtons = FindViewById<LinearLayout>(Resource.Id.llFeedbackButtons);
            llTipButtons = FindViewById<LinearLayout>(Resource.Id.llTipButtons);
            btnSkipTip = FindViewById<LoadingButton>(Resource.Id.btnSkipTip);
            btnSubmitTip = FindViewById<LoadingButton>(Resource.Id.btnSubmitTip);

            //START custom tip stuff
            rlCustomTipContainer = FindViewById<RelativeLayout>(Resource.Id.rlCustomTipContainer);
            etCustomTip = FindViewById<EditText>(Resource.Id.etCustomTip);
            ivCloseCustomTip = FindViewById<ImageView>(Resource.Id.ivCloseCustomTip);
            btnSetCustomTip = FindViewById<LoadingButton>(Resource.Id.btnSetCustomTip);
            tvCustomTipDesc = FindViewById<ThemeTextView>(Resource.Id.tvCustomTipDesc);
            //END custom tip stuff

            btnSkip.Click += new EventHandler(SkipFeedback);
            btnSubmit.Click += new EventHandler(SubmitFeedback);



            // Submit stays disabled until a star tap calls SelectRating, so a review can't be sent
            // with rating 0.
            btnSubmit.DisableButton();
            btnSubmit.IsPrimary = true;

            btnSubmit.Text = AppLocalization.Labels.appt_leaveFeedback;
            btnSkip.Text = AppLocalization.Labels.common_skip;

            tvTitle.Type = LabelType.Title;
            tvTitle.Text = AppLocalization.Labels.common_howDidItGo;
            // SetTextSize is given the Px unit, so 25dp is first converted to this device's
            // pixels.
            tvTitle.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(25, this));
            tvSubTitle.Text = mMessage;


            //START stars
            ivStar1.Click += (object? s, EventArgs? e) => {
                // Each star passes its own position, so tapping the third star fills stars one
                // through three.
                SelectRating(1);
            };
            ivStar2.Click += (object? s, EventArgs? e) => {
                SelectRating(2);
            };
            ivStar3.Click += (object? s, EventArgs? e) => {
                SelectRating(3);
            };
            ivStar4.Click += (object? s, EventArgs? e) => {
                SelectRating(4);
            };
            ivStar5.Click += (object? s, EventArgs? e) => {
                SelectRating(5);
            };
            //END stars

            tvInstructions.Text = AppLocalization.Labels.common_additionalComments; ;
            etContentArea.Hint = AppLocalization.Messages.appt_rate_commentsPrompt;

            // Left empty here; SubmitFeedback fills it with the quoted comment before the Tip view
            // makes it visible.
            tvSubmittedMessage.Text = "";

            btnSkipTip.Click += new EventHandler(SkipTip);
            btnSubmitTip.Click += new EventHandler(AddTip);

            // Add Tip stays disabled until SelectTip, or SetCustomTip with a positive amount, sets
            // mTotalTip.
            btnSubmitTip.DisableButton();
            btnSubmitTip.IsPrimary = true;

            btnSubmitTip.Text = AppLocalization.Labels.appt_addTip;
            btnSkipTip.Text = AppLocalization.Labels.common_skip;

            btnCustomTip.Click += new EventHandler(PromptCustomAmout);
            // The custom-tip panel starts hidden. PromptCustomAmout shows it; SetCustomTip and the
            // close icon hide it.
            rlCustomTipContainer.Visibility = ViewStates.Gone;

            btnSetCustomTip.IsPrimary = true;
            btnSetCustomTip.Click += new EventHandler(SetCustomTip);
            btnSetCustomTip.Text = AppLocalization.Labels.appt_setTip;

            // The DecimalInputFilter, built with the arguments as given, limits what can be typed
            // as a custom amount.
            etCustomTip.SetFilters(new Android.Text.IInputFilter[] { new DecimalInputFilter(3, 2) });

            // Shows the pre-tax total next to the custom field so a custom tip can be sized
            // against it.
            tvCustomTipDesc.Text = String.Format(AppLocalization.Labels.appt_yourAppointmentWasTotal, mTotalBeforeTax.GetCurrency());

            ivCloseCustomTip.Clickable = true;
            ivCloseCustomTip.Enabled = true;
            // Closing the panel leaves mTotalTip as it was; only SetCustomTip applies the typed
            // amount.
            ivCloseCustomTip.Click += (object? s, EventArgs? e) => {
                rlCustomTipContainer.Visibility = ViewStates.Gone;
            };



            // On any focus change, an empty field is normalized to "". If the field holds text
            // that parses to 0 while it has focus, the text is cleared. Example: "0.00" gaining
            // focus becomes empty, so new digits are not typed after the zero.
            etCustomTip.FocusChange += delegate (object? sender, FocusChangeEventArgs e) {
                if (!String.IsNullOrEmpty(etCustomTip.Text))
                {
                    decimal pValue = etCustomTip.Text.ToDecimalFromMoneyFormattedDecimal();

                    if (etCustomTip.HasFocus && pValue == 0) {
                        etCustomTip.Text = "";
                    }
                } else
                {
                    etCustomTip.Text = "";
                }
            };


            // The keyboard's Done action drops focus and hides the soft keyboard. The amount is
            // still applied only when the set button runs SetCustomTip.
            etCustomTip.EditorAction += (object? sender, TextView.EditorActionEventArgs args) => {
                if (args.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    etCustomTip.ClearFocus();

                    InputMethodManager? inputManager = this.GetSystemService(Context.InputMethodService) as InputMethodManager;

                    if (this.CurrentFocus != null)
                    {
                        inputManager.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, HideSoftInputFlags.None);
                    }
                }
            };

            // Runs after the total is parsed and every view is found, because it writes the tier
            // dollar amounts.
            SetLayout();


            // Tip-only launches swap the title and hide the rating section; all other launches
            // start with the review.
            if (mShowTipOnly)
            {
                tvTitle.Text = AppLocalization.Labels.appt_leaveATip;
                SetViewMode(FeedbackViewMode.Tip, true);
            }
            else {
                SetViewMode(FeedbackViewMode.Review);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gives every star image the faded, unfilled look and makes it tappable, then styles and
        /// fills the three tip tiers and the custom-amount button. Each call attaches one more
        /// click handler to each tier circle; OnCreate calls it once.
        /// </summary>
        public void SetLayout() {
            ThemeHelper.ThemeSetting theme = TelleLioApp.Theme;

            //START stars
            LinearLayout llStars = FindViewById<LinearLayout>(Resource.Id.llStarContainer);
            // Only ImageView children of the star row are changed; any other child is skipped.
            for (int i = 0; i < llStars.ChildCount; i++) {
                View v = llStars.GetChildAt(i);
                if (v is ImageView) {
                    ImageView iv = v as ImageView;
                    Drawable drawable = iv.Drawable;
                    iv.Alpha = .2f;
                    // Uses the same BGPending tint and 0.2 alpha that ColorInStar applies to an
                    // unfilled star, so the opening state matches "no rating".
                    drawable.SetColorFilter(new PorterDuffColorFilter(theme.BGPending, PorterDuff.Mode.SrcIn));
                    iv.SetImageDrawable(drawable);
                    iv.Clickable = true;
                    iv.Enabled = true;
                }
            }
            //END stars

            //START tips
            tvTipTitle.Type = LabelType.Subtitle;
            tvTipTitle.Text = AppLocalization.Labels.appt_leaveATip;

            // Tier example: with a total of 80.00, getTipAmount gives 8.00, 12.00 and 16.00 for
            // 10, 15 and 20 percent. The click handlers call getTipAmount again, so a tap uses the
            // current total.
            createTipCircle(tvTipTier1Percentage);
            tvTipTier1Percentage.Text = "10%";
            tvTipTier1Dollar.Type = LabelType.Text;
            tvTipTier1Dollar.Text = getTipAmount(10).GetCurrency();
            tvTipTier1Percentage.Click += (object? s, EventArgs? e) => {
                SelectTip(getTipAmount(10), tvTipTier1Percentage, tvTipTier1Dollar);
            };
            createTipCircle(tvTipTier2Percentage);
            tvTipTier2Percentage.Text = "15%";
            tvTipTier2Dollar.Type = LabelType.Text;
            tvTipTier2Dollar.Text = getTipAmount(15).GetCurrency();
            tvTipTier2Percentage.Click += (object? s, EventArgs? e) => {
                SelectTip(getTipAmount(15), tvTipTier2Percentage, tvTipTier2Dollar);
            };
            createTipCircle(tvTipTier3Percentage);
            tvTipTier3Percentage.Text = "20%";
            tvTipTier3Dollar.Type = LabelType.Text;
            tvTipTier3Dollar.Text = getTipAmount(20).GetCurrency();
            tvTipTier3Percentage.Click += (object? s, EventArgs? e) => {
                SelectTip(getTipAmount(20), tvTipTier3Percentage, tvTipTier3Dollar);
            };


            // Lowercased localized prompt; resetTipCircles and SetCustomTip restore this same
            // text.
            btnCustomTip.Text = AppLocalization.Labels.common_enterCustomAmount.ToLower();
            btnCustomTip.SetTextColor(TelleLioApp.Theme.ActionColor);
            btnCustomTip.SetBackgroundColor(Color.Transparent);

            tvCustomTipDesc.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(10, this));

            //END tips
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Switches stages by showing one button row and hiding the other. In Tip mode the stars
        /// are disabled rather than hidden, so the rating stays visible, and the comment box gives
        /// way to the submitted message. With pShowTipOnly, the star row, the tip title, the rating
        /// container and the separator are hidden as well.
        /// </summary>
        private void SetViewMode(FeedbackViewMode pMode, bool pShowTipOnly = false)
        {
            mFeedbackViewMode = pMode;
            if (pMode == FeedbackViewMode.Review)
            {
                llTipButtons.Visibility = ViewStates.Gone;
                llFeedbackButtons.Visibility = ViewStates.Visible;
                llTipContainer.Visibility = ViewStates.Gone;
                llStarContainer.Enabled = true;
                ivStar1.Enabled = true;
                ivStar2.Enabled = true;
                ivStar3.Enabled = true;
                ivStar4.Enabled = true;
                ivStar5.Enabled = true;
                etContentArea.Visibility = ViewStates.Visible;
                tvSubmittedMessage.Visibility = ViewStates.Gone;

            }
            else if (pMode == FeedbackViewMode.Tip)
            {
                llTipButtons.Visibility = ViewStates.Visible;
                llFeedbackButtons.Visibility = ViewStates.Gone;
                llTipContainer.Visibility = ViewStates.Visible;
                llStarContainer.Enabled = false;
                ivStar1.Enabled = false;
                ivStar2.Enabled = false;
                ivStar3.Enabled = false;
                ivStar4.Enabled = false;
                ivStar5.Enabled = false;
                etContentArea.Visibility = ViewStates.Gone;
                tvSubmittedMessage.Visibility = ViewStates.Visible;

                if (pShowTipOnly)
                {
                    llStarContainer.Visibility = ViewStates.Gone;
                    tvTipTitle.Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.llRatingContainer).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.vwFeedbackSeparator).Visibility = ViewStates.Gone;
                }
            }
        }
        /// <summary>
        /// Stores the rating, enables submit and fills every star up to pRating. Example: 3 fills
        /// stars one to three and fades four and five. Star five uses equality, which for ratings 1
        /// to 5 matches a test of at least 5.
        /// </summary>
        public void SelectRating(int pRating)
        {
            mRating = pRating;
            btnSubmit.EnableButton();
            ColorInStar(ivStar1, pRating >= 1);
            ColorInStar(ivStar2, pRating >= 2);
            ColorInStar(ivStar3, pRating >= 3);
            ColorInStar(ivStar4, pRating >= 4);
            ColorInStar(ivStar5, pRating == 5);
        }
        private void ColorInStar(ImageView imageView, Boolean pShouldFillIn)
        {
            // Mutate gives this view its own drawable state, so tinting one star does not tint
            // other drawables loaded from the same resource.
            var drawable = imageView.Drawable.Mutate();
            if (pShouldFillIn)
            {
                drawable.SetColorFilter(new PorterDuffColorFilter(TelleLioApp.Theme.PrimaryColor, PorterDuff.Mode.SrcIn));
                imageView.Alpha = 1;
            } else
            {
                imageView.Alpha = .2f;
                drawable.SetColorFilter(new PorterDuffColorFilter(TelleLioApp.Theme.BGPending, PorterDuff.Mode.SrcIn));
            }
            imageView.SetImageDrawable(drawable);
        }

        /// <summary>
        /// Clears the comment and sets the rating to 0, so DismissPage later sees no review. It
        /// then reports the skip to the server and calls CheckDoTip once the call completes.
        /// ResultActivity will therefore open only if a tip is given afterwards.
        /// </summary>
        private void SkipFeedback(object sender, EventArgs e)
        {
            etContentArea.Text = string.Empty;
            mRating = 0;

            btnSkip.ShowLoading();

            // The web call runs on a pool thread; every view change has to go back through
            // RunOnUiThread.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(async delegate (object? state)
            {
                BIAppointmentReviewReturn? ret = await WebHandler.Instance.SkipReview(TelleLioApp.Auth, mAppointmentId);

                RunOnUiThread(() =>
                {
                    btnSkip.HideLoading();

                        CheckDoTip();

                });
            }));

        }
        /// <summary>
        /// Sets ShouldHoldNotications, which every DismissPage branch clears again. The
        /// submitted-message text is set before the call so the Tip view can show what was sent.
        /// Example: a comment Great cut is shown as "Great cut" in quotes, and a blank comment
        /// shows the no-messages text instead.
        /// </summary>
        private void SubmitFeedback(object sender, EventArgs e)
        {
            TelleLioApp.ShouldHoldNotications = true;
            //DISPLAY LOADING ANIM
            btnSubmit.ShowLoading();

            // Read on the UI thread before queuing; the background delegate sends this copy and
            // never touches the EditText.
            string comments = etContentArea.Text;

            if (string.IsNullOrWhiteSpace(comments))
            {
                tvSubmittedMessage.Text = AppLocalization.Messages.appt_requests_noMessages;
            }
            else
            {
                tvSubmittedMessage.Text = "\"" + comments + "\"";
            }


            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(async delegate (object? state)
            {
                //MAKE API CALL IN THREADPOOL
                BIAppointmentReviewReturn? ret = await WebHandler.Instance.SubmitReview(TelleLioApp.Auth, mAppointmentId, mRating, comments);

                RunOnUiThread(() =>
                {
                    btnSubmit.HideLoading();

                    // Null means no response from the server. A response with Success false shows
                    // the server's message. In both cases the page stays in Review mode.
                    if (ret != null)
                    {

                        if (ret.Success == true)
                        {
                            // On success the page first moves to the tip step or closes. It then
                            // sends a local broadcast carrying the appointment id so that
                            // listeners refresh that appointment silently.
                            CheckDoTip();

                            Intent refreshMyApptsIntent = new Intent(BroadcastKeys.SilentAppointmentRefresh);
                            refreshMyApptsIntent.PutExtra("pAppointmentId", mAppointmentId);
                            LocalBroadcastManager.GetInstance(this).SendBroadcast(refreshMyApptsIntent);
                        }
                        else
                        {
                            ActivityExtensions.Alert(this, AppLocalization.Labels.common_requestFailed, ret.Message, null);
                        }

                    }
                    else
                    {
                        //NO RESULT FROM SERVER
                        ActivityExtensions.Alert(this, AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater, null);
                    }

                });

            }));

        }

        /// <summary>
        /// Example: company payments are on, the total is 50.00 and skipTip is false, so the Tip
        /// view opens. With skipTip true or a total of 0, the page is dismissed instead.
        /// </summary>
        public void CheckDoTip() {
            if (mCanAddTip && !mSkipTip)
            {
                SetViewMode(FeedbackViewMode.Tip);
            } else {
                DismissPage();
            }
        }

        /// <summary>
        /// Every branch finishes the activity and clears ShouldHoldNotications. With
        /// sendBackResult, the caller gets Result.Ok with "data" true when mTotalTip is above zero
        /// and "tip" as a double. Otherwise ResultActivity opens only if a rating or a tip was
        /// given.
        /// </summary>
        public void DismissPage() {
            if (mSendBackResultOnDismiss)
            {
                Intent returnIntent = new Intent();
                returnIntent.PutExtra("data", mTotalTip > 0);
                returnIntent.PutExtra("tip", (double)mTotalTip);
                SetResult(Result.Ok, returnIntent);
                Finish();
                TelleLioApp.ShouldHoldNotications = false;
            }
            else
            {
                if (mRating > 0 || mTotalTip > 0)
                {
                    string message = "";
                    // Reads the comment box again, trimmed. SkipFeedback emptied it, so a skipped
                    // review passes an empty message.
                    if (!string.IsNullOrWhiteSpace(etContentArea.Text))
                    {
                        message = etContentArea.Text.Trim();
                    }
                    ResultActivity.OpenActivity(this, AppLocalization.Labels.common_submitted, mMessage, mRating, message, mApptStaffName, mTotalTip);
                    Finish();
                    TelleLioApp.ShouldHoldNotications = false;
                }
                else
                {
                    Finish();
                    TelleLioApp.ShouldHoldNotications = false;
                }
            }


        }
        /// <summary>
        /// Hides the keyboard, clears every tier highlight and replaces mTotalTip with the parsed
        /// custom amount, so a custom tip overrides a tapped tier. Example: "7.5" gives 7.5,
        /// enables Add Tip and puts the formatted amount on the custom button. A blank or zero
        /// entry disables Add Tip and restores the prompt.
        /// </summary>
        private void SetCustomTip(object? sender, EventArgs e)
        {
            InputMethodManager? inputManager = this.GetSystemService(Context.InputMethodService) as InputMethodManager;

            if (this.CurrentFocus != null)
            {
                inputManager.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }

            etCustomTip.ClearFocus();

            // resetTipCircles also resets the custom button text; the branch below then sets its
            // final label.
            resetTipCircles();
            mTotalTip = 0;

            if (!string.IsNullOrWhiteSpace(etCustomTip.Text))
            {
                mTotalTip = etCustomTip.Text.ToDecimalFromMoneyFormattedDecimal();
            }

            rlCustomTipContainer.Visibility = ViewStates.Gone;

            if (mTotalTip > 0)
            {
                btnSubmitTip.EnableButton();
                btnCustomTip.Text = String.Format(AppLocalization.Labels.appt_tipAmount, mTotalTip.GetCurrency());
            }
            else
            {
                btnSubmitTip.DisableButton();
                btnCustomTip.Text = AppLocalization.Labels.common_enterCustomAmount.ToLower();
            }

        }
        /// <summary>
        /// Shows the panel and focuses the amount field, which runs the FocusChange handler that
        /// clears a zero value.
        /// </summary>
        private void PromptCustomAmout(object? sender, EventArgs e)
        {
            rlCustomTipContainer.Visibility = ViewStates.Visible;
            etCustomTip.RequestFocus();
        }
        /// <summary>
        /// Shows a loading dialog and settles on a payment method off the UI thread. It then either
        /// opens the payment picker or shows a confirmation dialog. The picker's answer comes back
        /// through OnActivityResult, which sets mPaymentSelected and calls AddTip again. That
        /// second run skips selection and goes straight to the dialog.
        /// </summary>
        private void AddTip(object? sender, EventArgs e)
        {
            var progress = this.GetLoadingDialog();

            System.Threading.ThreadPool.QueueUserWorkItem(async delegate (object? state)
            {
                var service = await APPPaymentMethodService.NewService();
                // Methods stored for the current user are loaded first. If none are stored and
                // card payment is enabled, the list is downloaded from the server instead.
                mUserPaymentMethods = await service.GetAllWithChildren(x => x.UserId == TelleLioApp.Auth.UserId);

                if (mUserPaymentMethods.Count == 0 && TelleLioApp.CurrentCompany.IsCardPaymentEnabled){
                    mUserPaymentMethods = await DataHelper.DownloadCustomerPaymentMethods(TelleLioApp.Auth);
                }

                APPPaymentMethod? payMethod = await service.TryGetDefaultCard(TelleLioApp.Auth);

                // Selection runs only while nothing is chosen. Without the appointment's card id,
                // it takes the default card if cards are enabled, otherwise a PayPal entry if
                // PayPal is enabled. With a card id, it takes the matching stored card if cards
                // are enabled, otherwise PayPal. If none of these applies the value stays null and
                // the picker opens.
                if (mPaymentSelected == null)
                {
                    if (String.IsNullOrEmpty(mPayCardId))
                    {
                        if (payMethod != null && TelleLioApp.CurrentCompany.IsCardPaymentEnabled)
                        {
                            mPaymentSelected = payMethod;
                        }
                        else if (TelleLioApp.CurrentCompany.IsPayPalEnabled)
                        {
                            // A type of 2 with an empty card id stands for PayPal. The dialog and
                            // SendTip treat every type other than 1 as non-card.
                            mPaymentSelected = new APPPaymentMethod()
                            {
                                Type = 2,
                                CardId = ""
                            };
                        }
                    }
                    else {
                        //staging payment methods dont exist on device
                        bool didFind = false;
                        if (TelleLioApp.CurrentCompany.IsCardPaymentEnabled)
                        {
                            // Compares each method's CardId with the appointment's card id and
                            // stops at the first match.
                            foreach (APPPaymentMethod pm in mUserPaymentMethods)
                            {
                                if (pm.CardId == mPayCardId)
                                {
                                    mPaymentSelected = pm;
                                    didFind = true;
                                    break;
                                }
                            }
                        }

                        if (didFind == false && TelleLioApp.CurrentCompany.IsPayPalEnabled)
                        {
                            mPaymentSelected = new APPPaymentMethod()
                            {
                                Type = 2,
                                CardId = ""
                            };
                        }
                    }
                }

                RunOnUiThread(() =>
                {
                    // Dismissed on the UI thread before the picker or the dialog is shown.
                    progress.Dismiss();

                    if (mPaymentSelected == null)
                    {
                        Intent intent = new Intent(this, typeof(PaymentMethodsActivity));
                        intent.PutExtra("isForSelection", true);
                        StartActivityForResult(intent, RESULT_SELECT_PAYMENT);
                    }
                    else
                    {
                        string sTip = mTotalTip.GetCurrency();
                        AlertDialog apptAlert = new AlertDialog.Builder(this).Create();
                        apptAlert.SetTitle(String.Format(AppLocalization.Labels.appt_tipAmount, sTip));
                        apptAlert.SetMessage(String.Format(AppLocalization.Messages.appt_tip_prompt, sTip, mApptStaffName, StringFormatHelper.GetFullDate(mApptDate)));
                        String pLabel = AppLocalization.Labels.pay_paypalCheckout;
                        // Type 1 is a card and is labelled with its last four digits; every other
                        // type is labelled as PayPal checkout.
                        if (mPaymentSelected.Type == 1)
                        {
                            pLabel = "****" + mPaymentSelected.Last4;
                        }
                        string payWith = string.Format(AppLocalization.Labels.common_yes_payWith, pLabel);
                        // The confirm button charges a card directly through SendTip; for PayPal
                        // it first gets approval through PayByPaypal.
                        apptAlert.SetButton(payWith, delegate (object? c, DialogClickEventArgs ev)
                        {
                            if (mPaymentSelected.Type == 1)
                            {
                                SendTip();
                            }
                            else {
                                PayByPaypal();
                            }
                        });
                        // Choosing a different method is offered only when card payments are
                        // enabled; the picker's result re-enters AddTip.
                        if (TelleLioApp.CurrentCompany != null && TelleLioApp.CurrentCompany.IsCardPaymentEnabled)
                        {
                            apptAlert.SetButton2(AppLocalization.Labels.common_selectDifferentPaymentM, delegate (object? c, DialogClickEventArgs ev)
                            {
                                Intent intent = new Intent(this, typeof(PaymentMethodsActivity));
                                intent.PutExtra("isForSelection", true);
                                StartActivityForResult(intent, RESULT_SELECT_PAYMENT);
                            });
                        }
                        apptAlert.SetButton3(AppLocalization.Labels.common_cancelBtn, delegate (object? c, DialogClickEventArgs ev)
                        {
                        });
                        apptAlert.Show();
                    }
                });
            });
        }
        /// <summary>
        /// Asks the server to create a gratuity payment for mTotalTip. On success, the returned
        /// AuthUrl is shown in a PayPal web view that replaces rlFragContainer and is added to the
        /// back stack, so back returns to the tip screen. This activity is set as the client's
        /// result delegate, so the IPayPalResultDelegate methods below receive the outcome.
        /// </summary>
        private void PayByPaypal()
        {
            var client = new PayPalApiClient();

            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(async delegate (object? state)
            {
                BIPayPalReturn? ret = await WebHandler.Instance.PPCreateGratuityPayment(TelleLioApp.Auth, mAppointmentId, mTotalTip);

                RunOnUiThread(() =>
                {
                    if (ret != null)
                    {
                        if (ret.Success == true)
                        {
                            MauiPageFragment? mauiFrag = new MauiPageFragment(new PayPalWebView(ret.AuthUrl), 0);
                            client.ParentController = this;
                            client.ResultDelegate = this;

                            AndroidX.Fragment.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
#pragma warning disable CS8604 // Possible null reference argument.
                            transaction.Replace(Resource.Id.rlFragContainer, mauiFrag, "Paypal");
#pragma warning restore CS8604 // Possible null reference argument.
                            transaction.AddToBackStack("paypalFragment");
                            transaction.Commit();

                        }
                        else
                        {
                            ActivityExtensions.Alert(this, AppLocalization.Labels.common_requestFailed, ret.Message, null);
                        }

                    }
                    else
                    {
                        //NO RESULT FROM SERVER
                        ActivityExtensions.Alert(this, AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater, null);
                    }

                });

            }));
        }
        /// <summary>
        /// Sends the tip with either a card token or PayPal ids. The selected card's id is sent as
        /// the Stripe token only when no PayPal payment id is given and the method is type 1;
        /// otherwise the token stays empty. Success closes the page through DismissPage, while a
        /// failure keeps the Tip view open and shows an alert.
        /// </summary>
        private void SendTip(string pPaypalPaymentId = "", string pPaypalPayerId = "")
        {

            string stripeCardToken = "";
            if (string.IsNullOrWhiteSpace(pPaypalPaymentId) && mPaymentSelected.Type == 1) {
                stripeCardToken = mPaymentSelected.CardId;
            }

            btnSubmitTip.ShowLoading();

            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(async delegate (object? state)
            {
                BIAppointmentReturn? ret = await WebHandler.Instance.PayAppointmentGratuity(TelleLioApp.Auth, mAppointmentId, mTotalTip, stripeCardToken, pPaypalPaymentId, pPaypalPayerId);

                RunOnUiThread(() =>
                {
                    btnSubmitTip.HideLoading();
                    if (ret != null)
                    {
                        if (ret.Success == true)
                        {
                            DismissPage();
                        }
                        else
                        {
                            ActivityExtensions.Alert(this, AppLocalization.Labels.common_requestFailed, ret.Message, null);
                        }

                    }
                    else
                    {
                        //NO RESULT FROM SERVER
                        ActivityExtensions.Alert(this, AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater, null);
                    }

                });

            }));
        }

        /// <summary>
        /// Sets the tip to 0 before dismissing, so no tip is reported or returned even if a tier
        /// had been tapped.
        /// </summary>
        private void SkipTip(object sender, EventArgs e) {

            mTotalTip = 0;
            DismissPage();
        }


        /// <summary>
        /// Returns all three circles to grey, returns the dollar labels to plain text and restores
        /// the custom-button prompt. SelectTip and SetCustomTip call it first, so only one option
        /// shows as selected.
        /// </summary>
        private void resetTipCircles() {
            createTipCircle(tvTipTier1Percentage);
            createTipCircle(tvTipTier2Percentage);
            createTipCircle(tvTipTier3Percentage);

            tvTipTier1Dollar.Type = LabelType.Text;
            tvTipTier2Dollar.Type = LabelType.Text;
            tvTipTier3Dollar.Type = LabelType.Text;


            btnCustomTip.Text = AppLocalization.Labels.common_enterCustomAmount.ToLower();

        }
        /// <summary>
        /// Builds a new light-grey oval for each call, so no two circles share one background
        /// drawable.
        /// </summary>
        private void createTipCircle(ThemeTextView pLabel) {
            var gradientDrawable = new GradientDrawable();
            gradientDrawable.SetColor((int)Color.LightGray);
            gradientDrawable.SetShape(ShapeType.Oval);
            pLabel.Background = gradientDrawable;
            pLabel.SetTextColor(Color.Black);
            pLabel.Type = LabelType.SubtitleText;
            pLabel.Enabled = true;
            pLabel.Clickable = true;
        }
        /// <summary>
        /// Takes a percentage of the pre-tax total without rounding. Example: a total of 33.33 at
        /// 15 gives 0.15 × 33.33 = 4.9995; formatting for display goes through GetCurrency.
        /// </summary>
        private decimal getTipAmount(decimal pPercentage) {
            decimal conv = pPercentage / 100;
            return mTotalBeforeTax * conv;
        }
        /// <summary>
        /// Example: tapping 20% with a total of 80 sets mTotalTip to 16 and fills that circle with
        /// the theme's primary color. The reset beforehand turns a custom-amount label back into
        /// the prompt.
        /// </summary>
        public void SelectTip(decimal pAmt, ThemeTextView pPercentageLabel, ThemeTextView pDollarLabel) {
            resetTipCircles();
            mTotalTip = pAmt;
            var gradientDrawable = new GradientDrawable();
            gradientDrawable.SetColor((int)TelleLioApp.Theme.PrimaryColor);
            gradientDrawable.SetShape(ShapeType.Oval);
            pPercentageLabel.Background = gradientDrawable;
            pPercentageLabel.SetTextColor(TelleLioApp.Theme.PrimaryTextColor);
            pPercentageLabel.Type = LabelType.SubtitleText;
            pDollarLabel.Type = LabelType.SubtitleText;

            btnSubmitTip.EnableButton();
        }
        #endregion
        /// <summary>
        /// Only an Ok result from the payment picker is handled. Its "data" extra holds the chosen
        /// method as JSON, which replaces mPaymentSelected before AddTip runs again. Any other
        /// result leaves the selection as it was and shows no dialog.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok && requestCode == RESULT_SELECT_PAYMENT)
            {
                string jsonString = data.Extras.GetString("data");
                APPPaymentMethod? paymentMethod = JsonConvert.DeserializeObject<APPPaymentMethod>(jsonString);
                mPaymentSelected = paymentMethod;
                AddTip(null, null);
            }
        }

        /// <summary>
        /// PayPal approval hands back the payer and payment ids; they go to SendTip in its own
        /// parameter order, payment id first.
        /// </summary>
        void IPayPalResultDelegate.Success(string pPayerId, string pPaymentId, object pSender)
        {
            SendTip(pPaymentId, pPayerId);
        }

        /// <summary>
        /// A PayPal failure shows a generic alert; the error text passed in is not displayed, and
        /// the Tip view stays open.
        /// </summary>
        void IPayPalResultDelegate.Error(string pError)
        {
            ActivityExtensions.Alert(this, AppLocalization.Labels.pay_paymentFailed, AppLocalization.Messages.pay_transactionCouldNotComplete, null);
        }

        /// <summary>
        /// Cancelling PayPal changes nothing, so the Tip view stays as it was.
        /// </summary>
        void IPayPalResultDelegate.Cancelled()
        {
        }

    }
}
