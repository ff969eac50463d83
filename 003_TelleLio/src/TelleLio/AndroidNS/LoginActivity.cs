/*
 * Shows the sign-in screen and styles it from the app theme and brand settings. It sends username
 * and password login, password-reset and account-activation requests through WebHandler.Instance
 * on thread-pool threads, then posts the results back to the UI thread. The company used for each
 * request comes from the CompanyID property, which is filled in this order: launch extras, then
 * saved business settings, then the remembered user, with a fixed value for Branded apps. Focus
 * listeners and a layout listener hide the action buttons while a field is being edited and show
 * them again afterwards. A successful login stores the session through StaticPreferences and
 * replaces the task with HomeActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Util;
using System.Collections.Generic;
using Android.Content.PM;
using System;
using Android.Graphics;
using BookItCore;
using System.Threading;
using SharedCore.WebServices;
using TelleLio.Models.RequestModels.Impl;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using AndroidX.Core.Content;
using SharedCore;
using TelleLio.Models.Enums;
using Android.OS.Strictmode;
using Android.Net;
using TelleLio.Models.Models;
using Object = Java.Lang.Object;
using Android.Text;
using Newtonsoft.Json;
using Xamarin.Auth;
using Java.Net;
using static Android.Provider.ContactsContract;
using static Java.Util.Jar.Attributes;
using System.Security.Cryptography;
using static SharedCore.AccountHandler;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Serialization;
using Android.Graphics.Drawables;
using SharedCore.Domain;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Lannenix Client", Theme = "@style/MyAppTheme", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden,
    ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class LoginActivity : BaseActivity, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Set on the first PermissionChecks call, so the permission prompt runs at most once for
        /// each instance of this activity, even though both OnCreate and OnResume call it.
        /// </summary>
        private bool mDoneAskingPermission = false;
        private bool mInitLoadDone = false;
        private bool mShowSocial = false;
        /// <summary>
        /// The full height of the login layout, taken at the first global layout pass.
        /// OnGlobalLayout compares later heights against it to tell when the soft keyboard has
        /// shrunk the window.
        /// </summary>
        private int mllLoginHeight = 0;
        private Button btnCompany;

        private ProgressBar pbLoader;
        private LoadingButton btnLogin;
        private ThemeTextView businessIdLabel;
        private EditText txtUsername;
        private EditText txtPassword;
        private long mCompanyId;
        /// <summary>
        /// Branded apps always read BrandProperties.CompanyId, and the setter has no effect on what
        /// they read back. Other app types return whatever OnCreate or the remembered user last
        /// stored in mCompanyId.
        /// </summary>
        private long CompanyID
        {
            get
            {
                if (SharedConfig.AppType == AppType.Branded)
                {
                    return BrandProperties.CompanyId;
                }
                return mCompanyId;
            }
            set
            {
                mCompanyId = value;
            }
        }
        public string CompanyName { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// Saves the chosen business before starting the activity, so OnCreate can still recover it
        /// from StaticPreferences if it is later created without these extras.
        /// </summary>
        public static void OpenActivity(Context pCtx, long companyId, string companyName, string country)
        {
            Intent intent = new Intent(pCtx, typeof(LoginActivity));
            intent.PutExtra("mCompanyId", companyId);
            intent.PutExtra("mCompanyName", companyName);
            intent.PutExtra("mCountry", country);

            StaticPreferences.SaveBusinessSettings(companyName, companyId, country, pCtx);
            pCtx.StartActivity(intent);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);
            // A launch without extras gives companyId 0 and a null name. Only when both are
            // missing does the code fall back to the business saved by OpenActivity.
            CompanyID = Intent.GetLongExtra("mCompanyId", 0);
            CompanyName = Intent.GetStringExtra("mCompanyName");
            Country = Intent.GetStringExtra("mCountry");
            if (CompanyID == 0 && string.IsNullOrEmpty(CompanyName))
            {
                var busSettings = StaticPreferences.GetBusiness(this);
                CompanyID = busSettings.CompanyId;
                CompanyName = busSettings.CompanyName;
                Country = busSettings.Country;
            }
            // SetCustomFont runs once here over the whole login view group, before any colours or
            // texts are assigned to its children.
            SetContentView(Resource.Layout.main_login);
            ThemeHelper.SetCustomFont(FindViewById<ViewGroup>(Resource.Id.llLoginView), this);
            
            var theme = BookItApp.Theme;
            var llLoginView = FindViewById<LinearLayout>(Resource.Id.llLoginView);
            llLoginView.SetBackgroundColor(Color.White);

            pbLoader = FindViewById<ProgressBar>(Resource.Id.loader);
            btnLogin = FindViewById<LoadingButton>(Resource.Id.login_btn_login);
            btnLogin.Click += BtnLogin_Click;
            btnLogin.IsPrimary = true;
            btnLogin.Text = AppLocalization.Labels.usr_loginBtn.ToLower();
            var btnRegister = FindViewById<LoadingButton>(Resource.Id.login_btn_register);
            btnRegister.SetBackgroundColor(Color.Black);
            btnRegister.SetTextColor(Color.White);
            
            btnRegister.Click += BtnRegister_Click;
            btnRegister.Text = AppLocalization.Labels.usr_registerBtn.ToLower();
            btnRegister.SetTypeface(theme.SubtitleFont, TypefaceStyle.Normal);
            FindViewById<ImageView>(Resource.Id.splash_comp_logo).SetImageDrawable(GetDrawable(Resource.Drawable.splash_logo));
            FindViewById<ImageView>(Resource.Id.splash_comp_logo).SetScaleType(ImageView.ScaleType.FitCenter);

            btnRegister.SetBackgroundColor(BookItApp.Theme.RegisterButtonColor);
            btnRegister.SetTextColor(BookItApp.Theme.RegisterButtonTextColor);

            btnLogin.SetBackgroundColor(BookItApp.Theme.LoginButtonColor);
            btnLogin.SetTextColor(BookItApp.Theme.LoginButtonTextColor);

            Button btnForgetPassword = FindViewById<Button>(Resource.Id.btnForgotPassword);
            btnForgetPassword.Click += BtnForgetPassword_Click;
            FindViewById<ImageView>(Resource.Id.iv_login_linkedIn).Click += IvLinkedInLogin_Click;
            FindViewById<ImageView>(Resource.Id.iv_login_microsoft).Click += IvMicrosoftLogin_Click;
            FindViewById<ImageView>(Resource.Id.iv_login_facebook).Click += IvFacebookLogin_Click;
            FindViewById<ImageView>(Resource.Id.iv_login_google).Click += IvGoogleLogin_Click;
            FindViewById<ImageView>(Resource.Id.iv_login_instagram).Click += IvInstagramLogin_Click;
            btnRegister.Visibility = ViewStates.Visible;
            // With a themed background image, the layout becomes transparent and the image is
            // drawn on the window instead, cropped to the screen size.
            if (theme.HasLoginBackgroundImage)
            {
                llLoginView.SetBackgroundColor(Color.Transparent);
                int res_Drawable = Resource.Drawable.BG;
                var displayMetrics = Android.Content.Res.Resources.System.DisplayMetrics;
                var windowManager = new DisplayMetrics();
                // Pixels are turned into dp and back into pixels. For example, 1080 px at density
                // 2.625 gives (int)411.43 = 411 dp, and then 411 × 2.625 = 1078.875, which
                // truncates to 1078 px. The cast to int causes the small loss.
                var measuredHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, (int)(displayMetrics.HeightPixels / displayMetrics.Density), Android.App.Application.Context.Resources.DisplayMetrics);
                var measuredWidth = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, (int)(displayMetrics.WidthPixels / displayMetrics.Density), Android.App.Application.Context.Resources.DisplayMetrics);

                Bitmap op = BitmapFactory.DecodeResource(this.Resources, res_Drawable);
                Drawable dr = new BitmapDrawable(this.Resources, ImageHelper.scaleCenterCrop(op, measuredHeight, measuredWidth));
                Window.SetBackgroundDrawable(dr);
            }
            else
            {
                llLoginView.SetBackgroundColor(theme.LoginBackgroundColor);
            }

            var llRememberMe = FindViewById<LinearLayout>(Resource.Id.ll_remember_me);
            var cbRememberMe = FindViewById<CheckBox>(Resource.Id.cb_remember_login);

            var llAuthBar = FindViewById<LinearLayout>(Resource.Id.ll_login_authBar);

            txtUsername = FindViewById<EditText>(Resource.Id.et_username);
            txtPassword = FindViewById<EditText>(Resource.Id.et_password);
            btnCompany = FindViewById<Button>(Resource.Id.et_business);

            txtUsername.SetBackgroundColor(ThemeHelper.GetColorWithAlpha(theme.LoginTextColor, 0.3f));
            txtPassword.SetBackgroundColor(ThemeHelper.GetColorWithAlpha(theme.LoginTextColor, 0.3f));
            btnCompany.SetBackgroundColor(ThemeHelper.GetColorWithAlpha(theme.LoginTextColor, 0.3f));

            txtUsername.SetTextColor(theme.LoginTextColor);
            txtPassword.SetTextColor(theme.LoginTextColor);
            btnCompany.SetTextColor(theme.LoginTextColor);

            txtUsername.SetHintTextColor(ThemeHelper.GetColorWithAlpha(theme.LoginTextColor, 0.4f));
            txtPassword.SetHintTextColor(ThemeHelper.GetColorWithAlpha(theme.LoginTextColor, 0.4f));
            btnCompany.SetHintTextColor(ThemeHelper.GetColorWithAlpha(theme.LoginTextColor, 0.4f));

            btnForgetPassword.SetTextColor(theme.LoginTextColor);
            cbRememberMe.SetTextColor(theme.LoginTextColor);
            // ColorStateList pairs each state set with the colour at the same index in the colors
            // array. Both arrays must therefore keep the same length and order.
            int[][] states = new int[][]{
                new int[]{ global::Android.Resource.Attribute.StateEnabled },
                new int[]{ global::Android.Resource.Attribute.StateEnabled },
                new int[]{ global::Android.Resource.Attribute.StateChecked },
                new int[]{ global::Android.Resource.Attribute.StatePressed }
            };

            int[] colors = new int[]{
                (int)theme.LoginTextColor,
                (int)theme.LoginTextColor,
                (int)theme.PrimaryColor,
                (int)theme.PrimaryColor
            };
            Android.Content.Res.ColorStateList myList = new Android.Content.Res.ColorStateList(states, colors);
            cbRememberMe.ButtonTintList = myList;
            cbRememberMe.Text = AppLocalization.Labels.usr_rememberMe.ToLower();
            btnForgetPassword.Text = AppLocalization.Labels.usr_forgotPassword.ToLower() + "?";
            txtUsername.Hint = AppLocalization.Labels.usr_username_placeholder.ToLower();
            txtPassword.Hint = AppLocalization.Labels.usr_password_placeholder.ToLower();
            btnCompany.Hint = AppLocalization.Labels.common_businessId.ToLower();

            // The default chain is username Next, then password Done. Single apps below extend the
            // chain to the business field, which then ends with Done.
            txtUsername.ImeOptions = ImeAction.Next;
            txtPassword.ImeOptions = ImeAction.Done;

            businessIdLabel = FindViewById<ThemeTextView>(Resource.Id.lbl_business_access_at);
            businessIdLabel.Type = LabelType.SubtitleText;
            btnCompany.Visibility = ViewStates.Gone;
            businessIdLabel.Visibility = ViewStates.Gone;

            // Only Single apps show the business field and its label, because there the user types
            // the company. Branded apps fill in a fixed company and keep the field hidden.
            if (SharedConfig.AppType == AppType.Single)
            {
                txtUsername.ImeOptions = ImeAction.Next;
                txtPassword.ImeOptions = ImeAction.Next;
                btnCompany.ImeOptions = ImeAction.Done;
                btnCompany.Visibility = ViewStates.Visible;
                businessIdLabel.Visibility = ViewStates.Visible;
            }
            else if (SharedConfig.AppType == AppType.Branded)
            {
                CompanyID = BrandProperties.CompanyId;
                CompanyName = BrandProperties.CompanyName;
                btnCompany.Text = BrandProperties.CompanyName;
            }
            // Next on the username field moves focus to the password field. The other IME actions
            // are left to the default handling.
            txtUsername.EditorAction += (sender, args) =>
            {
                if (args.ActionId == ImeAction.Next)
                {
                    txtPassword.RequestFocus();
                }
            };

            // Done clears focus and hides the keyboard. Next only comes up in Single apps, where
            // the password's IME option was changed to Next, and moves focus on to the business
            // field.
            txtPassword.EditorAction += (sender, args) =>
            {
                if (args.ActionId == ImeAction.Done)
                {
                    txtPassword.ClearFocus();
                    InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                    if (CurrentFocus != null)
                    {
                        imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
                    }
                }
                else if (args.ActionId == ImeAction.Next)
                {
                    btnCompany.RequestFocus();
                }
            };

            // Ends the Single-app input chain by dropping focus and hiding the keyboard. Clearing
            // focus also fires the focus listeners, which show the buttons again.
            btnCompany.EditorAction += (sender, args) =>
            {
                if (args.ActionId == ImeAction.Done)
                {
                    btnCompany.ClearFocus();
                    InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                    if (CurrentFocus != null)
                    {
                        imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
                    }
                }
            };
            // Remember-me fills both fields from the stored local credentials. This includes the
            // clear password, so the login button can be enabled at once.
            btnCompany.Text = this.CompanyName;
            if (StaticPreferences.RemembersLastUser(this))
            {
                var userOj = new SharedCore.AuthServices.LocalAuth(PackageName);
                txtUsername.Text = userOj.UserName;
                txtPassword.Text = userOj.ClearPassword;
                cbRememberMe.Checked = true;
                // The stored company only wins when neither the extras nor the saved business
                // settings gave one.
                if (CompanyID == 0 && string.IsNullOrEmpty(CompanyName))
                {
                    btnCompany.Text = userOj.CompanyName;
                    CompanyID = userOj.CompanyId;
                }
            }
            else
            {
                txtUsername.Text = "";
                txtPassword.Text = "";
                cbRememberMe.Checked = false;
            }

            // Each provider row stays visible only when all of its brand settings are present.
            // mShowSocial turns true if at least one provider qualifies.
            if (string.IsNullOrEmpty(BrandProperties.FacebookClientScopeSecret) || string.IsNullOrEmpty(BrandProperties.FacebookClientId))
            {
                FindViewById<RelativeLayout>(Resource.Id.rlFacebookAuthview).Visibility = ViewStates.Gone;
            }
            else
            {
                mShowSocial = true;
            }

            if (string.IsNullOrEmpty(BrandProperties.MicrosoftClientId) || string.IsNullOrEmpty(BrandProperties.MicrosoftURLScheme))
            {
                FindViewById<RelativeLayout>(Resource.Id.rlMicrosoftAuthView).Visibility = ViewStates.Gone;
            }
            else
            {
                mShowSocial = true;
            }

            if (string.IsNullOrEmpty(BrandProperties.LinkedInValidateURL))
            {
                FindViewById<RelativeLayout>(Resource.Id.rlLinkedInAuthView).Visibility = ViewStates.Gone;
            }
            else
            {
                mShowSocial = true;
            }

            if (string.IsNullOrEmpty(BrandProperties.InstagramClientId) || string.IsNullOrEmpty(BrandProperties.InstagramClientSecret) || string.IsNullOrEmpty(BrandProperties.InstagramPrivateUrl))
            {
                FindViewById<RelativeLayout>(Resource.Id.rlInstagramAuthView).Visibility = ViewStates.Gone;
            }
            else
            {
                mShowSocial = true;
            }

            if (string.IsNullOrEmpty(BrandProperties.GoogleAuthClientId) || string.IsNullOrEmpty(BrandProperties.GoogleURLScheme))
            {
                FindViewById<RelativeLayout>(Resource.Id.rlGoogleAuthView).Visibility = ViewStates.Gone;
            }
            else
            {
                mShowSocial = true;
            }

            // If no provider is configured, the whole social bar is hidden.
            if (!mShowSocial)
            {
                llAuthBar.Visibility = ViewStates.Gone;
            }

            // While any of the three inputs has focus, the business field, its label, the social
            // bar and all buttons are hidden. Once none has focus, they are shown again, but the
            // business field and label come back only in Single apps.
            txtUsername.FocusChange += (object sender, View.FocusChangeEventArgs e) =>
            {

                if (txtUsername.HasFocus || txtPassword.HasFocus || btnCompany.HasFocus)
                {
                    btnCompany.Visibility = ViewStates.Gone;
                    businessIdLabel.Visibility = ViewStates.Gone;
                    llAuthBar.Visibility = ViewStates.Gone;
                    btnRegister.Visibility = ViewStates.Gone;
                    btnLogin.Visibility = ViewStates.Gone;
                    llRememberMe.Visibility = ViewStates.Gone;
                }
                else
                {

                    // Hiding the keyboard is posted to the UI thread and runs after the visibility
                    // changes below it.
                    RunOnUiThread(() =>
                    {
                        ((InputMethodManager)GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(txtUsername.WindowToken, 0);
                    });
                    llAuthBar.Visibility = ViewStates.Visible;
                    btnRegister.Visibility = ViewStates.Visible;
                    btnLogin.Visibility = ViewStates.Visible;
                    llRememberMe.Visibility = ViewStates.Visible;
                    if (SharedConfig.AppType == AppType.Single)
                    {
                        btnCompany.Visibility = ViewStates.Visible;
                        businessIdLabel.Visibility = ViewStates.Visible;
                    }
                }
            };

            // Same as the username handler, with the keyboard hidden through the password field's
            // window token.
            txtPassword.FocusChange += (object sender, View.FocusChangeEventArgs e) =>
            {
                if (txtUsername.HasFocus || txtPassword.HasFocus || btnCompany.HasFocus)
                {
                    btnCompany.Visibility = ViewStates.Gone;
                    businessIdLabel.Visibility = ViewStates.Gone;
                    llAuthBar.Visibility = ViewStates.Gone;
                    btnRegister.Visibility = ViewStates.Gone;
                    btnLogin.Visibility = ViewStates.Gone;
                    llRememberMe.Visibility = ViewStates.Gone;
                }
                else
                {

                    RunOnUiThread(() =>
                    {
                        ((InputMethodManager)GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(txtPassword.WindowToken, 0);
                    });
                    llAuthBar.Visibility = ViewStates.Visible;
                    btnRegister.Visibility = ViewStates.Visible;
                    btnLogin.Visibility = ViewStates.Visible;
                    llRememberMe.Visibility = ViewStates.Visible;
                    if (SharedConfig.AppType == AppType.Single)
                    {
                        btnCompany.Visibility = ViewStates.Visible;
                        businessIdLabel.Visibility = ViewStates.Visible;
                    }
                }
            };

            // The business field's own listener toggles only the bar, the buttons and remember-me.
            // It leaves itself and its label as they are.
            btnCompany.FocusChange += (object sender, View.FocusChangeEventArgs e) =>
            {
                if (txtUsername.HasFocus || txtPassword.HasFocus || btnCompany.HasFocus)
                {
                    llAuthBar.Visibility = ViewStates.Gone;
                    btnRegister.Visibility = ViewStates.Gone;
                    btnLogin.Visibility = ViewStates.Gone;
                    llRememberMe.Visibility = ViewStates.Gone;
                }
                else
                {
                    llAuthBar.Visibility = ViewStates.Visible;
                    btnRegister.Visibility = ViewStates.Visible;
                    btnLogin.Visibility = ViewStates.Visible;
                    llRememberMe.Visibility = ViewStates.Visible;
                }
            };


            // The activity is its own global layout listener, so OnGlobalLayout runs after every
            // layout pass of the login view.
            llLoginView.ViewTreeObserver.AddOnGlobalLayoutListener(this);

            // On first creation this call asks for permissions, and the later OnResume call is
            // then skipped by the flag.
            PermissionChecks();
            // Every text change in the three fields re-runs the login-button check, so the button
            // tracks the current input.
            txtUsername.AfterTextChanged += (s, e) =>
            {
                CheckEnableLogin();
            };
            txtPassword.AfterTextChanged += (s, e) =>
            {

                CheckEnableLogin();
            };
            btnCompany.AfterTextChanged += (s, e) =>
            {
                CheckEnableLogin();
            };

            // Sets the starting button state, since remembered credentials may already have been
            // put into the fields before these listeners were attached.
            CheckEnableLogin();


            // If this activity was started without a company name extra, tapping the field opens
            // BusinessActivity to choose one. Otherwise the activity finishes, returning to the
            // previous activity on the back stack.
            btnCompany.Click += (object sender, EventArgs e) =>
            {
                if ((string.IsNullOrEmpty(this.Intent.GetStringExtra("mCompanyName"))))
                {
                    Intent business = new Intent(this, typeof(BusinessActivity));
                    StartActivity(business);
                }
                else
                {
                    this.Finish();
                }
            };
            // The callback given here ignores the result.
            BookItApp.CheckVersion((bool success) =>
            {
            });


            ThemeTextView lblSignIn = FindViewById<ThemeTextView>(Resource.Id.lbl_sign_in);
            lblSignIn.Type = LabelType.SubtitleText;
            lblSignIn.SetTextColor(theme.LoginTextColor);

            ThemeTextView versionText = FindViewById<ThemeTextView>(Resource.Id.app_version_text);
            versionText.Type = LabelType.SubtitleText;
            versionText.SetTextColor(theme.LoginTextColor);
           
        }

        /// <summary>
        /// The login button is enabled only when username and password are both non-empty and, in
        /// Single apps, the business text is non-empty as well. For example, in a Single app with
        /// "ann", "pw" and an empty business field, the result is disabled.
        /// </summary>
        private void CheckEnableLogin()
        {
            string username = FindViewById<EditText>(Resource.Id.et_username).Text;
            string password = FindViewById<EditText>(Resource.Id.et_password).Text;


            bool enabled = true;
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                enabled = false;
            }
            if (SharedConfig.AppType == AppType.Single && string.IsNullOrEmpty(btnCompany.Text))
            {
                enabled = false;
            }
            if (enabled)
                btnLogin.EnableButton();
            else
                btnLogin.DisableButton();
        }

        /// <summary>
        /// Detects the soft keyboard by comparing the view's current height with the first height
        /// it recorded, and hides the action rows while the keyboard is up.
        /// </summary>
        void ViewTreeObserver.IOnGlobalLayoutListener.OnGlobalLayout()
        {
            var llLoginView = FindViewById<LinearLayout>(Resource.Id.llLoginView);

            // The first pass stores the baseline. Its difference is 0, so the rows are shown.
            if (mllLoginHeight == 0)
            {
                mllLoginHeight = llLoginView.Height;
            }
            var heightDiff = mllLoginHeight - llLoginView.Height;

            // The threshold is in pixels. For example, a baseline of 1800 that shrinks to 1100
            // gives a difference of 700, which hides the rows, while a shrink to 1600 gives 200,
            // which shows them.
            if (heightDiff > 300)
            {
                FindViewById<LinearLayout>(Resource.Id.ll_login_authBar).Visibility = ViewStates.Gone;
                FindViewById<LoadingButton>(Resource.Id.login_btn_register).Visibility = ViewStates.Gone;
                FindViewById<LoadingButton>(Resource.Id.login_btn_login).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.ll_remember_me).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById<LinearLayout>(Resource.Id.ll_login_authBar).Visibility = ViewStates.Visible;
                FindViewById<LoadingButton>(Resource.Id.login_btn_register).Visibility = ViewStates.Visible;
                FindViewById<LoadingButton>(Resource.Id.login_btn_login).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.ll_remember_me).Visibility = ViewStates.Visible;
            }
        }
        /// <summary>
        /// The permission request here does nothing when OnCreate has already asked, because
        /// mDoneAskingPermission is already true.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            PermissionChecks();
        }
        public override void OnBackPressed()
        {
            base.OnBackPressed();

        }

        /// <summary>
        /// Lets the user choose between an email reset and a phone reset. The positive button leads
        /// to the email flow and the negative button to the phone flow.
        /// </summary>
        private void BtnForgetPassword_Click(object sender, EventArgs e)
        {
            var alert = new AlertDialog.Builder(this).Create();
            alert.SetTitle(AppLocalization.Labels.usr_forgotPassword);
            alert.SetMessage(AppLocalization.Messages.common_pleaseSelectOption + ":");

             alert.SetButton(AppLocalization.Labels.usr_resetPassword_use_email, delegate
            {
                ForgotPassword(false);
            });

             alert.SetButton2(AppLocalization.Labels.usr_resetPassword_use_phone, delegate
            {
                ForgotPassword(true);
            });
            alert.Show();
        }

        /// <summary>
        /// Builds a dialog with one input for email or phone number, plus a business-ID input in
        /// Single apps, and sends the reset request off the UI thread.
        /// </summary>
        private void ForgotPassword(bool pResetViaPhone)
        {

            var alert = new AlertDialog.Builder(this).Create();
            alert.SetTitle(AppLocalization.Labels.usr_forgotPassword);

            if (SharedConfig.AppType == AppType.Single)
            {
                if (pResetViaPhone)
                    alert.SetMessage(AppLocalization.Messages.usr_resetPassword_phoneAndBusinessPrompt);
                else
                    alert.SetMessage(AppLocalization.Messages.usr_resetPassword_emailAndBusinessPrompt);
            }
            else
            {
                if (pResetViaPhone)
                    alert.SetMessage(AppLocalization.Messages.usr_resetPassword_phonePrompt);
                else
                    alert.SetMessage(AppLocalization.Messages.usr_resetPassword_emailPrompt);
            }

            // The default horizontal orientation is kept when there is only one input. Single apps
            // switch it to vertical so the two inputs stack.
            var layout = new LinearLayout(this);

            EditText emailInput = new EditText(this);
            LinearLayout.LayoutParams flp = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.WrapContent);
            // Margins are raw pixels, not dp. The same flp object is given to both inputs.
            flp.SetMargins(30, 30, 30, 30);
            emailInput.LayoutParameters = flp;
            layout.AddView(emailInput);

            if (pResetViaPhone)
            {
                emailInput.Hint = AppLocalization.Labels.usr_phoneNumber;
            }
            else
            {
                emailInput.Hint = AppLocalization.Labels.common_email;
            }
            emailInput.SetRawInputType(Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress);

            EditText companyInput = new EditText(this);
            // companyInput is created in every case, so the submit handler can always refer to it,
            // but only Single apps add it to the layout.
            if (SharedConfig.AppType == AppType.Single)
            {
                LinearLayout.LayoutParams llLp = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.MatchParent);
                llLp.SetMargins(30, 30, 30, 30);
                layout.LayoutParameters = llLp;
                layout.Orientation = Orientation.Vertical;

                companyInput.LayoutParameters = flp;
                layout.AddView(companyInput);

                companyInput.Hint = AppLocalization.Labels.common_businessId;
                companyInput.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned;
            }
            alert.SetView(layout);


            // Input values are read when Submit is tapped, before the work is queued.
            alert.SetButton(AppLocalization.Labels.common_submit, (c, ev) =>
            {
                string input = emailInput.Text;
                long companyId = 0;

                // In Single apps an empty or unreadable business field leaves companyId at 0. Other
                // app types always send the brand's company id.
                if (SharedConfig.AppType == AppType.Single)
                {
                    if (!string.IsNullOrEmpty(companyInput.Text))
                        Int64.TryParse(companyInput.Text, out companyId);
                }
                else
                {
                    companyId = BrandProperties.CompanyId;
                }

                // The request runs on a thread-pool thread, and every dialog it shows goes through
                // RunOnUiThread.
                ThreadPool.QueueUserWorkItem(async o =>
                {
                    ForgotPwdRequest model = new ForgotPwdRequest();
                    if (pResetViaPhone)
                    {
                        model.PhoneNumber = input;
                    }
                    else
                    {
                        model.UserName = input;
                    }
                    // A null result is treated as a connection failure. A non-null result with
                    // Success false shows the message the server returned.
                    var ret = await WebHandler.Instance.ForgotPassword(companyId, model);

                    RunOnUiThread(() =>
                    {
                        if (ret != null)
                        {
                            if (ret.Success)
                            {
                                if (pResetViaPhone)
                                {
                                    this.Alert(AppLocalization.Labels.common_success, AppLocalization.Messages.usr_resetPassword_sentSms);
                                }
                                else
                                {
                                    this.Alert(AppLocalization.Labels.common_success, AppLocalization.Messages.usr_resetPassword_sent);
                                }
                            }
                            else
                            {
                                this.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
                            }
                        }
                        else
                        {
                            this.Alert(AppLocalization.Labels.common_error, AppLocalization.Messages.common_connectionError_message);
                        }
                    });
                });
            });

            alert.SetButton2(AppLocalization.Labels.common_cancelBtn, delegate { });

            alert.Show();
        }

        /// <summary>
        /// Returns true for an empty list and false if any permission is not granted. Every entry
        /// is checked and the loop does not stop early.
        /// </summary>
        private bool HasPermissions(List<string> pPermissions)
        {
            bool hasPerms = true;
            foreach (string perm in pPermissions)
            {
                if (ContextCompat.CheckSelfPermission(this, perm) != Permission.Granted)
                {
                    hasPerms = false;
                }
            }
            return hasPerms;
        }

        /// <summary>
        /// Builds the list of permissions to ask for. The notification permission is added only on
        /// API level 33 (Tiramisu) and above, where it exists.
        /// </summary>
        private void PermissionChecks()
        {
            if (!mDoneAskingPermission)
            {
                mDoneAskingPermission = true;
                List<string> permsToAskFor = new List<string>();

                permsToAskFor.Add(Android.Manifest.Permission.WriteExternalStorage);
                permsToAskFor.Add(Android.Manifest.Permission.ReadExternalStorage);
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    permsToAskFor.Add(Android.Manifest.Permission.PostNotifications);
                }

                //Called the first time we request (only once)
                if (!HasPermissions(permsToAskFor))
                {
                    // 222 is the request code passed back to OnRequestPermissionsResult.
                    RequestPermissions(permsToAskFor.ToArray(), 222);
                }
            }
        }

        /// <summary>
        /// Only forwards to the base class, so a denied permission does not change anything on this
        /// screen.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        //UI Event handlers
        private void BtnRegister_Click(object sender, EventArgs e)
        {
            // Branded apps open registration without company extras. Other app types pass the
            // current company ID, name and country along.
            if (SharedConfig.AppType == AppType.Branded)
            {
                Intent browseRegister = new Intent(this, typeof(RegisterActivity));
                this.StartActivity(browseRegister);
            }
            else
            {
                Intent register = new Intent(this, typeof(RegisterActivity));
                register.PutExtra("companyId", CompanyID);
                register.PutExtra("companyName", CompanyName);
                register.PutExtra("companyCountry", Country);
                this.StartActivity(register);
            }
        }

        /// <summary>
        /// Reads the input on the UI thread, disables the button and logs in on a thread-pool
        /// thread. Every outcome dismisses the loading dialog and re-enables the button on the UI
        /// thread.
        /// </summary>
        private void BtnLogin_Click(object sender, EventArgs e)
        {

            var progress = StaticHelper.GetLoadingDialog(this);
            try
            {
                // The company and the field values are captured here, so edits made after the tap
                // do not affect the request that is already running.
                var companyId = CompanyID;
                string username = FindViewById<EditText>(Resource.Id.et_username).Text;
                string password = FindViewById<EditText>(Resource.Id.et_password).Text;
                btnLogin.DisableButton();

                // Empty input is checked again inside the worker. PromptActivation calls this
                // method directly, and this check then ends with a toast instead of a request.
                ThreadPool.QueueUserWorkItem(async o =>
                {
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                    {
                        Core core = new Core();
                        string token = AccountHandler.GetFirebaseToken();
                        // Sends the device's Firebase token and device type along with the
                        // credentials, and marks the attempt as a local username and password
                        // login.
                        var loginRet = await WebHandler.Instance.Login(companyId, username, password, token, StaticHelper.GetDeviceType(), (long)AuthenticationMethods.Local);

                        if (loginRet != null)
                        {
                            if (loginRet.Success)
                            {
                                // Before the session is saved, any stored local credentials are
                                // deleted. SetupOnLoginSuccess receives the remember-me flag with
                                // the new credentials.
                                if (!string.IsNullOrEmpty(password))
                                {
                                    var auth = new SharedCore.AuthServices.LocalAuth(Android.App.Application.Context.PackageName);
                                    auth.DeleteCredentials();
                                }
                                // This is awaited before navigation, so HomeActivity starts only
                                // after the session data has been stored.
                                await StaticPreferences.SetupOnLoginSuccess(this, companyId, btnCompany.Text, username, password, (int)AppType.Single, new APPUser(loginRet), FindViewById<CheckBox>(Resource.Id.cb_remember_login).Checked);
                                this.RunOnUiThread(() =>
                                {
                                    progress.Dismiss();
                                    btnLogin.EnableButton();
                                    Intent explore = new Intent(this, typeof(HomeActivity));
                                    // ClearTask together with NewTask removes the login screen and
                                    // everything below it from the back stack.
                                    explore.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                                    this.StartActivity(explore);
                                });
                            }
                            else
                            {
                                // A NotActivated status opens the activation dialog instead of the
                                // failure alert.
                                if (loginRet.Status == ReturnCodes.NotActivated.ToString())
                                {
                                    this.RunOnUiThread(() =>
                                    {
                                        progress.Dismiss();
                                        btnLogin.EnableButton();
                                        PromptActivation();
                                    });
                                }
                                else
                                {
                                    this.RunOnUiThread(() =>
                                   {
                                       progress.Dismiss();
                                       btnLogin.EnableButton();
                                       this.Alert(AppLocalization.Labels.usr_login_failed, loginRet.Message);
                                   });
                                }
                            }
                        }
                        else
                        {
                            this.RunOnUiThread(() =>
                            {
                                progress.Dismiss();
                                btnLogin.EnableButton();
                                this.Alert(AppLocalization.Labels.common_itsUsNotYou, AppLocalization.Messages.common_connectionError_login);
                            });
                        }
                    }
                    else
                    {
                        this.RunOnUiThread(() =>
                        {
                            progress.Dismiss();
                            btnLogin.EnableButton();
                            Toast.MakeText(this, "Missing Username or Password", ToastLength.Short).Show();
                        });
                    }
                });

            }
            catch (Exception)
            {
                // The try block covers the synchronous steps up to queuing the work. This alert
                // dismisses the loading dialog and re-enables the button in its callback.
                this.Alert(AppLocalization.Labels.common_itsUsNotYou, AppLocalization.Messages.common_connectionError_login, () =>
                {
                    progress.Dismiss();
                    btnLogin.EnableButton();
                });
            }
        }

        /// <summary>
        /// Shows a dialog for the activation code, sent for the company and credentials currently
        /// entered. It also offers buttons to resend the code or cancel.
        /// </summary>
        private void PromptActivation()
        {
            // Company and credentials are read when the dialog opens, not when the Activate button
            // is tapped.
            long companyId = CompanyID;
            string username = FindViewById<EditText>(Resource.Id.et_username).Text;
            string password = FindViewById<EditText>(Resource.Id.et_password).Text;
            var alert = new AlertDialog.Builder(this).Create();
            alert.SetTitle(AppLocalization.Labels.usr_activateAccount);
            alert.SetMessage(AppLocalization.Messages.usr_activate_enterCodePrompt);
            EditText input = new EditText(this);

            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.MatchParent);
            input.LayoutParameters = lp;

            alert.SetButton(AppLocalization.Labels.usr_activate, (c, ev) =>
            {
                string code = input.Text;
                long token = 0;
                // A code that is not numeric leaves the token at 0, and that 0 is still sent to
                // the server.
                Int64.TryParse(code, out token);

                var progress = StaticHelper.GetLoadingDialog(this);
                ThreadPool.QueueUserWorkItem(async o =>
                {
                    var ret = await WebHandler.Instance.Activate(companyId, username, password, token);
                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();
                        if (ret != null)
                        {
                            if (ret.Success)
                            {
                                // When activation succeeds, the login runs again through the same
                                // handler, which reads the fields again at that moment.
                                BtnLogin_Click(null, null);
                            }
                            else
                            {
                                this.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
                            }
                        }
                        else
                        {
                            this.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
                        }

                    });
                });
            });

            alert.SetButton2(AppLocalization.Labels.usr_activate_resendCode, (c, ev) =>
            {
                // The resend runs on a new thread, and its result is neither read nor shown.
                new Thread(new ThreadStart(async delegate
                {
                    await WebHandler.Instance.ResendActivation(companyId, username, password);
                })).Start();
            });


            // This handler is empty, so tapping Cancel only closes the dialog.
            alert.SetButton3(AppLocalization.Labels.common_cancelBtn, (c, ev) =>
            {

            });

            alert.SetView(input);

            alert.Show();
        }

        private void IvLinkedInLogin_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// When Status is true, HomeActivity opens and the back stack is cleared, the same way as
        /// after a local login. Otherwise a short "Login Failed" toast is shown.
        /// </summary>
        public void LinkedInAuthenticated(BIAuthUser linkedInUser)
        {
            if(linkedInUser.Status)
            {
                Intent explore = new Intent(this, typeof(HomeActivity));
                explore.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                this.StartActivity(explore);
            }
            else
            {
                Toast.MakeText(this, "Login Failed", ToastLength.Short).Show();
            }
        }

        private void IvMicrosoftLogin_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Follows the same success or toast pattern as LinkedInAuthenticated.
        /// </summary>
        public void MicrosoftAuthenticated(BIAuthUser microsoftUser)
        {
            if (microsoftUser.Status)
            {
                Intent explore = new Intent(this, typeof(HomeActivity));
                explore.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                this.StartActivity(explore);
            }
            else
            {
                Toast.MakeText(this, "Login Failed", ToastLength.Short).Show();
            }
        }

        private void IvFacebookLogin_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Follows the same success or toast pattern as LinkedInAuthenticated.
        /// </summary>
        public void FacebookAuthenticated(BIAuthUser facebookUser)
        {
            if (facebookUser.Status)
            {
                Intent explore = new Intent(this, typeof(HomeActivity));
                explore.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                this.StartActivity(explore);
            }
            else
            {
                Toast.MakeText(this, "Login Failed", ToastLength.Short).Show();
            }
        }

        private void IvGoogleLogin_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Follows the same success or toast pattern as LinkedInAuthenticated.
        /// </summary>
        public void GoogleAuthenticated(BIAuthUser googleUser)
        {
            if (googleUser.Status)
            {
                Intent explore = new Intent(this, typeof(HomeActivity));
                explore.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                this.StartActivity(explore);
            }
            else
            {
                Toast.MakeText(this, "Login Failed", ToastLength.Short).Show();
            }
        }

        private void IvInstagramLogin_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Follows the same success or toast pattern as LinkedInAuthenticated.
        /// </summary>
        public void InstagramAuthenticated(BIAuthUser instagramUser)
        {
            if (instagramUser.Status)
            {
                Intent explore = new Intent(this, typeof(HomeActivity));
                explore.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                this.StartActivity(explore);
            }
            else
            {
                Toast.MakeText(this, "Login Failed", ToastLength.Short).Show();
            }
        }
    }
}
