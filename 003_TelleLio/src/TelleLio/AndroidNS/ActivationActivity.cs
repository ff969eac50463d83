/*
 * Shows a four-box activation-code screen, takes the code from typed digits or from an SMS
 * broadcast, and then activates and logs in the account. OnCreate reads the company, the user's
 * credentials, the login method and the activation type from the intent and builds the themed
 * layout. OnResume registers a local broadcast receiver that feeds HandleSMS, and OnPause
 * unregisters it. HandleSMS and the continue button both end in BtnContinue_Click, which runs
 * Activate and then Login on a worker thread and posts UI changes back with RunOnUiThread. The
 * activationCode field is shared between these paths: zero means no code yet, and a code the
 * server rejects resets it to zero.
 */
using Newtonsoft.Json;
using System.Net.Mail;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using BookItCore;
using SharedCore.AuthServices;
using SharedCore.Domain;
using SharedCore.Helper;
using SharedCore.WebServices;
using System;
using System.Text;
using Android.Text;
using Android.Util;

namespace TelleLio.AndroidNS
{
    /// <summary>
    /// Not exported, so only this app can start it, and the intent must carry the extras that
    /// OnCreate reads.
    /// </summary>
    [Activity(Label = "Activation"
          , Theme = "@style/MyAppTheme"
          , ScreenOrientation = ScreenOrientation.Portrait
          , Exported = false)]
    public class ActivationActivity : BaseActivity
    {
        Button btnResend;
        /// <summary>
        /// A new receiver is created on every OnResume and unregistered on every OnPause, so SMS
        /// codes arrive only while the screen is in the foreground.
        /// </summary>
        Listeners.SmsCodeReceiver mSmsReceiver;
        EditText txtCode1;
        EditText txtCode2;
        EditText txtCode3;
        EditText txtCode4;

        /// <summary>
        /// Zero means no code has been captured yet. HandleSMS or GetCodeFromFields sets it, and a
        /// rejected activation sets it back to zero.
        /// </summary>
        long activationCode;
        /// <summary>
        /// Only 1 and 2 are tested below. Type 1 shows the SMS hint and the SMS resend button, and
        /// type 2 shows the email hint; any other value hides both hints and uses the email resend
        /// button.
        /// </summary>
        int activationType; // undefined | SMS | Email | both
        long mCompanyId;
        string mCompanyName;
        string mUsername;
        string mPassword;

        /// <summary>
        /// Starts at 1 but OnCreate overwrites it from the loginMethod extra, which gives 0 when
        /// that extra is absent; the value goes to Login and SetupOnLoginSuccess.
        /// </summary>
        public int mLoginMethod = 1;

        /// <summary>
        /// Receives the code from SmsCodeReceiver, spreads it over the four boxes and submits it
        /// straight away.
        /// </summary>
        public void HandleSMS(string code)
        {
            if (code.Length == 4)
            {
                // For "4821" this stores 4821; a leading zero is lost, so "0123" stores 123. If
                // parsing fails, TryParse stores 0, and BtnContinue_Click then reads the boxes
                // instead.
                long.TryParse(code, out activationCode);

                // Each assignment raises OnCodeValueEdited, so focus moves along the boxes as they
                // fill and ends on the fourth.
                txtCode1.Text = code.Substring(0, 1);
                txtCode2.Text = code.Substring(1, 1);
                txtCode3.Text = code.Substring(2, 1);
                txtCode4.Text = code.Substring(3, 1);
            }
            // Runs even when the code is not four characters long; activationCode then keeps its
            // old value, or is read from the boxes if it is zero.
            this.BtnContinue_Click(null, null);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.account_activation);
            ThemeHelper.SetCustomFont(FindViewById<ViewGroup>(Resource.Id.ll_root), this);
            var theme = (BookItApp.Theme);

            // Intent.Extras is used without a null check, so the starting intent must carry a
            // bundle; GetString returns null for a missing key.
            mUsername = Intent.Extras.GetString("username");
            mPassword = Intent.Extras.GetString("password");
            mLoginMethod = Intent.Extras.GetInt("loginMethod");
            mCompanyId = Intent.Extras.GetLong("companyId");
            mCompanyName = Intent.Extras.GetString("company");
            // When no ActivationType extra is given, the email variant (2) is assumed.
            activationType = Intent.GetIntExtra("ActivationType", 2);

