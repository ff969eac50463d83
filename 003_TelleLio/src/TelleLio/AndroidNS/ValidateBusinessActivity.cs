/*
 * Collects a business ID from the user, checks it with the web service, and on success places a
 * confirmation fragment over this screen. The Next button starts disabled and is enabled only
 * while the ID field has text. Pressing Next shows a loading state and runs the service call on a
 * thread-pool thread. It then returns to the UI thread to hide the loader and either push the
 * fragment or show an alert. The system back action pops a pushed fragment before it leaves the
 * activity.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Nfc;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using TelleLio.AndroidNS.backend;
using BookItCore;
using SharedCore.CustomControls;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.fragments;
using SharedCore.WebServices;
using System.Threading;
using Android.Text;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Validate Business", MainLauncher = false, Icon = "@drawable/ic_launcher",
        Theme = "@style/MyAppTheme", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class ValidateBusinessActivity : BaseActivity
    {
        private Button mBtnBack;
        private ThemeTextView mTvRegister;
        private EditText etCompanyId;
        private ThemeTextView mTvBusinessIdPrompt;

        /// <summary>
        /// Acts as the Next button; its loading state is visible for as long as the validation
        /// request is running.
        /// </summary>
        LoadingButton mBtnNext;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RegisterSubclass(this);
            SetContentView(Resource.Layout.validate_business);

            mBtnBack = FindViewById<Button>(Resource.Id.btnBack);
            mTvRegister = FindViewById<ThemeTextView>(Resource.Id.tvRegister);
            etCompanyId = FindViewById<EditText>(Resource.Id.etCompanyId);
            mTvBusinessIdPrompt = FindViewById<ThemeTextView>(Resource.Id.tvBusinessIdPrompt);
            mBtnNext = FindViewById<LoadingButton>(Resource.Id.btnNext);

            // The on-screen back button always finishes the activity, even while the confirmation
            // fragment is showing; only the system back action in OnBackPressed pops the fragment
            // first.
            mBtnBack.Click += (s, e) =>
            {
                Finish();
            };

            mTvRegister.Type = LabelType.Title;
            mTvRegister.Text = AppLocalization.Labels.menu_register;

            mTvBusinessIdPrompt.Text = AppLocalization.Messages.user_register_enterBusinessId_prompt;
            mTvBusinessIdPrompt.Type = LabelType.SubtitleText;

            // Re-evaluates Next on every edit so the button follows whether the field is empty.
            etCompanyId.TextChanged += (sender, e) =>
            {
                CheckEnableNext();
            };

            mBtnNext.IsPrimary = true;
            // Starts disabled because CheckEnableNext runs only when the text changes, so an
            // untouched empty field never enables it.
            mBtnNext.DisableButton();
            mBtnNext.Text = AppLocalization.Labels.common_next;
            mBtnNext.Click += ValidateBusinessId;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        private void ValidateBusinessId(object sender, EventArgs e)
        {
            mBtnNext.ShowLoading();
            long companyId = 0;
            // The TryParse result is not checked: text that does not parse as a long, such as
            // letters or a number beyond the long range, leaves companyId at 0, and the request is
            // still sent with 0.
            long.TryParse(etCompanyId.Text, out companyId);

            // The await runs off the UI thread; every view update is posted back through
            // RunOnUiThread.
            ThreadPool.QueueUserWorkItem(async delegate
            {
                var ret = await WebHandler.Instance.ValidateForGenericApp(companyId);
                RunOnUiThread(() =>
                {
                    mBtnNext.HideLoading();

                    // A null result is treated as a connection failure. A non-null result with
                    // CompanyId 0 or less, or with CanRegister false, is treated as an invalid ID.
                    if (ret != null)
                    {
                        if(ret.CompanyId > 0 && ret.CanRegister)
                        {
                            var fragmentTransaction = SupportFragmentManager.BeginTransaction();

                            // Uses Add rather than Replace, so this activity's views stay
                            // underneath; the named back-stack entry is what OnBackPressed later
                            // pops.
                            fragmentTransaction.Add(Resource.Id.fragmentContainer, new ConfirmBusinessRegisterFragment(ret.CompanyId, ret.CompanyName, ret.Country));
                            fragmentTransaction.AddToBackStack("confirmCompany");
                            // Allowing state loss lets the commit go through even if the activity
                            // saved its state while the request was in flight.
                            fragmentTransaction.CommitAllowingStateLoss();
                        }
                        else
                        {
                            this.Alert(AppLocalization.Labels.common_invalidBusinessId, AppLocalization.Messages.usr_register_enterBusiness_invalidError);
                        }
                    }
                    else
                    {
                        this.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_connectionError_message);
                    }
                });
            });
        }

        private void CheckEnableNext()
        {
            // The only rule is non-empty text; a field holding just spaces still enables Next.
            bool canNext = true;

            if (string.IsNullOrEmpty(etCompanyId.Text))
            {
                canNext = false;
            }

            if (canNext)
            {
                mBtnNext.EnableButton();
            }
            else
            {
                mBtnNext.DisableButton();
            }
        }

        public override void OnBackPressed()
        {
            var manager = SupportFragmentManager;

            // A pushed confirmation fragment is removed first; with an empty back stack the
            // default handling closes the activity.
            if (manager.BackStackEntryCount > 0)
            {
                manager.PopBackStack();
            }
            else
            {
                base.OnBackPressed();
            }
        }

    }
}
