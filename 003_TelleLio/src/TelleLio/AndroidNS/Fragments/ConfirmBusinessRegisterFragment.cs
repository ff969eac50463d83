/*
 * Shows the business name the user entered and asks them to confirm it before registering. The
 * business id, name and country arrive through the constructor and are copied into the fragment
 * arguments. OnCreate reads them back from those arguments, so they survive Android recreating the
 * fragment. OnCreateView binds the labels and buttons. Continue starts RegisterActivity carrying
 * the same three values as intent extras, Cancel performs a back press, and the back button
 * finishes the host activity.
 */
using AndroidX.AppCompat.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using SharedCore.Domain;
using TelleLio.AndroidNS.Helpers;
using System;
using BookItCore;

namespace TelleLio.AndroidNS.fragments
{
    public class ConfirmBusinessRegisterFragment : Fragment
    {
        
        /// <summary>
        /// Captured in OnCreate and used by the click handlers, including GoToRegister.
        /// </summary>
        private Android.App.Activity mActivity;
        private ViewGroup mParentContainer;
        private Button mBtnBack;
        private ThemeTextView mTvRegister;
        private ThemeTextView mTvCompanyName;
        private ThemeTextView mTvBusinessIdPrompt;
        private LoadingButton mBtnCancel;
        private LoadingButton mBtnNext;

        private string mBusinessName;
        private long mBusinessId;
        private string mBusinessCountry;

        /// <summary>
        /// A parameterless constructor lets Android recreate the fragment; the business fields are
        /// then restored from the fragment arguments in OnCreate.
        /// </summary>
        public ConfirmBusinessRegisterFragment()
        {
        }

        /// <summary>
        /// Stores the values both in fields and in Arguments under the keys OnCreate reads; those
        /// keys must match there, and GoToRegister reuses them as extra names.
        /// </summary>
        public ConfirmBusinessRegisterFragment(long pCompanyId, string pCompanyName, string pCountry)
        {
            mBusinessId = pCompanyId;
            mBusinessName = pCompanyName;
            mBusinessCountry = pCountry;
            Bundle args = new Bundle();
            args.PutLong("companyId", pCompanyId);
            args.PutString("companyName", pCompanyName);
            args.PutString("companyCountry", pCountry);
            Arguments = args;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
            // Arguments is null when no values were supplied; the fields then keep their defaults,
            // 0 and null.
            if (Arguments != null)
            {
                mBusinessId = Arguments.GetLong("companyId");
                mBusinessName = Arguments.GetString("companyName");
                mBusinessCountry = Arguments.GetString("companyCountry");
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            mParentContainer = container;
            AppCompatActivity activity = (AppCompatActivity)Activity;

            ThemeHelper.ThemeSetting theme = BookItApp.Theme;


            View view = inflater.Inflate(Resource.Layout.fragment_confirmenteredcompany, container, false);
            mBtnBack = view.FindViewById<Button>(Resource.Id.btnBack);

            mTvRegister = view.FindViewById<ThemeTextView>(Resource.Id.tvRegister);
            mTvCompanyName = view.FindViewById<ThemeTextView>(Resource.Id.tvCompanyName);
            mTvBusinessIdPrompt = view.FindViewById<ThemeTextView>(Resource.Id.tvWasThisPrompt);
            mBtnNext = view.FindViewById<LoadingButton>(Resource.Id.btnNext);
            mBtnCancel = view.FindViewById<LoadingButton>(Resource.Id.btnCancel);

            // Back finishes the whole host activity, whereas Cancel below only performs a back
            // press, which can pop this fragment instead.
            mBtnBack.Click += delegate (object s, EventArgs e)
            {
                mActivity.Finish();
            };

            mTvRegister.Type = LabelType.Title;
            mTvRegister.Text = AppLocalization.Labels.menu_register;

            mTvBusinessIdPrompt.Text = AppLocalization.Messages.user_register_enterBusinessId_confirm;
            mTvBusinessIdPrompt.Type = LabelType.Subtitle;

            mTvCompanyName.Text = mBusinessName;

            //Style Buttons
            mBtnNext.IsPrimary = true;
            mBtnNext.Text = AppLocalization.Labels.common_continueBtn;
            mBtnNext.Click += GoToRegister;
            mBtnCancel.Click += delegate (object sender, EventArgs e)
            {
                activity.OnBackPressed();
            };
            mBtnCancel.Text = AppLocalization.Labels.common_cancel;

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        /// <summary>
        /// NewTask combined with ClearTask removes the current task's activities before
        /// RegisterActivity starts, so pressing back there does not return to this screen.
        /// </summary>
        void GoToRegister(object sender, EventArgs e)
        {
            //Go to register - With extras
            Intent registerIntent = new Intent(mActivity, typeof(RegisterActivity));
            registerIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            registerIntent.PutExtra("companyId", mBusinessId);
            registerIntent.PutExtra("companyName", mBusinessName);
            registerIntent.PutExtra("companyCountry", mBusinessCountry);
            mActivity.StartActivity(registerIntent);
        }

        
    }
}