            //text fields
            LinearLayout LinearLayoutRoot = FindViewById<LinearLayout>(Resource.Id.ll_root);
            LinearLayout llHintSms = FindViewById<LinearLayout>(Resource.Id.ll_hintSms);
            LinearLayout llHintEmail = FindViewById<LinearLayout>(Resource.Id.ll_hintEmail);
            ThemeTextView lb_waitingSMS = FindViewById<ThemeTextView>(Resource.Id.lb_waitingSMS);
            lb_waitingSMS.Type = LabelType.Title;
            lb_waitingSMS.SetTextColor(theme.LoginTextColor);
            lb_waitingSMS.Text = AppLocalization.Messages.usr_activate_waitingForSMS;
            
            txtCode1 = FindViewById<EditText>(Resource.Id.txt_code1);
            txtCode2 = FindViewById<EditText>(Resource.Id.txt_code2);
            txtCode3 = FindViewById<EditText>(Resource.Id.txt_code3);
            txtCode4 = FindViewById<EditText>(Resource.Id.txt_code4);

            txtCode1.AfterTextChanged += OnCodeValueEdited;
            txtCode2.AfterTextChanged += OnCodeValueEdited;
            txtCode3.AfterTextChanged += OnCodeValueEdited;
            txtCode4.AfterTextChanged += OnCodeValueEdited;

            //Register
            llHintSms.Visibility = (activationType == 1 ? ViewStates.Visible : ViewStates.Gone);
            // Type 1 shows only the SMS hint and type 2 only the email hint.
            llHintEmail.Visibility = (activationType == 2 ? ViewStates.Visible : ViewStates.Gone);

            LoadingButton btnContinue = FindViewById<LoadingButton>(Resource.Id.btn_continue);
            btnContinue.Click += BtnContinue_Click;
            btnContinue.IsPrimary = true;

            //Cancel
            Button btnCancel = FindViewById<Button>(Resource.Id.btn_cancel);
            btnCancel.Text = AppLocalization.Labels.common_cancelBtn.ToLower();
            btnCancel.Click += BtnCancel_Click;

            //Colours
            btnContinue.SetBackgroundColor(BookItApp.Theme.LoginButtonColor);
            btnContinue.Text = AppLocalization.Labels.common_continueBtn.ToLower();
            btnContinue.SetTextColor(BookItApp.Theme.LoginButtonTextColor);
            btnCancel.SetBackgroundColor(BookItApp.Theme.RegisterButtonColor);
            btnCancel.SetTextColor(BookItApp.Theme.RegisterButtonTextColor);

            // The resend button is picked by type, so type 1 wires the SMS button and every other
            // type wires the email button.
            btnResend = activationType == 1 ? FindViewById<Button>(Resource.Id.btn_resendSms) : FindViewById<Button>(Resource.Id.btn_resendEmail);
            btnResend.Text = AppLocalization.Labels.usr_resendActivationCode.ToLower();
            btnResend.Click += BtnResend_Click;

            //Logo
            ImageView logoImageView = FindViewById<ImageView>(Resource.Id.logoImageView);
            int logoImageResourceId = Resource.Drawable.logo2;
            logoImageView.SetImageDrawable(ContextCompat.GetDrawable(this, logoImageResourceId));

            //Background
            if (theme.HasLoginBackgroundImage)
            {
                LinearLayoutRoot.SetBackgroundColor(Color.Transparent);

                int backgroundImageResourceId = Resource.Drawable.backgroundBlue1;

                DisplayMetrics displayMetrics = Android.Content.Res.Resources.System.DisplayMetrics;
                // The height in pixels is turned into dp and back into pixels. For example, 1920
                // px at density 3 gives 640 dp and then 1920 px again; only the integer truncation
                // changes the result.
                int j = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, (int)(displayMetrics.HeightPixels / displayMetrics.Density), Android.App.Application.Context.Resources.DisplayMetrics);
                int k = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, (int)(displayMetrics.WidthPixels / displayMetrics.Density), Android.App.Application.Context.Resources.DisplayMetrics);

                Bitmap bmpOriginal = BitmapFactory.DecodeResource(Resources, backgroundImageResourceId);
                // The height (j) is passed before the width (k).
                Bitmap bounds = ImageHelper.scaleCenterCrop(bmpOriginal, j, k);
                Drawable background = new BitmapDrawable(Resources, bounds);

