/*
 * Lets a signed-in user add a business to their account by typing its numeric ID. On the first
 * press of the button, the ID is validated and registration is attempted. If the server reports
 * that an account already exists, the screen switches to link mode: it stores the returned
 * username and company ID, shows the password section, and the next press links the accounts
 * instead. Either path, on success, downloads the profile, saves the login through
 * StaticPreferences and opens HomeActivity in a new task. Network calls run on the thread pool,
 * and every view change is sent back through RunOnUiThread.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using BookItCore.AppLocalization;
using SharedCore.Domain;
using SharedCore.Helpers;
using SharedCore.WebServices;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Add Business", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme = "@style/MyAppTheme", WindowSoftInputMode = Android.Views.SoftInput.AdjustResize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = false)]
    public class AddBusinessActivity : BaseActivity
    {
        #region Variables

        /// <summary>
        /// Set only when the server reports an existing account, so it holds 0 until link mode
        /// starts; ForgotPassword sends it as the company to reset.
        /// </summary>
        long mCompanyID = 0;
        /// <summary>
        /// Once set to true in the existing-account branch it is never cleared, so every later
        /// press of the button goes to LinkAccount.
        /// </summary>
        bool mNeedPassword = false;
        /// <summary>
        /// Username returned by the server for the existing account. LinkAccount and ForgotPassword
        /// send it as the login name, and link mode keeps the button disabled while it is null or
        /// empty.
        /// </summary>
        string mFoundUsername = null;

        private ImageView ivClose;
        private ThemeTextView tvAddBusinessTitle;
        private EditText etCompanyId;
        private LinearLayout llExistingAccount;
        private ThemeTextView tvExistingAcctPrompt;
        private EditText etUsername;
        private EditText etPassword;
        private LoadingButton btnAdd;
        private Button btnForgotPassword;

        #endregion

        #region Setup

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RegisterSubclass(this);

            SetContentView(Resource.Layout.adding_business);

            ivClose = (ImageView)FindViewById(Resource.Id.ivClose);
            tvAddBusinessTitle = (ThemeTextView)FindViewById(Resource.Id.tvAddBusinessTitle);
            etCompanyId = (EditText)FindViewById(Resource.Id.etCompanyId);
            llExistingAccount = (LinearLayout)FindViewById(Resource.Id.llExistingAccount);
            tvExistingAcctPrompt = (ThemeTextView)FindViewById(Resource.Id.tvExistingAcctPrompt);
            etUsername = (EditText)FindViewById(Resource.Id.etUsername);
            etPassword = (EditText)FindViewById(Resource.Id.etPassword);
            btnAdd = (LoadingButton)FindViewById(Resource.Id.btnAdd);
            btnForgotPassword = (Button)FindViewById(Resource.Id.btnForgotPassword);

            ivClose.Click += delegate
            {
                Finish();
            };

            #region Labels

            tvAddBusinessTitle.Type = LabelType.Title;
            tvExistingAcctPrompt.Text = Messages.usr_enterBusinessId_prompt;
            btnAdd.Text = Labels.usr_addBusiness;
            btnAdd.IsPrimary = true;
            // The button starts disabled; only CheckEnableAdd enables it, once the field text
            // meets the current mode's rules.
            btnAdd.DisableButton();
            btnAdd.Click += TryAdd;
            // The forgot-password label is the localized text lowercased with a question mark
            // added.
            btnForgotPassword.Text = Labels.usr_forgotPassword.ToLower() + "?";
            btnForgotPassword.Click += ForgotPassword;

            #endregion

            // The existing-account section stays hidden until a registration attempt reports
            // AccountAlreadyExists.
            llExistingAccount.Visibility = ViewStates.Gone;
            etCompanyId.AfterTextChanged += CheckEnableAdd;
            etPassword.AfterTextChanged += CheckEnableAdd;
            etPassword.Hint = Labels.usr_password;
            etUsername.AfterTextChanged += CheckEnableAdd;
            etUsername.Hint = Labels.usr_username_placeholder;
            // The username field is never shown, because the username in link mode comes from the
            // server rather than from the user.
            etUsername.Visibility = ViewStates.Gone;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        #endregion

        #region Interactions

        /// <summary>
        /// Dispatches on mNeedPassword: false means a first registration attempt, true means the
        /// user is linking an existing account with a password.
        /// </summary>
        private void TryAdd(object sender, EventArgs e)
        {
            if (mNeedPassword)
            {
                LinkAccount();
            }
            else
            {
                AddBusiness();
            }
        }

        /// <summary>
        /// Disables first and then re-enables only if every rule holds, so clearing any required
        /// field turns the button off. For example, in link mode with an ID and a password typed
        /// but mFoundUsername null, the button stays disabled.
        /// </summary>
        private void CheckEnableAdd(object sender, EventArgs e)
        {
            btnAdd.DisableButton();

            if (!mNeedPassword)
            {
                if (!string.IsNullOrEmpty(etCompanyId.Text))
                {
                    btnAdd.EnableButton();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(etCompanyId.Text) && !string.IsNullOrEmpty(etPassword.Text) && !string.IsNullOrEmpty(mFoundUsername))
                {
                    btnAdd.EnableButton();
                }
            }
        }

        private void AddBusiness()
        {
            // Runs only when the field is non-empty, because the button is disabled otherwise; the
            // text must still parse as an Int64.
            long newCompanyId = long.Parse(etCompanyId.Text);

            btnAdd.ShowLoading();

            // The async delegate returns at its first await, so later steps may run on other
            // threads; this is why each view update goes through RunOnUiThread.
            ThreadPool.QueueUserWorkItem(async delegate
            {
                // A null validator means no usable response and is reported as a connection error.
                var validator = await WebHandler.Instance.ValidateForGenericApp(newCompanyId);

                if (validator != null)
                {
                    // Registration is attempted only when the server says the ID can register and
                    // returns a positive company ID.
                    if (validator.CanRegister && validator.CompanyId > 0)
                    {
                        SvcReturn registerResult = await WebHandler.Instance.RegisterGeneric(BookItApp.Auth, newCompanyId);

                        if (registerResult != null)
                        {
                            // A default BIUserReturn lets the combined check below read
                            // userData.Success even when registration failed and no profile was
                            // fetched.
                            var userData = new BIUserReturn();

                            if (registerResult.Success)
                            {
                                // The profile is requested with the auth's CompanyId set to the
                                // newly added business.
                                var afterCreateAuth = BookItApp.Auth;
                                afterCreateAuth.CompanyId = newCompanyId;
                                userData = await WebHandler.Instance.GetMyProfile(afterCreateAuth);
                            }

                            if (registerResult.Success && userData.Success)
                            {
                                // The login is saved using the current auth's username and clear
                                // password and the first user in the profile response, and keeps
                                // the remember-last-user setting as it was.
                                var profileDownloadSuccess = await StaticPreferences.SetupOnLoginSuccess(this, newCompanyId, string.Empty, BookItApp.Auth.UserName, BookItApp.Auth.ClearPassword, (int)LoginAccountType.BI, new APPUser(userData.Users[0]), StaticPreferences.RemembersLastUser(this));

                                RunOnUiThread(() =>
                                {
                                    btnAdd.HideLoading();

                                    if (profileDownloadSuccess)
                                    {
                                        Intent intent = new Intent(this, typeof(HomeActivity));
                                        // ClearTask together with NewTask makes HomeActivity the
                                        // only activity in a fresh task, so Back does not return
                                        // to this screen.
                                        intent.SetFlags(ActivityFlags.ResetTaskIfNeeded | ActivityFlags.ClearTask | ActivityFlags.NewTask);
                                        StartActivity(intent);
                                    }
                                    else
                                    {
                                        this.Alert(Labels.common_itsUsNotYou, Messages.common_connectionError_login);
                                    }
                                });
                            }
                            else
                            {
                                // SubStatus is a string, so it is compared with the enum member's
                                // name.
                                if (!registerResult.Success && registerResult.SubStatus == ReturnCodes.AccountAlreadyExists.ToString())
                                {
                                    RunOnUiThread(() =>
                                    {
                                        // The ID field is locked so that LinkAccount, which parses
                                        // the field again, uses the same company as mCompanyID.
                                        etCompanyId.Enabled = false;
                                        tvExistingAcctPrompt.Text = Messages.usr_existingAccount_prompt;
                                        llExistingAccount.Visibility = ViewStates.Visible;
                                        mFoundUsername = registerResult.FoundUserName;

                                        mCompanyID = newCompanyId;
                                        mNeedPassword = true;
                                        btnAdd.HideLoading();
                                        btnAdd.Text = Labels.usr_linkAccount;
                                    });
                                }
                                else
                                {
                                    // The registration error takes priority; the profile error is
                                    // shown only when registration succeeded.
                                    string message = "";

                                    if (!registerResult.Success)
                                    {
                                        message = registerResult.Message;
                                    }
                                    else if (!userData.Success)
                                    {
                                        message = userData.Message;
                                    }

                                    RunOnUiThread(() =>
                                    {
                                        this.Alert(Labels.usr_login_failed, message);
                                        btnAdd.HideLoading();
                                    });
                                }
                            }
                        }
                        else
                        {
                            RunOnUiThread(() =>
                            {
                                this.Alert(Labels.common_itsUsNotYou, Messages.common_connectionError_login);
                                btnAdd.HideLoading();
                            });
                        }
                    }
                    else
                    {
                        // Loading is not hidden here; the final RunOnUiThread below does that.
                        RunOnUiThread(() =>
                        {
                            this.Alert(Labels.common_invalidBusinessId, Messages.usr_register_enterBusiness_invalidError);
                        });
                    }
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        this.Alert(Labels.common_connectionError, Messages.common_connectionError_message);
                    });
                }

                // Queued after every branch, including those that already hid loading, so the
                // spinner is cleared on each outcome.
                RunOnUiThread(() =>
                {
                    btnAdd.HideLoading();
                });
            });
        }

        /// <summary>
        /// Takes the ID, the found username and the password on the UI thread before queuing the
        /// background work.
        /// </summary>
        private void LinkAccount()
        {
            long newCompanyId = long.Parse(etCompanyId.Text);
            string username = mFoundUsername;
            string password = etPassword.Text;

            btnAdd.ShowLoading();

            ThreadPool.QueueUserWorkItem(async delegate
            {
                // Sends the current auth together with the existing account's credentials, and the
                // server links the two.
                var registerResult = await WebHandler.Instance.LinkAccounts(BookItApp.Auth, username, password, newCompanyId);

                if (registerResult != null)
                {
                    var userData = new BIUserReturn();

                    if (registerResult.Success)
                    {
                        var afterCreateAuth = BookItApp.Auth;
                        afterCreateAuth.CompanyId = newCompanyId;
                        userData = await WebHandler.Instance.GetMyProfile(afterCreateAuth);
                    }

                    if (registerResult.Success && userData.Success)
                    {
                        // Unlike AddBusiness, this saves the linked account's username and the
                        // typed password rather than the current auth's credentials.
                        var profileDownloadSuccess = await StaticPreferences.SetupOnLoginSuccess(this, newCompanyId, string.Empty, username, password, (int)LoginAccountType.BI, new APPUser(userData.Users[0]), StaticPreferences.RemembersLastUser(this));

                        RunOnUiThread(() =>
                        {
                            btnAdd.HideLoading();

                            if (profileDownloadSuccess)
                            {
                                Intent intent = new Intent(this, typeof(HomeActivity));
                                intent.SetFlags(ActivityFlags.ResetTaskIfNeeded | ActivityFlags.ClearTask | ActivityFlags.NewTask);
                                StartActivity(intent);
                            }
                            else
                            {
                                this.Alert(Labels.common_itsUsNotYou, Messages.common_connectionError_login);
                            }
                        });

                        return;
                    }
                    else
                    {
                        // This branch also covers a failed profile fetch after a successful link,
                        // yet it shows only registerResult.Message.
                        RunOnUiThread(() =>
                        {
                            this.Alert(Labels.usr_login_failed, registerResult.Message);
                            btnAdd.HideLoading();
                        });
                    }
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        this.Alert(Labels.common_itsUsNotYou, Messages.common_connectionError_login);
                        btnAdd.HideLoading();
                    });
                }
            });
        }

        private void ForgotPassword(object sender, EventArgs e)
        {
            // The dialog built on this line is replaced by the one from GetLoadingDialog, which is
            // dismissed when the request finishes.
            ProgressDialog pageProgressDialog = new ProgressDialog(this);
            pageProgressDialog = StaticHelper.GetLoadingDialog(this);

            ThreadPool.QueueUserWorkItem(async delegate
            {
                var request = new TelleLio.Models.RequestModels.Impl.ForgotPwdRequest();
                // The reset request targets the username the server returned, not anything the
                // user typed.
                request.UserName = mFoundUsername;

                // The result is awaited but not checked, so the submitted alert appears whatever
                // the server replied.
                await WebHandler.Instance.ForgotPassword(mCompanyID, request);

                RunOnUiThread(() =>
                {
                    pageProgressDialog.Dismiss();
                    this.Alert(Labels.common_submitted, Messages.usr_resetPassword_linkAccount);
                });
            });
        }

        #endregion
    }
}
