/*
 * Lets a user whose account was recovered pick a username and password and confirm an email and
 * phone, then saves them and signs in. OpenActivity packs the recovery data into intent extras,
 * and OnCreate reads them back, fills the fixed views and builds the email and phone fields in
 * code. Those fields are ordered by recovery method, and a confirmation field is added for the
 * contact that was not used to recover. Every text change reruns CheckEnableNext to gate the save
 * button. A tap runs FormValidation, then UpdateProfile sends the update on a pool thread, logs in
 * with the new password and routes to the home or login screen.
 */
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Content;
using System.IO;
using System.Reflection;
using System;
using System.Threading;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using TelleLio.Models;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels;
using TelleLio.Models.RequestModels.Impl;
using SharedCore;
using SharedCore.AuthServices;
using SharedCore.Domain;
using SharedCore.Helper;
using SharedCore.Helpers;
using SharedCore.Interfaces;
using SharedCore.WebServices;
using Color = Android.Graphics.Color;

namespace TelleLio.AndroidNS
{
    /// <summary>
    /// Exported = false keeps other apps from launching this screen directly, so it is reached
    /// through OpenActivity. AdjustResize shrinks the layout when the keyboard opens instead of
    /// covering the lower fields.
    /// </summary>
    [Activity(Label = "Update Account", Theme = "@style/MyAppTheme", ScreenOrientation = ScreenOrientation.Portrait, Exported = false, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class UpdateRecoveredAccountActivity : BaseActivity
    {
        private ImageView ivLockIcon;
        private ThemeTextView tvPageTitle;
        private ThemeTextView tvPageSubtitle;

        private LinearLayout llEmailPhoneContainer;

        private ThemeTextView txtUsernameLabel;
        private ThemeTextView txtUsernameLabel2;
        private EditText txtUsername;

        private ThemeTextView txtPasswordLabel;
        private EditText txtPassword;

        private ThemeTextView txtConfirmPasswordLabel;
        private EditText txtConfirmPassword;

        private ThemeTextView tvPasswordRules;

        private LoadingButton btnUpdate;

        private ThemeTextView txtEmailLabel;
        private EditText etEmail;

        private ThemeTextView txtEmailConfirmationLabel;
        /// <summary>
        /// Only one of etEmailConfirmation and etPhoneConfirmation is created in OnCreate and the
        /// other stays null. CheckEnableNext, FormValidation and UpdateProfile use that null check
        /// to know which pair to require, compare or highlight.
        /// </summary>
        private EditText etEmailConfirmation;

        private ThemeTextView txtPhoneLabel;
        private EditText etPhone;

        private ThemeTextView txtPhoneConfirmationLabel;
        private EditText etPhoneConfirmation;

        /// <summary>
        /// When true, CheckEnableNext keeps the save button disabled even if every field passes its
        /// checks.
        /// </summary>
        private bool mForceDisableSaveBtn;

        private long mCompanyId;
        private string mCompanyName;
        private long mUserId;
        private string mCountryCode;
        /// <summary>
        /// Recovery method from the caller. OnCreate only tests whether it contains "Email",
        /// ignoring case, to choose which contact is prefilled and which one gets a confirmation
        /// field.
        /// </summary>
        private string mRecoveryMethod;
        /// <summary>
        /// Sent back unchanged in the update request; it is 0 when the extra is missing.
        /// </summary>
        private long mRecoveryToken;

        /// <summary>
        /// Mask watchers for the phone field and for its confirmation field. The second one is
        /// created only on the email recovery path, so CheckEnableNext tests both for null.
        /// </summary>
        private TelleLio.AndroidNS.Listeners.MaskedTextFieldDelegate mPhoneTextChangeListener1;
        private TelleLio.AndroidNS.Listeners.MaskedTextFieldDelegate mPhoneTextChangeListener2;

        /// <summary>
        /// Starts the screen with all recovery data as intent extras. Each key must match the one
        /// OnCreate reads, or that value arrives as 0 or null.
        /// </summary>
        public static void OpenActivity(Context pCtx, long pCompanyId, string pCompanyName, long pUserId, string pUserName, string pEmail, string pPhoneMask, string pCountryCode, string pPhone, string pRecoveryMethod, long pRecoveryToken)
        {
            Intent i = new Intent(pCtx, typeof(UpdateRecoveredAccountActivity));
            i.PutExtra("companyId", pCompanyId);
            i.PutExtra("companyName", pCompanyName);
            i.PutExtra("userId", pUserId);
            i.PutExtra("userName", pUserName);
            i.PutExtra("email", pEmail); 
            i.PutExtra("phoneMask", pPhoneMask);
            i.PutExtra("countryCode", pCountryCode);
            i.PutExtra("phone", pPhone);
            i.PutExtra("recoveryMethod", pRecoveryMethod);
            i.PutExtra("recoveryToken", pRecoveryToken);

            pCtx.StartActivity(i); 
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must contain every id looked up below, because each FindViewById result
            // is used without a null check.
            SetContentView(Resource.Layout.activity_updateRecoveredAccount);
            var theme = TelleLioApp.Theme;

            // A missing long extra falls back to 0 and a missing string extra to null.
            mCompanyId = Intent.GetLongExtra("companyId", 0);
            mCompanyName = Intent.GetStringExtra("companyName");
            mUserId = Intent.GetLongExtra("userId", 0);
            var userName = Intent.GetStringExtra("userName");
            var email = Intent.GetStringExtra("email");
            var phoneMask = Intent.GetStringExtra("phoneMask");
            var phone = Intent.GetStringExtra("phone");
            mCountryCode = Intent.GetStringExtra("countryCode");
            mRecoveryMethod = Intent.GetStringExtra("recoveryMethod");
            mRecoveryToken = Intent.GetLongExtra("recoveryToken", 0);

            ivLockIcon = FindViewById<ImageView>(Resource.Id.ivLockIcon);
            // The unlock icon is read from an embedded resource of the SharedCore assembly. When
            // the loader returns null, the image view keeps whatever the layout gives it.
            var lockIconBytes = SharedCore.ResourceLoader.GetEmbeddedResourceBytes(
               Assembly.GetAssembly(typeof(SharedCore.ResourceLoader)), "Icons.icon_unlock.png");

            if (lockIconBytes != null)
            {
                using (var imageStream = new MemoryStream(lockIconBytes))
                {
                    var imageBitmap = Android.Graphics.BitmapFactory.DecodeStream(imageStream);
                    ivLockIcon.SetImageBitmap(imageBitmap);
                }
            }

            tvPageTitle = FindViewById<ThemeTextView>(Resource.Id.tvPageTitle);
            tvPageTitle.Text = TelleLioCore.AppLocalization.Labels.widget_UpdateAccountInfo;
            tvPageTitle.Type = LabelType.TitleText;

            tvPageSubtitle = FindViewById<ThemeTextView>(Resource.Id.tvPageSubtitle);
            tvPageSubtitle.Text = TelleLioCore.AppLocalization.Labels.widget_EnterInformation;
            tvPageSubtitle.Type = LabelType.Text;

            llEmailPhoneContainer = FindViewById<LinearLayout>(Resource.Id.llEmailPhoneContainer);

            txtUsernameLabel = FindViewById<ThemeTextView>(Resource.Id.txtUsernameLabel);
            // A leading asterisk marks the required credential fields: username, password and
            // password confirmation.
            txtUsernameLabel.Text = "*" + TelleLioCore.AppLocalization.Labels.widget_CreateUsername;
            txtUsernameLabel2 = FindViewById<ThemeTextView>(Resource.Id.txtUsernameLabel2);
            txtUsernameLabel2.Text = TelleLioCore.AppLocalization.Labels.widget_UsernameAdditionalInfo;
            txtUsername = FindViewById<EditText>(Resource.Id.txtUsername);
            // Each credential field reruns CheckEnableNext on every edit, so the save button
            // follows the current input.
            txtUsername.TextChanged += (sender, e) =>
            {
                CheckEnableNext();
            };

            txtPasswordLabel = FindViewById<ThemeTextView>(Resource.Id.txtPasswordLabel);
            txtPasswordLabel.Text = "*" + TelleLioCore.AppLocalization.Labels.usr_password;
            txtPassword = FindViewById<EditText>(Resource.Id.txtPassword);
            txtPassword.TextChanged += (sender, e) =>
            {
                CheckEnableNext();
            };

            txtConfirmPasswordLabel = FindViewById<ThemeTextView>(Resource.Id.txtConfirmPasswordLabel);
            txtConfirmPasswordLabel.Text = "*" + TelleLioCore.AppLocalization.Labels.widget_ConfirmPassword;
            txtConfirmPassword = FindViewById<EditText>(Resource.Id.txtConfirmPassword);
            txtConfirmPassword.TextChanged += (sender, e) =>
            {
                CheckEnableNext();
            };

            tvPasswordRules = FindViewById<ThemeTextView>(Resource.Id.tvPasswordRules);
            tvPasswordRules.Text = TelleLioCore.AppLocalization.Labels.widget_passwordRule;
            tvPasswordRules.SetTextColor(Color.Gray);

            btnUpdate = FindViewById<LoadingButton>(Resource.Id.btnUpdate);
            btnUpdate.Text = TelleLioCore.AppLocalization.Labels.widget_SaveLogin.ToLower();
            btnUpdate.IsPrimary = true;
            btnUpdate.Click += UpdateProfile;
            // The button starts disabled. Only CheckEnableNext turns it on, once an edit leaves
            // every required field filled.
            btnUpdate.DisableButton();

            // Email and phone
            var fontSize = 13;
            // One LayoutParams instance is shared by every label created in code, giving each a
            // full-width row and a top margin of 10. LayoutParams margins are in pixels, not
            // density-independent units.
            LinearLayout.LayoutParams buttonParams = new LinearLayout.LayoutParams(
                ActionBar.LayoutParams.MatchParent, ActionBar.LayoutParams.WrapContent);

            buttonParams.TopMargin = 10;

            txtEmailLabel = new ThemeTextView(this);
            txtEmailLabel.Text = TelleLioCore.AppLocalization.Labels.common_emailAddress;
            txtEmailLabel.LayoutParameters = buttonParams;

            etEmail = new EditText(this);
            etEmail.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
            etEmail.TextChanged += (sender, e) =>
            {
                // Resetting the color to black undoes the red that UpdateProfile sets when the
                // server reports that the account already exists.
                etEmail.SetTextColor(Color.Black);
                CheckEnableNext();
            };
            // TextSize is set in scaled pixels, the default unit of the TextSize setter.
            etEmail.TextSize = fontSize;

            txtPhoneLabel = new ThemeTextView(this);
            txtPhoneLabel.Text = TelleLioCore.AppLocalization.Labels.usr_phone;
            txtPhoneLabel.LayoutParameters = buttonParams;

            etPhone = new EditText(this);
            etPhone.InputType = InputTypes.ClassPhone;
            etPhone.TextSize = fontSize;
            // The phone field gets a Custom mask watcher built from the caller's phoneMask.
            // CheckEnableNext reads its IsMaskFilled before it allows saving.
            mPhoneTextChangeListener1 = new TelleLio.AndroidNS.Listeners.MaskedTextFieldDelegate(etPhone, TelleLio.AndroidNS.Listeners.MaskedTextFieldTypes.Custom);
            etPhone.AddTextChangedListener(mPhoneTextChangeListener1);
            mPhoneTextChangeListener1.ApplyCustomMask(phoneMask);
            mPhoneTextChangeListener1.ApplyMask(etPhone, false);
            etPhone.TextChanged += (sender, e) =>
            {
                etPhone.SetTextColor(Color.Black);
                CheckEnableNext();
            };

            // On email recovery the email is prefilled and shown first, and the phone is typed and
            // confirmed in a second field. The recoveryMethod extra must be non-null here.
            if (mRecoveryMethod.IndexOf("Email", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Assigning Text fires TextChanged, so CheckEnableNext runs now. That is why the
                // credential fields, etEmail and etPhone all exist before this point. At this
                // moment etPhoneConfirmation is still null, so it is skipped.
                etEmail.Text = email;
                llEmailPhoneContainer.AddView(txtEmailLabel);
                llEmailPhoneContainer.AddView(etEmail);
                llEmailPhoneContainer.AddView(txtPhoneLabel);
                llEmailPhoneContainer.AddView(etPhone);

                // Confirmation
                txtPhoneConfirmationLabel = new ThemeTextView(this);
                txtPhoneConfirmationLabel.LayoutParameters = buttonParams;
                txtPhoneConfirmationLabel.Text = TelleLioCore.AppLocalization.Labels.widget_ConfirmPhoneNumber;
                 
                etPhoneConfirmation = new EditText(this);
                etPhoneConfirmation.InputType = InputTypes.ClassPhone; 

                // The confirmation field gets its own watcher with the same phoneMask, so both
                // phone entries are typed under the same mask.
                mPhoneTextChangeListener2 = new TelleLio.AndroidNS.Listeners.MaskedTextFieldDelegate(etPhoneConfirmation, TelleLio.AndroidNS.Listeners.MaskedTextFieldTypes.Custom);
                etPhoneConfirmation.AddTextChangedListener(mPhoneTextChangeListener2);
                mPhoneTextChangeListener2.ApplyCustomMask(phoneMask);
                mPhoneTextChangeListener2.ApplyMask(etPhoneConfirmation, false);
                etPhoneConfirmation.TextChanged += (sender, e) =>
                { 
                    etPhoneConfirmation.SetTextColor(Color.Black);
                    CheckEnableNext();
                };
                etPhoneConfirmation.TextSize = fontSize;

                llEmailPhoneContainer.AddView(txtPhoneConfirmationLabel);
                llEmailPhoneContainer.AddView(etPhoneConfirmation);
            }
            else
            {
                // For any other recovery method the phone is prefilled and shown first, and the
                // email is typed and confirmed in a second field. This assignment also fires
                // CheckEnableNext while etEmailConfirmation is still null.
                etPhone.Text = phone;
                llEmailPhoneContainer.AddView(txtPhoneLabel);
                llEmailPhoneContainer.AddView(etPhone);
                llEmailPhoneContainer.AddView(txtEmailLabel);
                llEmailPhoneContainer.AddView(etEmail);

                // Confirmation
                txtEmailConfirmationLabel = new ThemeTextView(this);
                txtEmailConfirmationLabel.LayoutParameters = buttonParams;
                txtEmailConfirmationLabel.Text = TelleLioCore.AppLocalization.Labels.widget_ConfirmEmail;

                etEmailConfirmation = new EditText(this);
                etEmailConfirmation.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
                etEmailConfirmation.TextChanged += (sender, e) =>
                {
                    etEmailConfirmation.SetTextColor(Color.Black);
                    CheckEnableNext();
                };
                etEmailConfirmation.TextSize = fontSize;

                llEmailPhoneContainer.AddView(txtEmailConfirmationLabel);
                llEmailPhoneContainer.AddView(etEmailConfirmation);
            }

        }

        protected override void OnResume()
        {
            base.OnResume();

        }

        /// <summary>
        /// Enables saving only when these are all non-blank: the username, both passwords, the
        /// email, the phone and the confirmation field that exists. The phone mask must also be
        /// filled. It checks presence only; format and matching are left to FormValidation at tap
        /// time. Example: on email recovery with everything typed but the phone confirmation empty,
        /// enabled ends false.
        /// </summary>
        private void CheckEnableNext()
        {
            var enabled = true;

            if (string.IsNullOrWhiteSpace(txtUsername.Text) ||
                string.IsNullOrWhiteSpace(txtPassword.Text) || 
                string.IsNullOrWhiteSpace(txtConfirmPassword.Text))
            {
                enabled = false;
            }

            // Email and Phone
            if (string.IsNullOrWhiteSpace(etEmail.Text) ||
                string.IsNullOrWhiteSpace(etPhone.Text))
            {
                enabled = false;
            }

            // The watcher is null until OnCreate creates it. A partly typed masked phone keeps
            // saving disabled.
            if (mPhoneTextChangeListener1 != null)
            {
                if (!mPhoneTextChangeListener1.IsMaskFilled)
                { 
                    enabled = false;
                }
            }

            // Confirmation
            if (etEmailConfirmation != null &&
                string.IsNullOrWhiteSpace(etEmailConfirmation.Text)  )
            {
                enabled = false;
            }

            if (etPhoneConfirmation != null &&
              string.IsNullOrWhiteSpace(etPhoneConfirmation.Text))
            {
                enabled = false;

                if (mPhoneTextChangeListener2 != null)
                {
                    if (!mPhoneTextChangeListener2.IsMaskFilled)
                    {
                        enabled = false;
                    }
                }
            }

            // Every check above can only clear enabled, so the button turns on only when all of
            // them pass and no forced disable is set.
            if (enabled && !mForceDisableSaveBtn)
            {
                btnUpdate.EnableButton();
            }
            else
            {
                btnUpdate.DisableButton();
            }
        }

        /// <summary>
        /// Starts from the password check and then replaces the result with each later failing
        /// check, never with a success. Any failure therefore makes Success false, and the message
        /// is that of the last failing check. Example: a valid password, an invalid email and
        /// mismatched phones give the phone-not-matching message.
        /// </summary>
        private StatusReturn FormValidation()
        {
            StatusReturn result;
            result = PasswordHelper.ValidatePassword(txtPassword.Text, txtConfirmPassword.Text);

            if (!SharedStaticHelper.IsValidEmail(etEmail.Text))
            {
                result = new StatusReturn(false, TelleLioCore.AppLocalization.Messages.usr_register_invalidEmail);
            }

            // The comparison is exact and ordinal, so a difference in letter case or spacing
            // counts as a mismatch.
            if (etEmailConfirmation != null &&
                etEmail.Text != etEmailConfirmation.Text)
            {
                result = new StatusReturn(false, TelleLioCore.AppLocalization.Messages.usr_register_emailNotMatching);
            }

            // Compares the two phone fields' text exactly as it is shown.
            if (etPhoneConfirmation != null &&
                etPhone.Text != etPhoneConfirmation.Text)
            {
                result = new StatusReturn(false, TelleLioCore.AppLocalization.Messages.usr_register_phoneNotMatching);
            }

            return result;
        }

        /// <summary>
        /// On a valid form it posts the update, then signs in with the new credentials. It routes
        /// to the home screen when the profile downloads, and to the login screen when the sign-in
        /// fails or the profile does not download. On an invalid form no request is sent.
        /// </summary>
        void UpdateProfile(object sender, EventArgs e)
        {
            var formValidation = FormValidation();
            if (formValidation.Success)
            {
                // The loading dialog is obtained before the work is queued and is dismissed on the
                // UI thread once the update call returns.
                var progress = StaticHelper.GetLoadingDialog(this);
                var deviceId = StaticHelper.GetDeviceID();
                var deviceName = StaticHelper.GetDeviceName();

                var request = new UpdateRecoveredProfileRequest();
                request.CompanyId = mCompanyId;
                request.UserId = mUserId;
                request.UserName = txtUsername.Text;
                // The request carries the hashed password. clearPass keeps the typed text, because
                // Login and SetupOnLoginSuccess below are given the plain password.
                request.NewPassword = LocalAuth.HashPassword(txtPassword.Text);
                string clearPass = txtPassword.Text;
                request.Email = etEmail.Text;
                request.CountryCode = mCountryCode;
                request.Phone = etPhone.Text;
                request.RecoveryToken = mRecoveryToken;

                // The network call runs on a pool thread. Each result is handed back through
                // RunOnUiThread, because Android views and dialogs may only be touched on the UI
                // thread.
                ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    var ret = await WebHandler.Instance.UpdateRecoveredAccount(request);

                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();
                        // A null reply is reported as a connection error. A non-null reply is
                        // split by its Success flag.
                        if (ret != null)
                        {
                            if (ret.Success)
                            {
                                // Login with updated password
                                progress = StaticHelper.GetLoadingDialog(this);
                                // progress was reassigned to a fresh dialog just above. The
                                // closures below capture the variable, so they dismiss this second
                                // dialog and not the first.
                                ThreadPool.QueueUserWorkItem(async (state2) =>
                                {
                                    // Signs in with the username and plain password just saved,
                                    // the local authentication method, and this device's id and
                                    // type.
                                    var loginRet = await WebHandler.Instance.Login(mCompanyId, request.UserName, 
                                        clearPass, TelleLio.AndroidNS.Helpers.StaticHelper.GetDeviceID(),
                                        TelleLio.AndroidNS.Helpers.StaticHelper.GetDeviceType(),
                                        (long)AuthenticationMethods.Local);

                                    if (loginRet != null)
                                    {
                                        if (loginRet.Success)
                                        {
                                            // Stored local credentials are deleted before
                                            // SetupOnLoginSuccess is given the new username and
                                            // password.
                                            var localAuth = new SharedCore.AuthServices.LocalAuth(Android.App.Application.Context.PackageName);

                                            localAuth.DeleteCredentials();
                                            var thisProfile = new APPUser(loginRet);
                                            var profileDownloaded = await StaticPreferences.SetupOnLoginSuccess(this, mCompanyId, mCompanyName,
                                                request.UserName, clearPass, (int)AuthenticationMethods.Local, thisProfile, true);

                                            RunOnUiThread(() =>
                                            {
                                                progress.Dismiss();

                                                // Only true goes to HomeActivity; any other result,
                                                // including false, sends the user to LoginActivity.
                                                if (profileDownloaded == true)
                                                {
                                                    var intent = new Intent(this, typeof(HomeActivity));
                                                    // ClearTask together with NewTask makes the target
                                                    // the root of a fresh task, so pressing back cannot
                                                    // return to this screen.
                                                    intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                                                    StartActivity(intent);
                                                }
                                                else
                                                {
                                                    var intent = new Intent(this, typeof(LoginActivity));
                                                    intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                                                    StartActivity(intent);
                                                }
                                            });
                                        }
                                        else
                                        {
                                            // If the login fails after a successful update, the
                                            // user is still told the account is ready. They are
                                            // sent to the login screen once they close the alert.
                                            this.RunOnUiThread(() =>
                                            {
                                                progress.Dismiss();
                                                this.Alert(TelleLioCore.AppLocalization.Labels.usr_activated,
                                                    TelleLioCore.AppLocalization.Messages.usr_pleaseProceedToLogin,
                                                    () =>
                                                    {
                                                        var intent = new Intent(this, typeof(LoginActivity));
                                                        intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                                                        StartActivity(intent);
                                                    });
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // A null login reply is handled like a failed login: an
                                        // alert, then the login screen with a cleared task.
                                        this.RunOnUiThread(() =>
                                        {
                                            progress.Dismiss();
                                            this.Alert(TelleLioCore.AppLocalization.Labels.usr_activated,
                                                TelleLioCore.AppLocalization.Messages.usr_pleaseProceedToLogin,
                                                () =>
                                                {
                                                    var intent = new Intent(this, typeof(LoginActivity));
                                                    intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                                                    StartActivity(intent);
                                                });
                                        });
                                    }
                                });
                            }
                            else
                            {
                                // On AccountAlreadyExists, the pair that has a confirmation field
                                // turns red. That is the contact the user typed, not the prefilled
                                // one.
                                if (ret.SubStatus == ReturnCodes.AccountAlreadyExists.ToString())
                                {
                                    if (etPhoneConfirmation != null)
                                    {
                                        etPhone.SetTextColor(Color.Red);
                                        etPhoneConfirmation.SetTextColor(Color.Red);
                                    }
                                    else if (etEmailConfirmation != null)
                                    {
                                        etEmail.SetTextColor(Color.Red);
                                        etEmailConfirmation.SetTextColor(Color.Red);
                                    }

                                    // The fields are cleared only after the alert is dismissed.
                                    // The empty text fires TextChanged, which resets the color to
                                    // black and disables saving through CheckEnableNext.
                                    this.AlertV2(TelleLioCore.AppLocalization.Labels.common_requestFailed, ret.Message, () =>
                                    {
                                        if (etPhoneConfirmation != null)
                                        {
                                            // Clear 
                                            etPhone.Text = "";
                                            etPhoneConfirmation.Text = "";
                                        }
                                        else if (etEmailConfirmation != null)
                                        {
                                            // Clear 
                                            etEmail.Text = "";
                                            etEmailConfirmation.Text = "";
                                        }
                                    });
                                }
                                else
                                {
                                    // Any other failure shows the server's message as it is and
                                    // leaves the fields unchanged.
                                    this.AlertV2(TelleLioCore.AppLocalization.Labels.common_requestFailed, ret.Message);
                                }
                            }
                        }
                        else
                        {
                            this.AlertV2(TelleLioCore.AppLocalization.Labels.common_error, TelleLioCore.AppLocalization.Messages.common_connectionError_message);
                        }
                    });
                });
            }
            else
            {
                // A validation failure shows the message from FormValidation and sends nothing to
                // the server.
                this.AlertV2(TelleLioCore.AppLocalization.Labels.common_invalid, formValidation.Message);
            }
        }
    }
}
