/*
 * Runs a sign-up screen that collects name, phone, email, password, terms agreement, SMS opt-in
 * and an optional referral code. The register button is kept enabled only while every required
 * field is filled, the phone mask (if the country has one) is complete, terms are checked, no
 * account-exists block is active and every embedded signup form reports valid. While the view is
 * set up, countries load on a background thread to pick the default calling code and flag. Extra
 * signup form URLs are fetched and each is hosted in its own fragment, stacked vertically inside
 * mLayoutForms. Pressing register validates locally, runs a reCAPTCHA check, then sends a
 * RegisterRequest from the thread pool and handles the reply on the UI thread. With forms,
 * activation opens only after every form signals it was submitted; without forms it opens at once,
 * and an account-exists reply marks the conflicting field red and shows a recovery panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.SafetyNet;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.MauiFragments;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SharedCore.CustomControls;
using SharedCore.Helper;
using SharedCore.Helpers;
using SharedCore.WebServices;
using BookItCore;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// The IOnClickListener implementation serves only the country-code row: its click opens the
    /// country picker with request code 1, and OnActivityResult handles the result.
    /// </summary>
    public class RegisterFragment : AndroidX.Fragment.App.Fragment, View.IOnClickListener
    {
        /// <summary>
        /// Assigned from Activity in OnViewCreated; every RunOnUiThread call, dialog and started
        /// activity goes through it.
        /// </summary>
        Activity mActivity;
        EditText txtCompany;
        /// <summary>
        /// One MauiPageFragment per form URL, created with the same 1-based index as its page.
        /// After a successful registration each fragment is found again by comparing its Id with
        /// the page's Index.
        /// </summary>
        private List<MauiFragments.MauiPageFragment> mFragmentList = new List<MauiFragments.MauiPageFragment>();
        public string mBusinessNameForGeneric;
        public string mBusinessCountry;
        /// <summary>
        /// Feeds CompanyId only when the app type is not Branded.
        /// </summary>
        public long mBusinessIdForGeneric;
        RelativeLayout mLayoutForms;
        private ProgressDialog mProgressDialog;
        /// <summary>
        /// Read from preferences in OnCreateView and passed to GetFormsForSignup. Cleared from
        /// preferences once every form has reported Submitted.
        /// </summary>
        public string mFormSessionId;
        /// <summary>
        /// Keyed by the form's 1-based Index so that a form's Resize callback can change the height
        /// of its own container.
        /// </summary>
        public Dictionary<long, FrameLayout> mFormWebViewContainers;
        /// <summary>
        /// One item per form URL, in URL order. IsValid gates CheckEnableNext, IsSubmitted gates
        /// CheckIfFormsSubmitted, and FormUrl goes into RegisterRequest.FormUrls.
        /// </summary>
        public List<FormValidationItem> mRegistrationForms = new List<FormValidationItem>();
        /// <summary>
        /// Same order as mRegistrationForms; after a successful registration each entry's Index
        /// selects the fragment whose form is submitted.
        /// </summary>
        public List<FormExtPageCS> mFormPageInstances = new List<FormExtPageCS>();


		private const string BaseApiUrl = "https://www.lannenix.example/";
		/// <summary>
		/// Format string with two placeholders: {0} takes SiteSecretKey and {1} the token returned
		/// by the SafetyNet reCAPTCHA call, both filled in BtnRegister_Click.
		/// </summary>
		public static string GoogleCaptchaVerificationUrl = "https://www.google.com/recaptcha/api/siteverify?secret={0}&response={1}";

        /// <summary>
        /// Branded apps always use the fixed BrandProperties.CompanyId. Otherwise the id given to
        /// the three-argument constructor is used, which stays 0 when the parameterless constructor
        /// was used.
        /// </summary>
        private long CompanyId
        {
            get
            {
                if (SharedCore.SharedConfig.AppType == SharedCore.AppType.Branded)
                {
                    return BrandProperties.CompanyId;
                }
                else
                {
                    return mBusinessIdForGeneric;
                }
            }
        }
        /// <summary>
        /// The framework recreates fragments through a public parameterless constructor. In that
        /// case the business name, country and id fields keep their defaults (null, null, 0).
        /// </summary>
        public RegisterFragment()
        {
        }
        /// <summary>
        /// Used for the generic app. The name is shown in the disabled company field, a non-blank
        /// country replaces the default country code, and the id becomes CompanyId.
        /// </summary>
        public RegisterFragment(string pBusinessNameForGeneric, string pBusinessCountry, long pBusinessIdForGeneric)
        {
            mBusinessCountry = pBusinessCountry;
            mBusinessNameForGeneric = pBusinessNameForGeneric;
            mBusinessIdForGeneric = pBusinessIdForGeneric;
        }

        /// <summary>
        /// The form session id is read here, before OnViewCreated starts GetForms, which sends it
        /// with the form request.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            thisView = LayoutInflater.Inflate(Resource.Layout.fragment_register, container, false);
            mFormSessionId = StaticPreferences.GetFormSessionId(this.Activity);
            return thisView;
        }
        Button btnBack;
        ThemeTextView tvRegister;
        EditText txtFirstName;
        EditText txtLastName;
        EditText txtPhoneNumber;
        EditText txtEmailAddress;
        EditText txtBirthDate;
        EditText txtPassword;
        EditText txtConfirmPassword;
        LoadingButton btnRegister;
        CheckBox chkTerms;
        EditText txtAddress;
        EditText txtReferral;
        ImageView ivCountryCode;
        ThemeTextView tvCountryCode;
        LinearLayout llRecoverAccount;
        ThemeTextView tvRegisterErrorTitle;
        ThemeTextView tvRegisterErrorMsg;
        ThemeTextView tvRecoverLabel;
        LoadingButton btnRecoverAccount;
        ThemeTextView tvPasswordRules;
        CheckBox cbSMSOptin;
        ThemeTextView tvSMSOptin;

        /// <summary>
        /// Guards against opening several date pickers, because the Touch event fires for every
        /// motion event of a single gesture. Both the date-set and the cancel callback reset it.
        /// </summary>
        private bool mIsDatePickerUp = false;
        private bool mCanSMS;
        Android.Views.View thisView;

        LinearLayout llRegister;

        private List<BICountry> mCountryList = new List<BICountry>();
        /// <summary>
        /// Holds the selected country's Code, a space and its first calling code; for example, Code
        /// "FR" with calling codes ["33"] gives "FR 33". It stays "" until a country is selected
        /// and is sent as RegisterRequest.CountryCode.
        /// </summary>
        private string mCountryCode = "";
        /// <summary>
        /// True when the selected country has a non-blank PhoneMask. CheckEnableNext then also
        /// requires the mask to be completely filled.
        /// </summary>
        private bool mCountryCodeHasMask;
        /// <summary>
        /// Matched against BICountry.Code in LoadCountries to preselect a country. A generic app
        /// replaces it with mBusinessCountry when that is non-blank.
        /// </summary>
        string mDefaultCountryAlpha = BrandProperties.DefaultCountryAlpha;
        BICountry mSelectedCountry;
        MaskedTextFieldDelegate mPhoneTextChangeListener;
        /// <summary>
        /// Set from AdditionalData of an account-exists reply ("Email", "PhoneNumber" or something
        /// else). The email and phone text handlers look for the substrings "Email" and "Phone" in
        /// it without regard to case.
        /// </summary>
        private string mRecoveryMethod;

        /// <summary>
        /// Each holds the value the server rejected as already registered. Typing that exact value
        /// again turns the field red and blocks register once more.
        /// </summary>
        private string mErrorEmail;
        private string mErrorPhone;
        /// <summary>
        /// When true, CheckEnableNext disables register whatever the field state. It is set by an
        /// account-exists reply and cleared by the email or phone text handlers.
        /// </summary>
        private bool mForceDisableRegister = false;


        /// <summary>
        /// SiteKey is passed to VerifyWithRecaptchaAsync; SiteSecretKey is put into the
        /// verification URL.
        /// </summary>
        private static readonly string SiteKey = "YOUR_RECAPTCHA_SITE_KEY";
        private static readonly string SiteSecretKey = "YOUR_RECAPTCHA_SECRET_KEY";

		/// <summary>
		/// Finds and labels every widget and wires all handlers. Order matters: the phone mask
		/// delegate is created before LoadCountries, whose callback applies a mask through it. It
		/// ends by starting GetForms off the UI thread.
		/// </summary>
		public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            TelleLio.AndroidNS.Helpers.ThemeHelper.ThemeSetting theme = BookItApp.Theme;
            thisView.FindViewById<ViewGroup>(Resource.Id.llRegister).SetCustomFont(mActivity);
            mActivity = Activity;
            llRegister = thisView.FindViewById<LinearLayout>(Resource.Id.llRegister);
            btnBack = thisView.FindViewById<Button>(Resource.Id.btnBack);
            btnBack.Click += delegate
            {
                mActivity.Finish();
            };
            tvRegister = thisView.FindViewById<ThemeTextView>(Resource.Id.tvRegister);
            tvRegister.Type = LabelType.Title;
            tvRegister.Text = BookItCore.AppLocalization.Labels.menu_register;
            txtCompany = thisView.FindViewById<EditText>(Resource.Id.txtCompany);
            txtFirstName = thisView.FindViewById<EditText>(Resource.Id.txtFirstName);
            txtLastName = thisView.FindViewById<EditText>(Resource.Id.txtLastName);
            txtPhoneNumber = thisView.FindViewById<EditText>(Resource.Id.txtPhoneNumber);
            txtEmailAddress = thisView.FindViewById<EditText>(Resource.Id.txtEmailAddress);
            txtBirthDate = thisView.FindViewById<EditText>(Resource.Id.txtBirthDate);
            txtPassword = thisView.FindViewById<EditText>(Resource.Id.txtPassword);
            txtConfirmPassword = thisView.FindViewById<EditText>(Resource.Id.txtConfirmPassword);
            btnRegister = thisView.FindViewById<LoadingButton>(Resource.Id.btnRegister);
            chkTerms = thisView.FindViewById<CheckBox>(Resource.Id.chkTerms);
            ivCountryCode = thisView.FindViewById<ImageView>(Resource.Id.ivCountryCode);
            tvCountryCode = thisView.FindViewById<ThemeTextView>(Resource.Id.tvCountryCode);
            txtReferral = thisView.FindViewById<EditText>(Resource.Id.txtReferral);
            llRecoverAccount = thisView.FindViewById<LinearLayout>(Resource.Id.llRecoverAccount);
            tvRegisterErrorTitle = thisView.FindViewById<ThemeTextView>(Resource.Id.tvRegisterErrorTitle);
            tvRegisterErrorMsg = thisView.FindViewById<ThemeTextView>(Resource.Id.tvRegisterErrorMsg);
            tvRecoverLabel = thisView.FindViewById<ThemeTextView>(Resource.Id.tvRecoverLabel);
            btnRecoverAccount = thisView.FindViewById<LoadingButton>(Resource.Id.btnRecoverAccount);
            cbSMSOptin = thisView.FindViewById<CheckBox>(Resource.Id.cbSMSOptin);
            tvSMSOptin = thisView.FindViewById<ThemeTextView>(Resource.Id.tvSMSOptin);
            LinearLayout llCountryCode = thisView.FindViewById<LinearLayout>(Resource.Id.llCountryCode);
            llCountryCode.SetOnClickListener(this);

            tvPasswordRules = thisView.FindViewById<ThemeTextView>(Resource.Id.tvPasswordRules);
            tvPasswordRules.Text = BookItCore.AppLocalization.Labels.widget_passwordRule;
            tvPasswordRules.SetTextColor(Android.Graphics.Color.Gray);

            Google.Android.Material.TextField.TextInputLayout camt_businessName = thisView.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.camt_businessName);
            Google.Android.Material.TextField.TextInputLayout camt_firstName = thisView.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.camt_firstName);
            Google.Android.Material.TextField.TextInputLayout camt_lastName = thisView.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.camt_lastName);
            Google.Android.Material.TextField.TextInputLayout camt_phoneNumber = thisView.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.camt_phoneNumber);
            Google.Android.Material.TextField.TextInputLayout camt_email = thisView.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.camt_email);
            Google.Android.Material.TextField.TextInputLayout camt_birthDate = thisView.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.camt_birthDate);
            Google.Android.Material.TextField.TextInputLayout camt_password = thisView.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.camt_password);
            Google.Android.Material.TextField.TextInputLayout camt_confirmPassword = thisView.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.camt_confirmPassword);
            Google.Android.Material.TextField.TextInputLayout camt_referralCode = thisView.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.camt_referralCode);

            camt_businessName.Hint = BookItCore.AppLocalization.Labels.common_businessName;
            camt_firstName.Hint = BookItCore.AppLocalization.Labels.usr_firstName;
            camt_lastName.Hint = BookItCore.AppLocalization.Labels.usr_lastName;
            camt_phoneNumber.Hint = BookItCore.AppLocalization.Labels.usr_phoneNumber;
            camt_email.Hint = BookItCore.AppLocalization.Labels.usr_email;
            camt_birthDate.Hint = BookItCore.AppLocalization.Labels.usr_birthdate;
            camt_password.Hint = BookItCore.AppLocalization.Labels.usr_password;
            camt_confirmPassword.Hint = BookItCore.AppLocalization.Labels.usr_confirmPassword;
            camt_referralCode.Hint = BookItCore.AppLocalization.Labels.usr_referralCode;

            tvSMSOptin.Text = BookItCore.AppLocalization.Messages.appt_sms_notif_optin;

            // Starts with an empty custom mask. SetSelected later applies the selected country's
            // PhoneMask through this same delegate.
            mPhoneTextChangeListener = new MaskedTextFieldDelegate(txtPhoneNumber, MaskedTextFieldTypes.Custom, string.Empty, null, null);
            txtPhoneNumber.AddTextChangedListener(mPhoneTextChangeListener);

            tvRecoverLabel.Text = BookItCore.AppLocalization.Labels.widget_RecoverAccount;
            btnRecoverAccount.Text = BookItCore.AppLocalization.Labels.common_recoverAccount;
            btnRecoverAccount.Click += GoToRecoverActivity;
            tvRecoverLabel.Type = LabelType.SubtitleText;
            tvRegisterErrorTitle.Type = LabelType.TitleText;
            tvRegisterErrorMsg.Type = LabelType.Text;

            // SMS opt-in defaults to checked. HideAccountExistingError clears any recorded
            // conflict values and hides the recovery panel.
            cbSMSOptin.Checked = true;
            HideAccountExistingError();
            // The company field is never editable and is hidden by default; only the generic app
            // shows it, filled with the business name given to the constructor.
            camt_businessName.Enabled = false;
            txtCompany.Enabled = false;
            camt_businessName.Visibility = ViewStates.Gone;
            if (SharedCore.SharedConfig.AppType == SharedCore.AppType.Generic)
            {
                camt_businessName.Visibility = ViewStates.Visible;
                if (!string.IsNullOrWhiteSpace(mBusinessCountry))
                {
                    mDefaultCountryAlpha = mBusinessCountry;
                }
                txtCompany.Text = mBusinessNameForGeneric;
            }
            // Uses Touch rather than Click; the mIsDatePickerUp flag in the handler stops one
            // touch gesture from opening several pickers.
            txtBirthDate.Touch += TxtBirthDate_Click;

            mCanSMS = StaticHelper.HasSmsService(mActivity);

            btnRegister.Text = BookItCore.AppLocalization.Labels.usr_registerBtn.ToLower();
            btnRegister.IsPrimary = true;
            btnRegister.Click += BtnRegister_Click;


            SpannableStringBuilder privacyConditions = new SpannableStringBuilder();
            SpannableString pc1 = new SpannableString(BookItCore.AppLocalization.Labels.common_iAgreeToThe);
            pc1.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(mActivity, Resource.Color.text_normal))), 0, pc1.Length(), 0);
            privacyConditions.Append(pc1);
            privacyConditions.Append(new SpannableString(" "));
            SpannableString pc2 = new SpannableString(BookItCore.AppLocalization.Labels.common_termsAndConditions);
            pc2.SetSpan(new ForegroundColorSpan(BookItApp.Theme.ActionColor), 0, pc2.Length(), 0);
            privacyConditions.Append(pc2);
            TextView tvTermsAndConditions = thisView.FindViewById<TextView>(Resource.Id.tvTermsAndConditions);
            tvTermsAndConditions.TextFormatted = privacyConditions;
            tvTermsAndConditions.Click += TvTermsAndConditions_Click;

            ColorDrawable actionBarBg = new ColorDrawable(theme.PrimaryColor);

            llRegister.SetBackgroundColor(Color.White);
            // Returns at once; the default country, calling code, mask and flag are applied later
            // on the UI thread.
            LoadCountries();
            txtFirstName.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                CheckEnableNext();
            };
            txtLastName.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                CheckEnableNext();
            };
            txtEmailAddress.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                if (mRecoveryMethod != null && mRecoveryMethod.IndexOf("Email", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (!string.IsNullOrWhiteSpace(mErrorEmail))
                    {
                        if (mErrorEmail != txtEmailAddress.Text)
                        {
                            SetTextFieldColor(txtEmailAddress, Android.Graphics.Color.Black);
                            mForceDisableRegister = false;
                        }
                        else
                        {
                            SetTextFieldColor(txtEmailAddress, Android.Graphics.Color.Red);
                            mForceDisableRegister = true;
                        }
                    }
                    else
                    {
                        SetTextFieldColor(txtEmailAddress, Android.Graphics.Color.Black);
                        mForceDisableRegister = false;
                    }
                }
                CheckEnableNext();
            };
            // Same rule as the email handler, applied to the phone field. The substring "Phone"
            // also matches the server value "PhoneNumber".
            txtPhoneNumber.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                if (mRecoveryMethod != null && mRecoveryMethod.IndexOf("Phone", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (!string.IsNullOrWhiteSpace(mErrorPhone))
                    {
                        if (mErrorPhone != txtPhoneNumber.Text)
                        {
                            SetTextFieldColor(txtPhoneNumber, Android.Graphics.Color.Black);
                            mForceDisableRegister = false;
                        }
                        else
                        {
                            SetTextFieldColor(txtPhoneNumber, Android.Graphics.Color.Red);
                            mForceDisableRegister = true;
                        }
                    }
                    else
                    {
                        SetTextFieldColor(txtPhoneNumber, Android.Graphics.Color.Black);
                        mForceDisableRegister = false;
                    }
                }
                CheckEnableNext();
            };
            txtPassword.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                CheckEnableNext();
            };
            txtConfirmPassword.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                CheckEnableNext();
            };
            txtReferral.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                CheckEnableNext();
            };
            chkTerms.CheckedChange += (object s, CompoundButton.CheckedChangeEventArgs e) =>
            {
                CheckEnableNext();
            };
            // Looked up on the activity, not on thisView, so the form containers are added to a
            // layout owned by the activity.
            mLayoutForms = mActivity.FindViewById<RelativeLayout>(Resource.Id.mLayoutForms);
            // Register starts disabled; only CheckEnableNext enables it, once the field, terms and
            // form rules all pass.
            this.btnRegister.DisableButton();

            // Runs GetForms on the thread pool; GetForms posts every view change back through
            // RunOnUiThread itself.
            Task.Run(async () =>
            {
                await GetForms();
            });
        }

        /// <summary>
        /// Shows the loading dialog and requests the signup form URLs for CompanyId and the session
        /// id. On the UI thread it builds one container, page, fragment and FormValidationItem per
        /// URL, then commits all fragments in one transaction. The dialog is hidden when a form
        /// first reports its height, through the broadcast receiver, or at once when no forms come
        /// back.
        /// </summary>
        private async Task GetForms()
        {
            try
            {
                mActivity.RunOnUiThread(() => ShowLoading());
                WebHandler wh = new WebHandler();
                List<string> formUrls = await wh.GetFormsForSignup(CompanyId, mFormSessionId);
                mActivity.RunOnUiThread(() =>
                {
                    // A null or empty list leaves mRegistrationForms empty, so CheckEnableNext and
                    // CheckIfFormsSubmitted ignore forms and registration goes straight to
                    // activation.
                    if (formUrls != null && formUrls.Count > 0)
                    {
                        this.mFormWebViewContainers = new Dictionary<long, FrameLayout>();
                        this.mFormPageInstances = new List<FormExtPageCS>();
                        AndroidX.Fragment.App.FragmentTransaction ft = this.Activity.SupportFragmentManager.BeginTransaction();
                        var topViewId = 0;
                        int i = 0;
                        foreach (string url in formUrls)
                        {
                            // The index is 1-based: the first URL gets Index 1, the second Index
                            // 2.
                            i++;
                            var item = new FormValidationItem();
                            item.PageInstance = new FormExtPageCS();
                            // The page loads the URL with "&type=2" appended, so each URL is
                            // expected to carry a query string already. FormUrl keeps the URL
                            // without that suffix, and that is what is sent with the registration.
                            item.PageInstance.SetUri(url + "&type=2");
                            item.PageInstance.Index = i;
                            item.FormUrl = url;
                            MauiPageFragment fragment = new MauiPageFragment(item.PageInstance, i);
                            mFragmentList.Add(fragment);

                            FrameLayout FormContainer = new FrameLayout(mActivity);
                            item.Index = i;
                            // Container id is 101 plus the index: form 1 gets 102 and form 2 gets
                            // 103. The id is both the fragment host id in ft.Add and the anchor
                            // the next container is placed below.
                            FormContainer.Id = 101 + (int)item.Index;
                            // Starts 10 pixels tall; the page's Resize callback sets the real
                            // height.
                            RelativeLayout.LayoutParams fcParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, 10);
                            // The first container aligns to the parent top and each later one sits
                            // below the previous one, so forms stack in URL order.
                            if (topViewId > 0)
                            {
                                fcParams.AddRule(LayoutRules.Below, topViewId);
                            }
                            else
                            {
                                fcParams.AddRule(LayoutRules.AlignParentTop);
                            }
                            FormContainer.LayoutParameters = fcParams;
                            FormContainer.SetBackgroundColor(Android.Graphics.Color.White);
                            mLayoutForms.AddView(FormContainer);
                            this.mFormWebViewContainers.Add(item.Index, FormContainer);
                            // Queued in the shared transaction and tagged with the form URL;
                            // nothing is attached until ft.Commit after the loop.
                            ft.Add(FormContainer.Id, fragment, item.FormUrl);

                            // Converts the height reported by the page into pixels with 50 extra
                            // units: a report of 400 on a density of 2.0 gives (400 + 50) × 2.0 =
                            // 900 px. The container is found by this form's own Index, because
                            // item is declared inside the loop and each callback captures its own
                            // item.
                            item.PageInstance.Resize = new Action<int>((height) =>
                            {
                                mActivity.RunOnUiThread(() =>
                                {
                                    this.HideLoading();
                                    int pHeight = (int)((height + 50) * mActivity.Resources.DisplayMetrics.Density);
                                    this.mFormWebViewContainers[item.Index].LayoutParameters.Height = pHeight;
                                    this.View.RequestLayout();
                                    this.View.Invalidate();
                                    this.mLayoutForms.Invalidate();
                                    this.mFormWebViewContainers[item.Index].Invalidate();
                                });
                            });
                            // Records the form's validity on the matching item and re-runs
                            // CheckEnableNext, so register follows each form's state as the user
                            // types.
                            item.PageInstance.Validation = new Action<bool>((isvalid) =>
                            {
                                mActivity.RunOnUiThread(() =>
                                {
                                    this.mRegistrationForms.Where(r => r.Index == item.Index).First().IsValid = isvalid;
                                    this.CheckEnableNext();
                                });
                            });
                            // While a form is being touched, the parent layout is told not to
                            // intercept touch events, so gestures reach the form; TouchEnd
                            // releases this.
                            item.PageInstance.TouchStart = new Action(() =>
                            {
                                System.Console.WriteLine("touch");
                                this.mLayoutForms.RequestDisallowInterceptTouchEvent(true);
                            });
                            item.PageInstance.TouchEnd = new Action(() =>
                            {
                                System.Console.WriteLine("touch");
                                this.mLayoutForms.RequestDisallowInterceptTouchEvent(false);
                            });
                            // Marks this form submitted. When all forms are submitted, the session
                            // id is cleared and activation opens with the values currently in the
                            // email, password and company fields.
                            item.PageInstance.Submitted = new Action(() =>
                            {
                                mActivity.RunOnUiThread(() =>
                                {
                                    this.mRegistrationForms.Where(r => r.Index == item.Index).First().IsSubmitted = true;
                                    if (this.CheckIfFormsSubmitted())
                                    {
                                        StaticPreferences.ClearFormSessionId(this.Activity);
                                        this.GoToActivationActivity(txtEmailAddress.Text, txtPassword.Text, CompanyId, txtCompany.Text);
                                    }
                                });
                            });
                            this.mLayoutForms.RequestDisallowInterceptTouchEvent(true);
                            FormContainer.RequestDisallowInterceptTouchEvent(true);

                            this.mFormPageInstances.Add(item.PageInstance);
                            this.mRegistrationForms.Add(item);
                            topViewId = FormContainer.Id;
                        }
                        // Registers a local broadcast receiver for the
                        // FormExtViewHandlerChangeListener KEY, built with an empty delegate,
                        // HideLoading and the activity; it is registered before the fragments are
                        // committed.
                        AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(mActivity).RegisterReceiver(new CustomControls.Android.FormExtViewHandlerChangeListener(delegate { }, HideLoading, mActivity), new IntentFilter(CustomControls.Android.FormExtViewHandlerChangeListener.KEY));
                        ft.Commit();
                    }
                    else
                    {
                        this.HideLoading();
                    }
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        /// <summary>
        /// Returns true when there are no forms. Otherwise it returns true only if every form has
        /// IsSubmitted; for example, two forms with one submitted give false.
        /// </summary>
        public bool CheckIfFormsSubmitted()
        {
            bool canSubmit = true;
            if (this.mRegistrationForms != null && this.mRegistrationForms.Count > 0)
            {
                canSubmit = false;
                canSubmit = !this.mRegistrationForms.Any(r => !r.IsSubmitted);
            }
            return canSubmit;
        }
        /// <summary>
        /// Register is enabled only when all of these hold: the six required fields are non-empty,
        /// the phone mask (if any) is filled, terms are checked, mForceDisableRegister is false,
        /// and no form reports IsValid false. The referral code and birth date are not required.
        /// </summary>
        private void CheckEnableNext()
        {
            bool b = true;
            if (string.IsNullOrEmpty(txtFirstName.Text) || string.IsNullOrEmpty(txtLastName.Text) || string.IsNullOrEmpty(txtPhoneNumber.Text) || string.IsNullOrEmpty(txtEmailAddress.Text) || string.IsNullOrEmpty(txtPassword.Text) || string.IsNullOrEmpty(txtConfirmPassword.Text))
            {
                b = false;
            }
            // With no mask for the selected country, any non-empty phone text passes this rule.
            if (mCountryCodeHasMask && mPhoneTextChangeListener != null && !mPhoneTextChangeListener.IsMaskFilled)
            {
                b = false;
            }

            if (!chkTerms.Checked)
            {
                b = false;
            }

            if (b && mForceDisableRegister == false)
            {
                if (this.mRegistrationForms != null && this.mRegistrationForms.Count > 0)
                {
                    if (this.mRegistrationForms.Any(x => x.IsValid == false))
                    {
                        btnRegister.DisableButton();
                    }
                    else
                    {
                        btnRegister.EnableButton();
                    }
                }
                else
                {
                    btnRegister.EnableButton();
                }
            }
            else
            {
                btnRegister.DisableButton();
            }
        }
        /// <summary>
        /// Writes the chosen date as a short date string in the current culture.
        /// </summary>
        private void TxtBirthDate_Click(object sender, EventArgs e)
        {
            if (!mIsDatePickerUp)
            {
                mIsDatePickerUp = true;
                DatePickerFragment.NewInstance((DateTime time) =>
                {
                    txtBirthDate.Text = time.ToShortDateString();
                    mIsDatePickerUp = false;
                }, () => { mIsDatePickerUp = false; }).Show(mActivity.FragmentManager, DatePickerFragment.TAG);
            }
        }
        /// <summary>
        /// Fetches countries on a new thread and applies the result on the UI thread. The country
        /// whose Code equals mDefaultCountryAlpha is selected. If the fetch returns null or no code
        /// matches, nothing is selected: mCountryCode stays "" and the phone field has no mask.
        /// </summary>
        private void LoadCountries()
        {
            Thread thr = new Thread(new ThreadStart(async () =>
            {
                BICountryReturn countries = await DataHelper.GetCountries();

                mActivity.RunOnUiThread(() =>
                {
                    if (countries != null)
                    {
                        mCountryList = countries.Countries;
                        var cur = mCountryList.Where(x => x.Code == mDefaultCountryAlpha).FirstOrDefault();
                        if (cur != null)
                        {
                            SetSelected(cur);
                        }
                    }
                });
            }));
            thr.Start();
        }

        /// <summary>
        /// Requires the country to have at least one calling code, because First throws on an empty
        /// list. It updates the label, mCountryCode, the phone mask and the flag image.
        /// </summary>
        public void SetSelected(BICountry pItem)
        {
            mSelectedCountry = pItem;
            string code = pItem.Code + " " + pItem.CallingCodes.First();
            tvCountryCode.Text = code;
            mCountryCode = code;

            // Installs the new mask, then reformats the text already in the phone field with it.
            this.mPhoneTextChangeListener.ApplyCustomMask(pItem.PhoneMask);
            this.mPhoneTextChangeListener.ApplyMask(this.txtPhoneNumber, false);
            mCountryCodeHasMask = !string.IsNullOrWhiteSpace(pItem.PhoneMask);
            try
            {
                // Loads the flag from an embedded resource named "Flags.<Code>.png" in the
                // SharedCore assembly (for example "Flags.FR.png") and falls back to
                // "Flags._unknown.png". Any exception is swallowed, which leaves the previous
                // image in place.
                var fromResource = SharedCore.ResourceLoader.GetEmbeddedResourceBytes(System.Reflection.Assembly.GetAssembly(typeof(SharedCore.ResourceLoader)), "Flags." + pItem.Code + ".png");
                if (fromResource != null)
                {
                    using (var stream = new System.IO.MemoryStream(fromResource))
                    {
                        Android.Graphics.Bitmap bmp = Android.Graphics.BitmapFactory.DecodeStream(stream);
                        ivCountryCode.SetImageBitmap(bmp);
                    }
                }
                else
                {
                    var fromResourceUnk = SharedCore.ResourceLoader.GetEmbeddedResourceBytes(System.Reflection.Assembly.GetAssembly(typeof(SharedCore.ResourceLoader)), "Flags._unknown.png");
                    if (fromResourceUnk != null)
                    {
                        using (var stream = new System.IO.MemoryStream(fromResourceUnk))
                        {
                            Android.Graphics.Bitmap bmp = Android.Graphics.BitmapFactory.DecodeStream(stream);
                            ivCountryCode.SetImageBitmap(bmp);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void TvTermsAndConditions_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(mActivity, typeof(TermsActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Checks run in order and a later failure replaces an earlier one: password first, then
        /// email, then terms. With an invalid email and unchecked terms, the terms message is the
        /// one returned. A passing check never clears an earlier failure.
        /// </summary>
        private StatusReturn FormValidation()
        {
            StatusReturn ret = SharedCore.Helpers.PasswordHelper.ValidatePassword(txtPassword.Text, txtConfirmPassword.Text);

            if (!SharedCore.Helpers.SharedStaticHelper.IsValidEmail(txtEmailAddress.Text))
            {
                ret = new StatusReturn(false, BookItCore.AppLocalization.Messages.usr_register_invalidEmail);
            }
            if (!chkTerms.Checked)
            {
                ret = new StatusReturn(false, BookItCore.AppLocalization.Messages.usr_register_mustAgreeToTerms);
            }

            return ret;
        }


        /// <summary>
        /// Hides the keyboard, clears any account-exists panel and validates the fields locally. It
        /// then checks reCAPTCHA and sends the registration on the thread pool. A local failure
        /// shows an alert; a failed captcha ends the click with no message.
        /// </summary>
        private async void BtnRegister_Click(object sender, EventArgs e)
        {
            InputMethodManager imm = (InputMethodManager)mActivity.GetSystemService(Android.Content.Context.InputMethodService);
            if (mActivity.CurrentFocus != null)
            {
                imm.HideSoftInputFromWindow(mActivity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }
            HideAccountExistingError();

            var status = this.FormValidation();
            if (status.Success)
            {

                // A non-null response with an empty token ends the click without any message.
                var response = await SafetyNetClass.GetClient(mActivity).VerifyWithRecaptchaAsync(SiteKey);

                if (response != null && string.IsNullOrEmpty(response.TokenResult))
                {
                    return;
                }

                // Sends the secret and token to the reCAPTCHA siteverify endpoint. The JSON body
                // is read only when the HTTP status is a success code.
                var url = string.Format(GoogleCaptchaVerificationUrl, SiteSecretKey, response?.TokenResult);
                var captchaService = new System.Net.Http.HttpClient();

                var result = await captchaService.GetAsync(url);

                if (result.IsSuccessStatusCode)
                {
                    var resultResponse = await result.Content.ReadAsStringAsync();
                    var objectResult = JsonConvert.DeserializeObject<ReCaptchaReturnModel>(resultResponse);

                    if (!objectResult.success)
                    {
                        return;
                    }
                }

                // This dialog is dismissed on the UI thread once the registration reply arrives,
                // whatever the result.
                var progress = StaticHelper.GetLoadingDialog(mActivity);
                var _webHandler = new WebHandler();
                string deviceID = StaticHelper.GetDeviceID();
                string deviceName = StaticHelper.GetDeviceName();

                // All field values are read here on the UI thread, because Android views should be
                // accessed only from it; the queued work item uses these copies.
                long CompanyId = this.CompanyId;
                var fname = txtFirstName.Text;
                var lname = txtLastName.Text;
                var phone = txtPhoneNumber.Text;
                var email = txtEmailAddress.Text;
                var company = txtCompany.Text;
                var password = txtPassword.Text;
                var referralCode = txtReferral.Text;
                var optinSMS = cbSMSOptin.Checked;

                ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    var req = new RegisterRequest();
                    req.CompanyId = CompanyId;
                    // AppId equals CompanyId for branded apps and 0 otherwise. The password is
                    // hashed with LocalAuth.HashPassword before sending, and the address, time
                    // zone and token fields go out as empty strings.
                    req.AppId = SharedCore.SharedConfig.AppType == SharedCore.AppType.Branded ? CompanyId : 0;
                    req.AccountType = 1;
                    req.UserName = email;
                    req.Password = SharedCore.AuthServices.LocalAuth.HashPassword(password);
                    req.FirstName = fname;
                    req.LastName = lname;
                    req.BirthDate = null;
                    req.Email = email;
                    req.CountryCode = mCountryCode;
                    req.Phone = phone;
                    req.Address1 = "";
                    req.Address2 = "";
                    req.Address3 = "";
                    req.City = "";
                    req.State = "";
                    req.Country = "";
                    req.Zip = "";
                    req.TimeZone = "";
                    req.ReferralCode = referralCode;
                    req.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();
                    req.Token = "";
                    req.OptInSMS = optinSMS;
                    // Sends the form URLs without the "&type=2" suffix, in the order the forms
                    // were created.
                    if (this.mRegistrationForms != null && this.mRegistrationForms.Count > 0)
                    {
                        req.FormUrls = this.mRegistrationForms.Select(r => r.FormUrl).ToList<string>();
                    }
                    SvcReturn ret = await _webHandler.RegisterAccount(req);
                    // Handles the reply on the UI thread. A null reply is treated as a connection
                    // error; a success either submits the forms or opens activation; a failure
                    // shows the account-exists panel or a general alert.
                    mActivity.RunOnUiThread(() =>
                    {
                        progress.Dismiss();
                        if (ret != null)
                        {
                            if (ret.Success)
                            {
                                // With forms present, activation does not open here: each form is
                                // submitted through its fragment's FormExtViewHandler, and the
                                // forms' Submitted callbacks open activation once all have
                                // reported.
                                if (this.mFormPageInstances != null && this.mFormPageInstances.Count > 0)
                                {
                                    foreach (var form in this.mFormPageInstances)
                                    {
                                        if (form != null)
                                        {
                                            (this.mFragmentList.FirstOrDefault(x => x.Id == form.Index).MauiPageView._handler as CustomControls.Android.FormExtViewHandler).SubmitForm();
                                        }
                                    }
                                }
                                else
                                {
                                    // No forms were loaded, so activation opens straight away with
                                    // the values captured before the request.
                                    GoToActivationActivity(email, password, CompanyId, company);
                                }
                            }
                            else
                            {

                                // An account-exists reply blocks register and stores the recovery
                                // method and the rejected value. The text handlers then lift the
                                // block once the user changes that field.
                                if (ret.SubStatus == ReturnCodes.AccountAlreadyExists.ToString())
                                {
                                    mForceDisableRegister = true;
                                    CheckEnableNext();
                                    mRecoveryMethod = ret.AdditionalData;
                                    if (ret.AdditionalData == "Email")
                                    {
                                        mErrorEmail = txtEmailAddress.Text;
                                        ShowAccountExistingError(BookItCore.AppLocalization.Labels.usr_email_exists, BookItCore.AppLocalization.Labels.usr_forgot_pass_option, ret.AdditionalData);
                                    }
                                    else if (ret.AdditionalData == "PhoneNumber")
                                    {
                                        mErrorPhone = txtPhoneNumber.Text;
                                        ShowAccountExistingError(BookItCore.AppLocalization.Labels.usr_phone_exists, BookItCore.AppLocalization.Labels.usr_forgot_pass_option, ret.AdditionalData);
                                    }
                                    else
                                    {
                                        mActivity.AlertV2(BookItCore.AppLocalization.Labels.common_requestFailed, ret.Message);
                                    }
                                }
                                else
                                {
                                    mActivity.AlertV2(BookItCore.AppLocalization.Labels.common_requestFailed, ret.Message);
                                }
                            }
                        }
                        else
                        {
                            // A null reply from RegisterAccount is reported as a connection error.
                            mActivity.AlertV2(BookItCore.AppLocalization.Labels.common_error, BookItCore.AppLocalization.Messages.common_connectionError_message);
                        }
                    });
                });
            }
            else
            {
                // The alert title is the localized wait label followed by "!"; the message comes
                // from FormValidation.
                mActivity.AlertV2(BookItCore.AppLocalization.Labels.common_wait + "!", status.Message);
            }
        }

        private void SetTextFieldColor(EditText pField, Android.Graphics.Color pColor)
        {
            pField.SetTextColor(pColor);
        }
        /// <summary>
        /// Shows the recovery panel and turns the named field red. Only "PhoneNumber" and "Email"
        /// colour a field; any other value leaves both fields as they are.
        /// </summary>
        private void ShowAccountExistingError(string pTitle, string pMessage, string pField)
        {
            llRecoverAccount.Visibility = ViewStates.Visible;
            tvRegisterErrorTitle.Text = pTitle;
            tvRegisterErrorMsg.Text = pMessage;

            if (pField == "PhoneNumber")
            {
                SetTextFieldColor(txtPhoneNumber, Android.Graphics.Color.Red);
            }
            else if (pField == "Email")
            {
                SetTextFieldColor(txtEmailAddress, Android.Graphics.Color.Red);
            }
        }
        /// <summary>
        /// Clearing the recorded values means the next email or phone edit lifts any register
        /// block. mRecoveryMethod and mForceDisableRegister are not reset here.
        /// </summary>
        private void HideAccountExistingError()
        {
            mErrorEmail = "";
            mErrorPhone = "";
            llRecoverAccount.Visibility = ViewStates.Gone;
            tvRegisterErrorTitle.Text = "";
            tvRegisterErrorMsg.Text = "";
            SetTextFieldColor(txtPhoneNumber, Android.Graphics.Color.Black);
            SetTextFieldColor(txtEmailAddress, Android.Graphics.Color.Black);
        }

        /// <summary>
        /// Passes the email field when the recovery method contains "Email" and the phone field
        /// otherwise. It relies on mRecoveryMethod and mSelectedCountry being set; the button is
        /// visible only after an account-exists reply has set the recovery method.
        /// </summary>
        private void GoToRecoverActivity(object sender, EventArgs e)
        {
            var value = mRecoveryMethod.IndexOf("Email", StringComparison.OrdinalIgnoreCase) >= 0
            ? txtEmailAddress.Text
            : txtPhoneNumber.Text;

            RecoverAccountActivity.OpenActivity(mActivity, CompanyId, txtCompany.Text, mRecoveryMethod, value, mCountryCode, mSelectedCountry.PhoneMask);
        }
        /// <summary>
        /// Starts ActivationActivity with ActivationType 1 and loginMethod 1, plus the credentials
        /// and company id and name given to it.
        /// </summary>
        private void GoToActivationActivity(string pEmail, string pPassword, long pCompanyId, string pCompanyName)
        {
            Intent actIntent = new Intent(mActivity, typeof(ActivationActivity));
            actIntent.PutExtra("ActivationType", 1);
            actIntent.PutExtra("username", pEmail);
            actIntent.PutExtra("password", pPassword);
            actIntent.PutExtra("loginMethod", 1);
            actIntent.PutExtra("companyId", pCompanyId);
            actIntent.PutExtra("company", pCompanyName);
            StartActivity(actIntent);
        }

        #region IOnClickListener implementation

        /// <summary>
        /// Sends the whole country list to the picker as JSON; before LoadCountries finishes, the
        /// list is empty. Request code 1 is what OnActivityResult matches.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
        {
            Intent intent = new Intent(mActivity, typeof(SelectCountryActivity));
            intent.PutExtra("countries", JsonConvert.SerializeObject(mCountryList));
            intent.PutExtra("forCountryCodes", true);
            StartActivityForResult(intent, 1);
        }

        #endregion

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Check which request we're responding to
            if (requestCode == 1)
            {
                // Make sure the request was successful
                if (resultCode == (int)Result.Ok)
                {
                    // The picker returns the chosen country as JSON in the "data" extra; a country
                    // that deserializes to null is ignored.
                    string value = data.Extras.GetString("data");
                    BICountry item = JsonConvert.DeserializeObject<BICountry>(value);
                    if (item != null)
                    {
                        mSelectedCountry = item;
                        SetSelected(item);
                    }
                }
            }
        }
        /// <summary>
        /// The dialog kept in mProgressDialog is the one returned by StaticHelper.GetLoadingDialog,
        /// and it is the one HideLoading dismisses.
        /// </summary>
        public void ShowLoading()
        {
            mProgressDialog = new ProgressDialog(this.mActivity);
            mProgressDialog = StaticHelper.GetLoadingDialog(mActivity);
        }

        /// <summary>
        /// May run several times for one load: once per form Resize, from the broadcast receiver,
        /// and when no forms come back.
        /// </summary>
        public void HideLoading()
        {
            this.mProgressDialog.Dismiss();
        }
    }
}
