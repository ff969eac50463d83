/*
 * Screen with a text box that sends the user's feedback to the web service. OnCreateView sets up
 * the toolbar, the back button and the Send button. SendFeedback reads the text, shows a loading
 * dialog, submits on a thread-pool thread and returns to the UI thread to report the result.
 * mProgressDialog is shared by ShowLoading and HideLoading, so each dismiss relies on an earlier
 * show.
 */
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Views;
using Android.Widget;
using TelleLio.Models.Models;
using TelleLio.AndroidNS.Helpers;
using System;
using System.Threading;
using BookItCore;

namespace TelleLio.AndroidNS.fragments
{
    public class FeedbackFragment : AndroidX.Fragment.App.Fragment
    {
        private ProgressDialog mProgressDialog;
        private Android.App.Activity mActivity;

        public FeedbackFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = inflater.Inflate(Resource.Layout.fragment_feedback, container, false);

            AppCompatActivity activity = (AppCompatActivity)Activity;

            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            AndroidX.AppCompat.Widget.Toolbar tbToolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

            //Format Action Bar: Had to do it this way - it was failing to set as action bar.
            activity.SetSupportActionBar(tbToolbar);

            // The toolbar's own title is blanked because the heading is shown in tvActivityTitle
            // instead.
            tbToolbar.Title = "";
            ThemeTextView tvBarText = view.FindViewById<ThemeTextView>(Resource.Id.tvActivityTitle);
            tvBarText.Type = LabelType.Subtitle;
            tvBarText.Text = AppLocalization.Labels.menu_feedback;


            ThemeHelper.SetViewColors(activity,
                            theme.NavBarColor,
                            theme.NavBarTextColor,
                            tbToolbar,
                            false);

            View btnBack = view.FindViewById<ImageView>(Resource.Id.ivMenu);
            btnBack.Clickable = true;
            btnBack.Enabled = true;
            btnBack.Click += delegate {
                mActivity.OnBackPressed();
            };

            Button btnSend = view.FindViewById<Button>(Resource.Id.btnSend);
            btnSend.Text = AppLocalization.Labels.common_sendBtn.ToUpper();
            btnSend.Click += delegate {
                SendFeedback();
            };
            btnSend.Typeface = theme.SubtitleFont;

            var temp = view.FindViewById<EditText>(Resource.Id.txtFeedback);
            temp.Background = null;

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var txtFeedback = view.FindViewById<EditText>(Resource.Id.txtFeedback);
        }

        public override void OnResume()
        {
            base.OnResume();
        }
        
        public void SendFeedback()
        {
            EditText txtFeedback = View.FindViewById<EditText>(Resource.Id.txtFeedback);
            // Blank or whitespace-only text sends nothing and shows no message.
            if(!string.IsNullOrWhiteSpace(txtFeedback.Text))
            {
                ShowLoading();
                // The await runs off the UI thread, so every view or dialog call that follows is
                // posted back with RunOnUiThread.
                ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    SvcReturn ret = await SharedCore.WebServices.WebHandler.Instance.SubmitFeedback(BookItApp.Auth, txtFeedback.Text);
                    mActivity.RunOnUiThread(() =>
                    {
                        // A null return means no response was obtained and is reported as a
                        // connection error; a response with Success false shows the server's
                        // message instead.
                        if(ret != null)
                        {
                            if (ret.Success)
                            {
                                // On success the user must dismiss the thank-you alert, after
                                // which a back press leaves this screen.
                                mActivity.Alert(AppLocalization.Labels.common_thankYou, "", () =>
                                {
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
                            mActivity.ToastMessage(AppLocalization.Labels.common_connectionError, ToastMessageStatus.Error);
                        }
                        
                    });
                    // This is posted after the result callback, so the loading dialog is dismissed
                    // after the toast or alert has been shown, in every outcome.
                    mActivity.RunOnUiThread(() =>
                    {
                        HideLoading();
                    });
                });
                
            }
            
        }

        public void ShowLoading()
        {
            mProgressDialog = new ProgressDialog(Activity);
            mProgressDialog = StaticHelper.GetLoadingDialog(Activity);

        }

        /// <summary>
        /// Dismisses the dialog stored by the latest ShowLoading; without an earlier ShowLoading
        /// the field is still null.
        /// </summary>
        public void HideLoading()
        {
            mProgressDialog.Dismiss();

        }
    }
}
