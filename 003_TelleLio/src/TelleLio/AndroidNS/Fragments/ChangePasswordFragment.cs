/*
 * Lets the signed-in user change their password through three text fields, which enable the update
 * button only when all are filled. The typed current password is checked against the stored one,
 * and the new password must match its confirmation and pass the password rules before a web call
 * runs on a worker thread. On success the stored credentials are updated and the page closes after
 * the confirmation alert; failures show a toast. ShowLoading and HideLoading share
 * mProgressDialog.
 */
using System;
using System.Drawing;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Android.Text;
using Android.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Services;
using TelleLio.Models.Models;
using SharedCore.Helper;
using SharedCore.Helpers;
using SharedCore.WebServices;

namespace TelleLio.AndroidNS.fragments
{
    public class ChangePasswordFragment : Fragment
    {
        /// <summary>
        /// Taken in OnCreate; the worker callback in UpdatePassword posts its UI work through it.
        /// </summary>
        private Android.App.Activity mActivity;

        private EditText etOld, etNew, etConfirm;
        private ThemeTextView tvPasswordRules;
        private Button btnUpdate;

        /// <summary>
        /// Set by ShowLoading and null until then.
        /// </summary>
        private Android.App.ProgressDialog mProgressDialog;

        public ChangePasswordFragment() { }

        #region Lifecycle events
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.changePassword, container, false);
            // get the ui elements on the page
            var activity = (AppCompatActivity)Activity;
            var theme = BookItApp.Theme;

            var toolbar = view.FindViewById<global::AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            activity.SetSupportActionBar(toolbar);
            toolbar.Title = "";

            var tvWizardTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvWizardTitle);
            tvWizardTitle.Type = LabelType.Subtitle;
            tvWizardTitle.Text = BookItCore.AppLocalization.Labels.menu_changePassword;

            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

            // The back arrow leaves the page the same way as the system back button.
            View btnBack = view.FindViewById<ImageView>(Resource.Id.btnBackAWOne);
            btnBack.Clickable = true;
            btnBack.Enabled = true;
            btnBack.Click += (s, e) => {
                mActivity.OnBackPressed();
            };

            btnUpdate = view.FindViewById<Button>(Resource.Id.btnUpdateReminder);
            btnUpdate.Text = BookItCore.AppLocalization.Labels.common_updateBtn.ToUpper();
            btnUpdate.Typeface = theme.SubtitleFont;
            btnUpdate.Click += TryUpdate;

            var tvCurrent = view.FindViewById<ThemeTextView>(Resource.Id.tvCurrent);
            var tvNew = view.FindViewById<ThemeTextView>(Resource.Id.tvNew);
            var tvConfirm = view.FindViewById<ThemeTextView>(Resource.Id.tvConfirm);
            tvPasswordRules = view.FindViewById<ThemeTextView>(Resource.Id.tvPasswordRules);
            tvPasswordRules.Text = BookItCore.AppLocalization.Labels.widget_passwordRule;
            tvPasswordRules.SetTextColor(Android.Graphics.Color.Gray);

            tvCurrent.Text = BookItCore.AppLocalization.Labels.usr_currentPassword;
            tvCurrent.Type = LabelType.SubtitleText;
            tvNew.Text = BookItCore.AppLocalization.Labels.usr_newPassword;
            tvNew.Type = LabelType.SubtitleText;
            tvConfirm.Text = BookItCore.AppLocalization.Labels.usr_confirmPassword;
            tvConfirm.Type = LabelType.SubtitleText;

            etOld = view.FindViewById<EditText>(Resource.Id.etCurrent);
            etNew = view.FindViewById<EditText>(Resource.Id.etNew);
            etConfirm = view.FindViewById<EditText>(Resource.Id.etConfirm);

            // A change in any field checks again whether the update button should be enabled.
            etOld.TextChanged += CheckEnableButton;
            etNew.TextChanged += CheckEnableButton;
            etConfirm.TextChanged += CheckEnableButton;

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Runs once after the view is built, so the button starts disabled while the fields
            // are empty.
            CheckEnableButton(null, null);
        }

        public override void OnResume()
        {
            base.OnResume();
        }
        #endregion

        /// <summary>
        /// Checks run in order: the current password against the stored one, then new against
        /// confirmation, then the password rules. The first failure shows an alert and stops. Rule
        /// validation is computed first but reported last, so the other two messages take priority.
        /// </summary>
        private void TryUpdate(object sender, EventArgs e)
        {
            var returnInfo = SharedCore.Helpers.PasswordHelper.ValidatePassword(etNew.Text, etConfirm.Text);

            if (!BookItApp.Auth.ClearPassword.Equals(etOld.Text))
            {
                mActivity.AlertV2(BookItCore.AppLocalization.Labels.common_wait + "!", BookItCore.AppLocalization.Messages.usr_changePassword_currentIncorrect);
                return;
            }

            if (!etNew.Text.Equals(etConfirm.Text))
            {
                mActivity.AlertV2(BookItCore.AppLocalization.Labels.common_wait + "!", BookItCore.AppLocalization.Messages.usr_changePassword_notMatching);
                return;
            }

            if (!returnInfo.Success)
            {
                mActivity.AlertV2(BookItCore.AppLocalization.Labels.common_wait + "!", returnInfo.Message);
                return;
            }

            UpdatePassword();
        }

        private void CheckEnableButton(object sender, EventArgs e)
        {
            // Text made only of whitespace counts as empty.
            if(string.IsNullOrWhiteSpace(etOld.Text) || string.IsNullOrWhiteSpace(etNew.Text) || string.IsNullOrWhiteSpace(etConfirm.Text))
            {
                btnUpdate.Enabled = false;
                return;
            }

            btnUpdate.Enabled = true;
        }

        /// <summary>
        /// The field texts are read here, on the UI thread, and only these copies go to the worker.
        /// </summary>
        private void UpdatePassword()
        {
            var oldPass = this.etOld.Text;
            var newPass = this.etNew.Text;
            System.Threading.ThreadPool.QueueUserWorkItem(async state => {
                SvcReturn ret = await WebHandler.Instance.ChangePassword(BookItApp.Auth, "", oldPass, newPass);
                // update the UI
                this.mActivity.RunOnUiThread(() => {
                    // A null result is shown as a connection error; a failed result shows the
                    // server's message.
                    if (ret != null)
                    {
                        if (ret.Success)
                        {
                            // Stores the new password locally, so the next current-password check
                            // in TryUpdate compares against it.
                            BookItApp.Auth.UpdatePassword(BookItApp.Auth.CompanyId, BookItApp.Auth.UserName, newPass);
                            mActivity.AlertV2(BookItCore.AppLocalization.Labels.common_Changed, BookItCore.AppLocalization.Messages.usr_changePassword_success, () =>
                            {
                                // The page closes only after the user dismisses the success alert.
                                mActivity.OnBackPressed();
                            });
                        }
                        else
                        {
                            mActivity.ToastMessage(ret.Message, ToastMessageStatus.Error);
                        }
                    }
                    else
                    {
                        mActivity.ToastMessage(BookItCore.AppLocalization.Labels.common_connectionError, ToastMessageStatus.Error);
                    }
                });
            });

        }

        public void ShowLoading()
        {
            mProgressDialog = new Android.App.ProgressDialog(this.Activity);
            mProgressDialog = StaticHelper.GetLoadingDialog(Activity);
        }

        public void HideLoading()
        {
            // Needs a prior ShowLoading, because mProgressDialog is null until that runs.
            this.mProgressDialog.Dismiss();
        }

    }
}
