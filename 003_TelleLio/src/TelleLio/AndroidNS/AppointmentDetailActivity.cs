/*
 * Shows the details of one appointment identified by its id. OpenActivity passes the id and two
 * flags as extras, and OnCreate reads them and sets up the toolbar. OnResume fetches the
 * appointment on a pool thread behind a loading dialog and builds an APPAppointmentItem with the
 * returned quote applied. Back on the UI thread it places an AppointmentDetailFragment, may open
 * its chat tab, and may launch the rating screen. Once mAppointment is set, later resumes skip the
 * fetch.
 */
using System;
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware.Lights;
using Android.Icu.Text;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using BookItCore;
using Newtonsoft.Json;
using SharedCore;
using SharedCore.Domain;
using SharedCore.Helper;
using SharedCore.WebServices;
using ProgressDialog = Android.App.ProgressDialog;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace TelleLio.AndroidNS
{
    [Activity(
        Label = "Appoinment Details",
        Theme = "@style/MyAppTheme",
        WindowSoftInputMode = SoftInput.AdjustPan,
        ScreenOrientation = ScreenOrientation.Portrait,
        Exported = false)]
    public partial class AppointmentDetailActivity : BaseActivity
    {
        private ThemeTextView tvNavTitle;
        /// <summary>
        /// Created only after a successful fetch, so it is null until then.
        /// </summary>
        public AppointmentDetailFragment mPage;
        /// <summary>
        /// Also acts as the "already loaded" flag that OnResume checks.
        /// </summary>
        public APPAppointmentItem mAppointment;
        /// <summary>
        /// Zero when the extra is missing, and OnResume treats zero as nothing to load.
        /// </summary>
        public long mAppointmentId;
        /// <summary>
        /// Handed to the fragment's constructor.
        /// </summary>
        public bool mOpenChatOnLoad;
        /// <summary>
        /// When true, the rating screen opens right after the fragment is placed.
        /// </summary>
        public bool mShowRateOnLoad;
        /// Set when the screen was opened to reschedule; paying then hands the appointment back.
        public Delegates.RescheduleAppointmentDelegate mRescheduleDelegate;
        public static void OpenActivity(Context pCtx, long pApptId, bool pOpenChatOnLoad = false, bool pShowRateOnLoad = false)
        {
            Intent intent = new Intent(pCtx, typeof(AppointmentDetailActivity));
            intent.PutExtra("appointmentId", pApptId);
            intent.PutExtra("openChatOnLoad", pOpenChatOnLoad);
            intent.PutExtra("showRateOnLoad", pShowRateOnLoad);
            pCtx.StartActivity(intent);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);
            SetContentView(Resource.Layout.activity_appointment_detail);
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;
            // GetLongExtra returns 0 when the extra is absent, and OnResume fetches only for ids
            // above zero.
            mAppointmentId = Intent.GetLongExtra("appointmentId", 0);
            mOpenChatOnLoad = Intent.GetBooleanExtra("openChatOnLoad", false);
            mShowRateOnLoad = Intent.GetBooleanExtra("showRateOnLoad", false);

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.Title = "";

            tvNavTitle = FindViewById<ThemeTextView>(Resource.Id.tvNavTitle);
            tvNavTitle.Type = LabelType.Subtitle;
            tvNavTitle.Text = AppLocalization.Labels.appt_appointmentDetails;

            var imgNavIcon = (View)FindViewById<ImageView>(Resource.Id.imgNavBack);
            imgNavIcon.Clickable = true;
            imgNavIcon.Enabled = true;
            imgNavIcon.Click += (s, e) =>
            {
                Finish();
            };

            ThemeHelper.SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar);



        }
        protected override void OnResume()
        {
            base.OnResume();

            // Runs on each resume until one fetch succeeds, so a failed or empty fetch is tried
            // again the next time the screen resumes.
            if (mAppointment == null && mAppointmentId > 0)
            {
                ProgressDialog progress = StaticHelper.GetLoadingDialog(this);
                // The network call runs off the UI thread, and every view change goes back through
                // RunOnUiThread.
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    BIAppointmentReturn ret = await WebHandler.Instance.GetAppointment(BookItApp.Auth, mAppointmentId);

                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();

                        if (ret != null)
                        {
                            // A successful response with an empty Appointments list falls to the
                            // else branch and shows ret.Message.
                            if (ret.Success && ret.Appointments.Count > 0) {
                                APPAppointmentItem bIApp = new APPAppointmentItem(ret.Appointments[0]);
                                // The quote returned with the appointment is merged into the item
                                // before the fragment receives it.
                                bIApp.ApplyQuoteItem(ret.AppointmentQuote);

                                mAppointment = bIApp;

                                try
                                {
                                    if (mAppointment != null)
                                    {
                                        mPage = new AppointmentDetailFragment(mAppointment, mOpenChatOnLoad);
                                        FragmentTransaction ft = SupportFragmentManager.BeginTransaction();
                                        ft.Replace(Resource.Id.contentFrame, mPage, "Main");
                                        // CommitAllowingStateLoss lets the transaction proceed
                                        // even if the activity's state was saved while the fetch
                                        // ran, where Commit would throw.
                                        ft.CommitAllowingStateLoss();
                                    }

                                    // Opens chat only when the fragment asked for it and its chat
                                    // frame already holds child views.
                                    if(mPage.mOpenOnChatWindow && mPage.mChatFrame != null && mPage.mChatFrame.ChildCount > 0) {
                                        mPage.OpenChatTab();
                                    }
                                    if (mShowRateOnLoad)
                                    {
                                        ShowHideRateOverlay();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception from placing the fragment, opening chat or
                                    // opening the rating screen is logged and shown as a
                                    // connection error toast.
                                    MasterLogger.LogMsg(ex);
                                    this.ToastMessage(AppLocalization.Messages.common_connectionError_message, ToastMessageStatus.Error);
                                }
                            }
                            else
                            {
                                this.ToastMessage(ret.Message, ToastMessageStatus.Error);
                            }
                        }
                        else
                        {
                            this.ToastMessage(AppLocalization.Labels.common_connectionError, ToastMessageStatus.Error);
                        }

                    });
                });
            }
        }

        /// <summary>
        /// Asks for the appointment's rating (and a tip when none was given) on the rate screen.
        /// </summary>
        public void ShowHideRateOverlay()
        {
            // Reads mAppointment, so this must run only after a fetch has set it; a missing Staff
            // or StoreLocation appears as empty text in the message.
            var appt = mAppointment;
            string message = string.Format(AppLocalization.Messages.appt_review_description, appt.Staff?.FirstName, appt.ServiceName, appt.StoreLocation?.LocationName);
            RateAppointmentActivity.OpenActivity(this, appt.AppointmentId, message, appt.Staff?.FirstName, appt.AppointmentDate, null, appt.PricingDetails.SubTotal, appt.PricingDetails.Tip > 0);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
