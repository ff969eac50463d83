/*
 * Lets a user recover an account by having a verification code sent by email or SMS and then
 * entering that code into a row of single-digit boxes. OpenActivity passes the company and the
 * prefilled contact data as intent extras, and OnCreate reads them into fields and wires the
 * views. The send-code button calls GetCode, which asks the server for a code on a background
 * thread and then swaps the method section for the code section. Edits in the boxes pass through
 * OnCodeValueEdited and LayoutCodeValues, which spread the digits across the boxes. A code that
 * arrives by SMS is written into the boxes by HandleSMS, and a complete code is checked by
 * BtnContinue_Click, which opens UpdateRecoveredAccountActivity for the first returned user.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Opengl;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using TelleLio.Models.RequestModels.Impl;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using BookItCore;
using BookItCore.AppLocalization;
using Google.Android.Material.Tabs;
using SharedCore.Helpers;
using System;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Threading;
using static Android.Provider.MediaStore;
using static Java.Util.Jar.Attributes;
using SharedCore;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Activation", Theme = "@style/MyAppTheme",
     ScreenOrientation = ScreenOrientation.Portrait, 
     Exported = false)]

    public class RecoverAccountActivity : BaseActivity
    {
        Listeners.SmsCodeReceiver mSmsReceiver;
        private ImageView ivLockIcon;

        private ThemeTextView tvPageTitle;
        private ThemeTextView tvPageSubtitle;

        private LinearLayout llRecoveryMethod;
        private TabLayout tlRecoveryMethod;
        private TabItem tiEmail;
        private TabItem tiSMS;
        private ThemeTextView tvRecoveryTitle;

        private EditText etEmail;
        private EditText etPhone;
        private LoadingButton btnSendCode;
        private ThemeTextView tvSendRecoverDesc;
        private ThemeTextView tvCodeError;

        private ImageButton btnClose;

        private LinearLayout llRecoveryCode;
        private LinearLayout llCodeContainer;
        private LoadingButton btnResend;

        private MaskedTextFieldDelegate mPhoneTextChangeListener;

        /// <summary>
        /// Read from the "companyId" extra and 0 when it is missing; sent with both the code
        /// request and the verify request.
        /// </summary>
        private long mCompanyId;
        private string mCompanyName;
        private string mPhoneMask;
        private string mCountryCode;

        /// <summary>
        /// The last code handed to the verify request, starting at 0; OnCodeValueEdited compares
        /// against it so the same complete code is not submitted again on every later edit.
        /// </summary>
        public long mLastSubmittedCode;
        /// <summary>
        /// While true, OnCodeValueEdited returns at once; LayoutCodeValues sets it so its own Text
        /// assignments, which fire TextChanged again, do not recurse.
        /// </summary>
        public bool mIgnoreOnCodeValueEdited;

        /// <summary>
        /// Holds "Email" or "PhoneNumber" after ToggleRecoverMethod runs, and is sent as
        /// RecoverAccountMethod in both requests.
        /// </summary>
        private string mRecoveryMethod;

        /// <summary>
        /// Number of digits a complete code has; used by FormValidation, by the auto-submit check
        /// and by HandleSMS.
        /// </summary>
        int CODE_LENGTH = 6;

        /// <summary>
        /// Derived from the selected tab rather than from mRecoveryMethod, so it depends on
        /// TabPosition matching the tab order in the layout.
        /// </summary>
        private bool mIsRecoveryEmail => tlRecoveryMethod.SelectedTabPosition == (int)TabPosition.Email;

        #region Lifecycle methods
        /// <summary>
        /// The extra keys written here must match the keys OnCreate reads back; the activity is not
        /// exported, so it is started only from inside the app.
        /// </summary>
        public static void OpenActivity(Context pCtx, long pCompanyId, string pCompanyName, string pRecoveryMethod, string pPrefillText, string pCountryCode, string pPhoneMask)
        {

            Intent intent = new Intent(pCtx, typeof(RecoverAccountActivity));

            intent.PutExtra("companyId", pCompanyId);
            intent.PutExtra("companyName", pCompanyName);
            intent.PutExtra("recoverMethod", pRecoveryMethod);
            intent.PutExtra("prefillText", pPrefillText);
            intent.PutExtra("countryCode", pCountryCode);
            intent.PutExtra("phoneMask", pPhoneMask);

            pCtx.StartActivity(intent);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_recover_account);

            var activeTheme = BookItApp.Theme;

            mCompanyId = this.Intent.GetLongExtra("companyId", 0);
            mCompanyName = this.Intent.GetStringExtra("companyName");
            mRecoveryMethod = this.Intent.GetStringExtra("recoverMethod");
            string prefillText = this.Intent.GetStringExtra("prefillText");
            mPhoneMask = this.Intent.GetStringExtra("phoneMask");
            mCountryCode = this.Intent.GetStringExtra("countryCode");

            ivLockIcon = FindViewById<ImageView>(Resource.Id.ivLockIcon);

            // When the embedded icon is not found the bytes are null and the image view keeps
            // whatever the layout gives it.
            byte[] bytes = SharedCore.ResourceLoader.GetEmbeddedResourceBytes(Assembly.GetAssembly(typeof(SharedCore.ResourceLoader)), "Icons.icon_unlock.png");
            if (bytes != null)
            {
                using (var stream = new MemoryStream(bytes))
                {
                    Bitmap bitmap = BitmapFactory.DecodeStream(stream);
                    ivLockIcon.SetImageBitmap(bitmap);
                }
            }

            tvPageTitle = FindViewById<ThemeTextView>(Resource.Id.tvPageTitle);
            tvPageTitle.Text = AppLocalization.Labels.recoverAccount_login;
            tvPageTitle.Type = LabelType.TitleText;

            tvPageSubtitle = FindViewById<ThemeTextView>(Resource.Id.tvPageSubtitle);
            tvPageSubtitle.Text = AppLocalization.Labels.recoverAccount_access;
            tvPageSubtitle.Type = LabelType.Text;

            llRecoveryMethod = FindViewById<LinearLayout>(Resource.Id.llRecoveryMethod);
            llRecoveryCode = FindViewById<LinearLayout>(Resource.Id.llRecoveryCode);
            llCodeContainer = FindViewById<LinearLayout>(Resource.Id.llCodeContainer);
            tlRecoveryMethod = FindViewById<TabLayout>(Resource.Id.tlRecoveryMethod);
            tiEmail = FindViewById<TabItem>(Resource.Id.tiEmail);
            tiSMS = FindViewById<TabItem>(Resource.Id.tiSMS);
            tvRecoveryTitle = FindViewById<ThemeTextView>(Resource.Id.tvRecoveryTitle);
            tvSendRecoverDesc = FindViewById<ThemeTextView>(Resource.Id.tvSendRecoverDesc);
            tvCodeError = FindViewById<ThemeTextView>(Resource.Id.tvCodeError);
            tvCodeError.SetTextColor(Android.Graphics.Color.Red);

            etEmail = FindViewById<EditText>(Resource.Id.etEmail);
            etPhone = FindViewById<EditText>(Resource.Id.etPhone);
            btnSendCode = FindViewById<LoadingButton>(Resource.Id.btnSendCode);

            btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);
            btnClose.Click += BtnCancel_Click;

            // The phone field is formatted with the mask taken from the "phoneMask" extra.
            mPhoneTextChangeListener = new MaskedTextFieldDelegate(etPhone, MaskedTextFieldTypes.Custom);
            etPhone.AddTextChangedListener(mPhoneTextChangeListener);
            mPhoneTextChangeListener.ApplyCustomMask(mPhoneMask);
            mPhoneTextChangeListener.ApplyMask(etPhone, false);

            tvRecoveryTitle.Text = AppLocalization.Labels.recoverAccount_sendcodeTo;
            // Subscribed before the tab is selected below, so selecting a tab in code also runs
            // TabChanged.
            tlRecoveryMethod.TabSelected += TabChanged;

            // Expects the "recoverMethod" extra to be present; any value containing "Email", in
            // any case, picks the email tab, and every other value picks the phone tab.
            if (mRecoveryMethod.IndexOf("Email", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                tlRecoveryMethod.GetTabAt((int)TabPosition.Email).Select();
                // The prefill goes in before the field's TextChanged handler is attached further
                // down, so the ToggleRecoverMethod call that follows sets the initial send-button
                // state.
                etEmail.Text = prefillText;
                ToggleRecoverMethod(true);
            }
            else
            {
                tlRecoveryMethod.GetTabAt((int)TabPosition.Phone).Select();
                etPhone.Text = prefillText;
                ToggleRecoverMethod(false);

            }

            // Every EditText child of the container is treated as one digit box, and each one gets
            // the same focus and text handlers.
            for (int i = 0; i < llCodeContainer.ChildCount; i++)
            {
                if (llCodeContainer.GetChildAt(i) is EditText input)
                {
                    input.SetBackgroundColor(Android.Graphics.Color.ParseColor("#eeeeee"));

                    input.FocusChange += (object s, View.FocusChangeEventArgs e) =>
                    {
                        var txtBox = s as EditText;
                        if (txtBox.HasFocus)
                        {
                            // Selecting all on focus lets a typed digit replace the box's current
                            // digit, and clearing the flag makes sure edits in the focused box are
                            // laid out again.
                            txtBox.SetSelectAllOnFocus(true);
                            mIgnoreOnCodeValueEdited = false;
                        }
                    };

                    input.TextChanged += Input_TextChanged;
                }
            }

            // The continue and skip buttons are hidden because a code is submitted on its own once
            // all boxes are filled or an SMS supplies it.
            var btnContinue = FindViewById<LoadingButton>(Resource.Id.btnContinue);

            btnContinue.Visibility = ViewStates.Gone;

            var btnSkipForNow = FindViewById<Button>(Resource.Id.btnSkipForNow);
            btnSkipForNow.Visibility = ViewStates.Gone;

            btnResend = FindViewById<LoadingButton>(Resource.Id.btnResend);
            btnResend.Text = AppLocalization.Labels.recoverAccount_sendnew.ToLower();
            btnResend.Click += BtnResend_Click;
            btnResend.IsPrimary = true;
            btnResend.Visibility = ViewStates.Gone;

            btnSendCode.Text = AppLocalization.Labels.recoverAccount_sendcode.ToLower();
            btnSendCode.IsPrimary = true;
            // Both the first send and the resend go through the same handler, so both call GetCode
            // with the current tab's field.
            btnSendCode.Click += BtnResend_Click;

            var tvBackToLogin = FindViewById<ImageView>(Resource.Id.tvBackToLogin);

            etEmail.TextChanged += delegate (object sender, Android.Text.TextChangedEventArgs e)
            {
                CheckEnableSendCode();
            };

            etPhone.TextChanged += delegate (object sender, Android.Text.TextChangedEventArgs e)
            {
                CheckEnableSendCode();
            };

            // The screen always opens on the method section; the code section is shown only after
            // GetCode succeeds.
            llRecoveryCode.Visibility = ViewStates.Gone;
            llRecoveryMethod.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Every text change in a digit box clears the error state before the digits are laid out
        /// and checked for submission.
        /// </summary>
        private void Input_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            SetCodeTextColor(Color.Black);
            tvCodeError.Visibility = ViewStates.Gone;
            OnCodeValueEdited(sender, null);
        }

        private void TabChanged(object sender, TabLayout.TabSelectedEventArgs e)
        {
            // Position 0 is TabPosition.Email, so any other tab shows the phone field.
            ToggleRecoverMethod((e.Tab.Position == 0));
        }

        /// <summary>
        /// Switching method clears the code boxes and any error and returns to the method section,
        /// so a code entered for one method is never kept after switching to the other.
        /// </summary>
        private void ToggleRecoverMethod(bool pUseEmail)
        {
            ClearFields();
         
            SetCodeTextColor(Color.Black);
            tvCodeError.Visibility = ViewStates.Gone;

            llRecoveryCode.Visibility = ViewStates.Gone;
            llRecoveryMethod.Visibility = ViewStates.Visible;
            if (pUseEmail)
            {
                etEmail.Visibility = ViewStates.Visible;
                etPhone.Visibility = ViewStates.Gone;
                mRecoveryMethod = "Email";
            }
            else
            {
                etPhone.Visibility = ViewStates.Visible;
                etEmail.Visibility = ViewStates.Gone;
                mRecoveryMethod = "PhoneNumber";
            }

            CheckEnableSendCode();
        }

        /// <summary>
        /// Enables the send code button if the required info is filled out depnding on tab.
        /// </summary>
        private void CheckEnableSendCode()
        {
            // The button is disabled first and enabled again only when the field for the selected
            // tab has text other than whitespace, so switching tabs re-evaluates it against the
            // other field.
            ButtonExtensions.DisableButton(btnSendCode);

            if (mIsRecoveryEmail) 
            { 
                if (!string.IsNullOrWhiteSpace(etEmail.Text))
                    ButtonExtensions.EnableButton(btnSendCode);
            }
            else 
            {
                if (!string.IsNullOrWhiteSpace(etPhone.Text))
                    ButtonExtensions.EnableButton(btnSendCode);
            }
        }

        /// <summary>
        /// Event handler for when a value in the code textbox group has changed
        /// It will rearrange the values to sit in their correct boxes, eg. 2 digit entered when one box has one and has focus.
        /// It will also detect whether all boxes are filled and it will go ahead and attempt to submit.
        /// </summary>
        private void OnCodeValueEdited(object sender, AfterTextChangedEventArgs e)
        {
            if (mIgnoreOnCodeValueEdited) return;

            // Input_TextChanged passes the box as sender; a sender that is not an EditText is
            // ignored.
            var txtBox = sender as EditText;
            if (txtBox == null) return;

            for (int i = 0; i < llCodeContainer.ChildCount; i++)
            {
                var view = llCodeContainer.GetChildAt(i);
                if (view is EditText codeEntry)
                {
                    codeEntry.SetTextColor(Color.Black);
                    if (txtBox == codeEntry)
                    {
                        //this current box was updated, we need to check before and after and layout the digits of relevant
                        //.. so that any value which is more than 1 digit, it can be split out properly.
                        EditText txtBefore = null;
                        EditText txtAfter = null;

                        // The first box has no box before it and the last box has none after it,
                        // so those neighbours are passed as null.
                        if (i > 0)
                            txtBefore = llCodeContainer.GetChildAt(i - 1) as EditText;
                        if (i + 1 < llCodeContainer.ChildCount)
                            txtAfter = llCodeContainer.GetChildAt(i + 1) as EditText;

                        LayoutCodeValues(txtBefore, codeEntry, txtAfter);
                    }
                }
            }

            var code = GetCodeFromFields();
            // The code is only submitted when the boxes hold at least six digits, the number
            // differs from the last code sent, and the edited box is not empty.
            if (GetCodeDigitCount() >= CODE_LENGTH && mLastSubmittedCode != code && !string.IsNullOrWhiteSpace(txtBox.Text))
            {
                BtnContinue_Click(null, null);
            }
        }

        /// <summary>
        /// Puts the values in the appropriate textboxes. 
        /// If we have 2 values in a box, it puts the second value in the next box.
        /// If we have an empty box, it puts the cursor at the end of the previous box.
        /// </summary>
        public void LayoutCodeValues(EditText pTxtBefore, EditText pTxtCurrent, EditText pTxtAfter)
        {
            // Each Text assignment below fires TextChanged again; the flag makes those nested
            // calls return at once, and it is cleared after the try so that a caught exception
            // does not leave it set.
            mIgnoreOnCodeValueEdited = true;
            try
            {
                if (!string.IsNullOrWhiteSpace(pTxtCurrent.Text))
                {
                    // Only the first two characters are used. With "47" in box 2, box 2 keeps "4"
                    // and box 3 gets "7" and focus; in the last box there is no next box, so it
                    // keeps "7" instead.
                    if (pTxtCurrent.Text.Length >= 2)
                    {
                        var chars = pTxtCurrent.Text.ToCharArray(0, 2);
                        pTxtCurrent.Text = chars[0].ToString();
                        if (pTxtAfter != null && chars.Length > 1)
                        {
                            pTxtAfter.Text = chars[1].ToString();
                            pTxtAfter.RequestFocus();
                            if (pTxtAfter.Text.Length > 0)
                            {
                                pTxtAfter.SetSelection(pTxtAfter.Text.Length);
                            }
                        }
                        else
                        {
                            pTxtCurrent.Text = chars[1].ToString();
                        }
                    }
                    else if (pTxtAfter != null && string.IsNullOrWhiteSpace(pTxtAfter.Text))
                    {
                        pTxtAfter.RequestFocus();
                    }
                }
                else if (pTxtBefore != null)
                {
                    pTxtBefore.RequestFocus();
                    if (pTxtBefore.Text.Length > 0)
                    {
                        pTxtBefore.SetSelection(pTxtBefore.Text.Length);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            mIgnoreOnCodeValueEdited = false;
        }

        protected override void OnResume()
        {
            // A new receiver is created and registered on every resume and unregistered in
            // OnPause, so codes are only handled while the screen is in the foreground.
            base.OnResume();
            // The code that BISmsService reads from an incoming SMS comes here while this screen shows.
            mSmsReceiver = new Listeners.SmsCodeReceiver(HandleSMS);
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(this).RegisterReceiver(mSmsReceiver, new IntentFilter(GetString(Resource.String.bi_receiver_SMS)));
        }

        protected override void OnPause()
        {
            base.OnPause();
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(this).UnregisterReceiver(mSmsReceiver);
        }
        #endregion

        private void BtnResend_Click(object sender, EventArgs e)
        {
            GetCode();
        }

        /// <summary>
        /// Concatenates the box texts and parses them as one number. Empty boxes, or any non-digit,
        /// make the parse throw, and the result is 0.
        /// </summary>
        public long GetCodeFromFields()
        {
            // For example, boxes holding "0","1","2","3","4","5" give the text "012345", which
            // parses to 12345.
            try
            {
                return Int64.Parse(GetCodeText());
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            return 0;
        }

        private int GetCodeDigitCount()
        {
            string valCode = GetCodeText();
            // Returns the length only when every character is a digit; text such as "12a" counts
            // as 0, as does empty text.
            return valCode.Length > 0 && valCode.All(char.IsDigit) ? valCode.Length : 0;
        }

        /// <summary>
        /// The text of the code boxes, in order.
        /// </summary>
        private string GetCodeText()
        {
            string valCode = "";

            for (int i = 0; i < llCodeContainer.ChildCount; i++)
            {
                var view = llCodeContainer.GetChildAt(i);
                // Children that are not EditText boxes are skipped, so only the boxes' text is
                // joined.
                if (view is EditText input)
                {
                    valCode = valCode + input.Text;
                }
            }
            return valCode;
        }

        public void HandleSMS(string code)
        {
            // Codes longer than CODE_LENGTH are ignored; shorter ones are still written into the
            // boxes but not submitted.
            if (code.Length <= CODE_LENGTH)
            {
                long validationCode = 0;
                Int64.TryParse(code, out validationCode);

                for (int i = 0; i < llCodeContainer.ChildCount; i++)
                {
                    var view = llCodeContainer.GetChildAt(i);
                    if (view is EditText input)
                    {
                        // Characters are placed by child index, one per box, and boxes past the
                        // end of the code are emptied; each assignment also passes through
                        // Input_TextChanged.
                        input.Text = i < code.Length ? code.Substring(i, 1) : "";
                    }
                }

                // Only a code of exactly CODE_LENGTH characters is submitted.
                if (code.Length == CODE_LENGTH)
                {
                    BtnContinue_Click(null, null); //this will go ahead and attempt a signup
                }
            }
        }


        public void ClearFields()
        {
            try
            {
                for (int i = 0; i < llCodeContainer.ChildCount; i++)
                {
                    var view = llCodeContainer.GetChildAt(i);
                    if (view is EditText input)
                    {
                        input.Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        #region Button Handlers
        private void BtnContinue_Click(object sender, EventArgs e)
        {
            // The keyboard is hidden and the previous error cleared before validation, so a failed
            // check shows only its toast.
            tvCodeError.Visibility = ViewStates.Gone;
            SetCodeTextColor(Color.Black);
            InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            if (CurrentFocus != null)
            {
                imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
            }

            var code = GetCodeFromFields();
            var progress = StaticHelper.GetLoadingDialog(this);

            // Validation only checks that all boxes hold digits and that there are enough of them;
            // the server decides whether the code is right.
            SharedCore.Helper.StatusReturn fvRes = FormValidation();
            if (fvRes.Success)
            {
                // Shown when the service returns null, which is handled as a connection error.
                Action a = new Action(() =>
                {
                    ActivityExtensions.Alert(this, BookItCore.AppLocalization.Labels.common_connectionError, BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater, null);
                    progress.Dismiss();
                });


                // Only the field of the selected tab is sent; the other one goes as an empty
                // string.
                var req = new VerifyRecoverAccountCodeRequest
                {
                    RecoverAccountMethod = mRecoveryMethod,
                    Email = mIsRecoveryEmail ? etEmail.Text : "",
                    Phone = mIsRecoveryEmail ? "" : etPhone.Text,
                    Token = code.ToString(),
                    Lang = LanguageHelper.GetDeviceLanguage(),
                    CompanyId = this.mCompanyId
                };

                // The call runs off the UI thread, and every view change after it goes through
                // RunOnUiThread.
                new Thread(new ThreadStart(async () =>
                {
                    try
                    {
                        // The code is recorded before the request, so edits that arrive while it
                        // is pending do not submit the same value again.
                        mLastSubmittedCode = code;

                        var ret = await SharedCore.WebServices.WebHandler.Instance.VerifyRecoverAccountCode(req);
                        if (ret != null)
                        {
                            // Success needs at least one user; the first user's details, with the
                            // code, are passed on to UpdateRecoveredAccountActivity.
                            if (ret.Success && ret.Users != null && ret.Users.Count > 0)
                            {
                                RunOnUiThread(() =>
                                {
                                    SetCodeTextColor(Color.ParseColor("#72bb53"));
                                    var user = ret.Users.First();
                                    UpdateRecoveredAccountActivity.OpenActivity(this, mCompanyId, mCompanyName, user.UserId, user.UserName, user.Email, 
                                        mPhoneMask, mCountryCode, user.PhoneNumber, 
                                        this.mRecoveryMethod, code);
                                });
                            }
                            else
                            {
                                RunOnUiThread(() =>
                                {
                                    // On a rejected code the resend button is shown and the boxes
                                    // turn red with the server's message underneath.
                                    btnResend.Visibility = ViewStates.Visible;
                                    SetCodeTextColor(Color.ParseColor("#ff3823"));
                                    tvCodeError.Visibility = ViewStates.Visible;
                                    tvCodeError.Text = ret.Message;
                                    progress.Dismiss();
                                });
                            }
                        }
                        else
                        {
                            RunOnUiThread(a);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the request are logged and the loading dialog is closed,
                        // with no message for the user.
                        RunOnUiThread(() =>
                        {
                            progress.Dismiss();
                            System.Console.WriteLine(ex);
                        });
                    }

                })).Start();
            }
            else
            {
                progress.Dismiss();
               
                    Toast.MakeText(this, fvRes.Message, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Sets the color of the code entry boxes
        /// </summary>
        public void SetCodeTextColor(Color pColor)
        {
            for (int i = 0; i < llCodeContainer.ChildCount; i++)
            {
                var view = llCodeContainer.GetChildAt(i);
                if (view is EditText input)
                {
                    input.SetTextColor(pColor);
                }
            }
        }

        private SharedCore.Helper.StatusReturn FormValidation()
        {
            SharedCore.Helper.StatusReturn sr = new SharedCore.Helper.StatusReturn(true);

            // This check counts the digits entered in the boxes, so leading zeros are counted.
            if (GetCodeDigitCount() < this.CODE_LENGTH)
            {
                sr = new SharedCore.Helper.StatusReturn(false, $"Please enter the complete {CODE_LENGTH}-digit code");
            }

            return sr;
        }


        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(LoginActivity));
            // NewTask together with ClearTask clears the current task before the login screen
            // starts, so Back does not return to this screen.
            intent.SetFlags(ActivityFlags.NewTask
                | ActivityFlags.ClearTask);
            StartActivity(intent);
        }
        
        /// <summary>
        /// Builds the request from the selected tab and updates the description text before the
        /// call, so the description names the contact even if the request fails.
        /// </summary>
        private void GetCode()
        {
            var request = new TelleLio.Models.RequestModels.Impl.RecoverAccountCodeRequest()
            {
                CompanyId = mCompanyId,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                RecoverAccountMethod = mRecoveryMethod
            };
            if (mIsRecoveryEmail)
            {
                request.Email = this.etEmail.Text;
                tvSendRecoverDesc.Text = AppLocalization.Labels.widget_EnterCode + " " + etEmail.Text;
            }
            else
            {
                request.Phone = this.etPhone.Text;
                tvSendRecoverDesc.Text = AppLocalization.Labels.widget_EnterCode + " " + etPhone.Text;
            }
            var progress = StaticHelper.GetLoadingDialog(this);

            new Thread(new ThreadStart(async () =>
            {
                TelleLio.Models.Models.SvcReturn ret = null;
                // The same request model is sent to the email endpoint or the SMS endpoint
                // depending on the selected tab.
                if (mIsRecoveryEmail)
                {
                     ret = await SharedCore.WebServices.WebHandler.Instance.RecoverAccountCodeByEmail(request);
                } 
                else
                {
                    ret = await SharedCore.WebServices.WebHandler.Instance.RecoverAccountCodeBySMS(request);
                }
                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                    if (ret != null)
                    {
                        // On success the code section replaces the method section, the boxes are
                        // cleared and the first box gets focus and the keyboard so entry can start
                        // at once.
                        if (ret.Success)
                        {
                            llRecoveryCode.Visibility = ViewStates.Visible;
                            llRecoveryMethod.Visibility = ViewStates.Gone;
                            ClearFields();
                            SetCodeTextColor(Color.Black);
                            tvCodeError.Visibility = ViewStates.Gone;
                            (llCodeContainer.GetChildAt(0) as EditText).RequestFocus();
                            ((InputMethodManager)GetSystemService(Context.InputMethodService)).ShowSoftInput((llCodeContainer.GetChildAt(0) as EditText), ShowFlags.Implicit);
                        }
                        else
                        {
                            Toast.MakeText(this, ret.Message, ToastLength.Short).Show();
                        }
                        
                    }
                    else
                    {
                        Toast.MakeText(this, BookItCore.AppLocalization.Labels.common_connectionError, ToastLength.Short).Show();
                    }

                    
                });
            })).Start();

        }

        #endregion

        /// <summary>
        /// These values must match the tab order in the layout, because tabs are selected and
        /// compared by index.
        /// </summary>
        private enum TabPosition
        {
            Email = 0,
            Phone = 1
        }
    }
}