                // The scaled image goes on the window, and the root layout is made transparent so
                // the image shows through it.
                Window.SetBackgroundDrawable(background);
            }
            else
            {
                LinearLayoutRoot.SetBackgroundColor(Color.Transparent);
            }
        }

        /// <summary>
        /// Does not call the base method. Instead it restarts the login screen in a cleared task,
        /// which also removes this activity.
        /// </summary>
        public override void OnBackPressed()
        {
            var intent = new Intent(this, typeof(LoginActivity));
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            StartActivity(intent);
        }

        /// <summary>
        /// Maps the edited box to its neighbours, passing null at either end so that focus never
        /// moves past the first or the last box.
        /// </summary>
        void OnCodeValueEdited(object? sender, AfterTextChangedEventArgs e)
        {
            EditText txtSender = sender as EditText;
            if (txtSender == null)
                return;
            else if (txtSender == txtCode1)
            {
                LayoutCodeValues(null, txtCode1, txtCode2);
            }
            else if (txtSender == txtCode2)
            {
                LayoutCodeValues(txtCode1, txtCode2, txtCode3);
            }
            else if (txtSender == txtCode3)
            {
                LayoutCodeValues(txtCode2, txtCode3, txtCode4);
            }
            else if (txtSender == txtCode4)
            {
                LayoutCodeValues(txtCode3, txtCode4, null);
            }
        }

        /// <summary>
        /// Moves focus forward once a box holds exactly one character, and back when a box is
        /// emptied or holds only whitespace. For example, typing "7" in box 2 focuses box 3, and
        /// clearing box 3 focuses box 2 with the cursor placed after its text.
        /// </summary>
        public void LayoutCodeValues(EditText pTxtBefore, EditText pTxtCurrent, EditText pTxtAfter)
        {
            if (!string.IsNullOrWhiteSpace(pTxtCurrent.Text))
            {
                // With more than one character, for example when text is pasted, focus stays where
                // it is.
                if (pTxtCurrent.Text.Length == 1)
                {
                    if (pTxtAfter != null)
                    {
                        pTxtAfter.RequestFocus();
                        if (pTxtAfter.Text.Length > 0)
                            pTxtAfter.SetSelection(pTxtAfter.Text.Length);
                    }
                }
            }
            else
            {
                if (pTxtBefore != null)
                {
                    pTxtBefore.RequestFocus();
                    if (pTxtBefore.Text.Length > 0)
                        pTxtBefore.SetSelection(pTxtBefore.Text.Length);
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The code that BISmsService reads from an incoming SMS comes here while this screen shows.
            mSmsReceiver = new Listeners.SmsCodeReceiver(HandleSMS);
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(this).RegisterReceiver(mSmsReceiver, new IntentFilter(GetString(Resource.String.bi_receiver_SMS)));
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Matches the registration in OnResume, so HandleSMS cannot run while the activity is
            // paused.
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(this).UnregisterReceiver(mSmsReceiver);
        }

        private void BtnResend_Click(object sender, EventArgs e)
        {
            // Branches on the same type value that chose btnResend in OnCreate.
            if (activationType == 1)
            {
                ResendSms();
            }
            else
            {
                ResendEmail();
            }
        }

        /// <summary>
        /// Joins the four box texts and parses the result. For example, "5","0","7","3" gives 5073.
        /// Empty boxes or non-digits throw inside the try block, and the method returns 0, which
        /// FormValidation then rejects.
        /// </summary>
        public long GetCodeFromFields()
        {
            try
            {
                string s1 = txtCode1.Text;
                string s2 = txtCode2.Text;
                string s3 = txtCode3.Text;
                string s4 = txtCode4.Text;

                return long.Parse(s1 + s2 + s3 + s4);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return 0;
        }

        private void BtnContinue_Click(object sender, EventArgs e)
        {
            // An SMS code that is already stored takes priority, and the boxes are read only when
            // no code is held.
            if (activationCode == 0)
            {
                activationCode = GetCodeFromFields();
            }

            // The dialog is obtained before validation so that every path, including the
            // validation failure, can dismiss it.
            var progress = this.GetLoadingDialog();

            var returnStatus = this.FormValidation();
            if (returnStatus.Success)
            {
                // The work runs on a new thread. Code after each await may resume off the UI
                // thread, so every view change below goes through RunOnUiThread.
                new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
                {
                    try
                    {
                        Models.Models.SvcReturn ret;
                        // A null result is treated as a connection error, and Success false as a
                        // rejected code.
                        ret = await WebHandler.Instance.Activate(mCompanyId, mUsername, mPassword, activationCode);
                        if (ret != null)
                        {
                            if (ret.Success)
                            {
                                Models.Models.SvcReturn login;
                                // The account is activated by this point, so any login failure
                                // below sends the user to the login screen instead of back to this
                                // form.
                                login = await WebHandler.Instance.Login(mCompanyId, mUsername, mPassword, StaticHelper.GetDeviceID(), StaticHelper.GetDeviceType(), mLoginMethod);
                                if (login != null)
                                {
                                    if (login.Success)
                                    {
                                        LocalAuth au = new LocalAuth(Android.App.Application.Context.PackageName);
                                        // Any stored credentials are deleted before
                                        // SetupOnLoginSuccess receives the new user, login method
                                        // and password.
                                        au.DeleteCredentials();

                                        bool profileDownloaded = await StaticPreferences.SetupOnLoginSuccess(this, mCompanyId, mCompanyName
                                            , mUsername, mPassword, mLoginMethod, new APPUser(login), true);
                                        this.RunOnUiThread(() =>
                                        {
                                            //Dismiss progress
                                            progress.Dismiss();

                                            // The next screen depends on whether
                                            // SetupOnLoginSuccess reports the profile as
                                            // downloaded. Both targets clear the task, so this
                                            // screen cannot be returned to.
                                            if (profileDownloaded)
                                            {
                                                var intent2 = new Intent(this, typeof(HomeActivity));
                                                intent2.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                                                this.StartActivity(intent2);
                                            }
                                            else
                                            {
                                                var intent2 = new Intent(this, typeof(LoginActivity));
                                                intent2.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                                                this.StartActivity(intent2);
                                            }
                                        });

                                    }
                                    else
                                    {
                                        this.RunOnUiThread(() =>
                                        {
                                            //Dismiss progress
                                            progress.Dismiss();

                                            this.Alert(AppLocalization.Labels.usr_activated, AppLocalization.Messages.usr_pleaseProceedToLogin, () =>
                                            {
                                                var intent2 = new Intent(this, typeof(LoginActivity));
                                                intent2.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                                                this.StartActivity(intent2);
                                            });
                                        });
                                    }
                                }
                                else
                                {
                                    this.RunOnUiThread(() =>
                                    {
                                        //Dismiss progress
                                        progress.Dismiss();
                                        this.Alert(AppLocalization.Labels.usr_activated, AppLocalization.Messages.usr_pleaseProceedToLogin, () =>
                                        {
                                            var intent2 = new Intent(this, typeof(LoginActivity));
                                            intent2.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                                            this.StartActivity(intent2);
                                        });
                                    });
                                }
                            }
                            else
                            {
                                this.RunOnUiThread(() =>
                                {
                                    // The server's message is shown, then the code and all four
                                    // boxes are cleared so that the next attempt reads fresh
                                    // input.
                                    this.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);

                                    //Dismiss progress
                                    progress.Dismiss();

                                    activationCode = 0;
                                    txtCode1.Text = "";
                                    txtCode2.Text = "";
                                    txtCode3.Text = "";
                                    txtCode4.Text = "";
                                });
                            }
                        }
                        else
                        {
                            this.RunOnUiThread(() =>
                            {
                                this.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);

                                //Dismiss progress
                                progress.Dismiss();
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception only dismisses the dialog and is logged; no alert is shown
                        // and the form keeps its values.
                        progress.Dismiss();
                        Console.WriteLine(ex);
                    }
                })).Start();
            }
            else
            {
                progress.Dismiss();
                Toast.MakeText(this, returnStatus.Message, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Fails only when activationCode is zero; any non-zero value passes to the server
        /// unchecked.
        /// </summary>
        private SharedCore.Helper.StatusReturn FormValidation()
        {
            SharedCore.Helper.StatusReturn ret = new SharedCore.Helper.StatusReturn(true, "");

            if (activationCode == 0)
            {
                ret = new SharedCore.Helper.StatusReturn(false, "Please enter the complete 4-digit code");
            }

            return ret;
        }

        /// <summary>
        /// Does the same as the back button: it starts the login screen in a new, cleared task.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(LoginActivity));
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            StartActivity(intent);
        }

        /// <summary>
        /// Requests a new activation code for the stored company and credentials on a worker
        /// thread, then reports the result on the UI thread.
        /// </summary>
        private void ResendSms()
        {
            var progress = this.GetLoadingDialog();

            new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
            {
                Models.Models.SvcReturn ret = await WebHandler.Instance.ResendActivation(mCompanyId, mUsername, mPassword);

                this.RunOnUiThread(() =>
                {
                    progress.Dismiss();

                    if (ret != null)
                    {
                        if (ret.Success)
                        {
                            // On success the button text changes to the "sent" label followed by
                            // "!"; the button stays enabled, so it can be pressed again.
                            btnResend.Text = AppLocalization.Labels.common_sent.ToLower() + "!";
                        }
                        else
                        {
                            Toast.MakeText(this, ret.Message, ToastLength.Short).Show();
                        }
                    }
                    else
                    {
                        // A null result is shown as a connection error, matching how
                        // BtnContinue_Click treats a null result.
                        Toast.MakeText(this, AppLocalization.Labels.common_connectionError, ToastLength.Short).Show();
                    }
                });
            })).Start();
        }

        private void ResendEmail()
        {
        }
    }
}
