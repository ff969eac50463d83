/*
 * Shows the signed-in customer's completed appointments from the past year and opens an
 * appointment's details when its row is tapped. OnCreateView builds the toolbar, title, back
 * button and row-click handler. OnViewCreated shows a loading dialog, runs GetAppointments on a
 * thread-pool thread, and dismisses the dialog once it finishes. GetAppointments fetches
 * appointments from the web service, keeps those with status Complete as schedule items, and then
 * on the UI thread either binds them to the list or shows an empty message. OnPause calls
 * StaticPreferences.SetLastSeenForActivities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.WebServices;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Widget;
using TelleLio.Models.Enums;

namespace TelleLio.AndroidNS.fragments
{
    public class AppointmentHistoryFragment : AndroidX.Fragment.App.Fragment
    {
        private ListView lsvHistory;
        private AppointmentsAdapter mListAdapter = null;
        private ProgressDialog mProgressDialog;
        private Activity mActivity;
        /// <summary>
        /// Stays null until a fetch succeeds, and a failed fetch leaves it unchanged.
        /// </summary>
        private List<APPScheduleListItem> mAllAppointments;

        public AppointmentHistoryFragment() : base()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
        }

        public override void OnPause()
        {
            base.OnPause();
            StaticPreferences.SetLastSeenForActivities(mActivity);
        }

        public override async void OnDetach()
        {
            base.OnDetach();
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var activity = (AppCompatActivity)Activity;
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            View view = inflater.Inflate(Resource.Layout.screen_history, container, false);

            lsvHistory = view.FindViewById<ListView>(Resource.Id.lsvHistory);

            var toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarView);
            activity.SetSupportActionBar(toolbar);

            // The toolbar's own title is cleared, and the screen title is shown in tvTitle
            // instead.
            toolbar.Title = "";

            var title = view.FindViewById<ThemeTextView>(Resource.Id.tvTitle);
            title.Type = LabelType.Subtitle;
            title.Text = BookItCore.AppLocalization.Labels.menu_history;

            //Set the colors of toolbar related views
            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, toolbar);

            var backbtn = view.FindViewById<ImageView>(Resource.Id.btnBack);
            backbtn.Clickable = true;
            backbtn.Enabled = true;
            backbtn.Click += (s, e) =>
            {
                ((Activity)activity).OnBackPressed();
            };

            lsvHistory.ItemClick += LsvHistory_ItemClick;

            return view;
        }

        /// <summary>
        /// Only rows of type Appointment open the detail screen. Other row types ignore the click.
        /// </summary>
        void LsvHistory_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var itemClicked = mListAdapter.GetItemFromPosition(e.Position);

            if (itemClicked != null)
            {
                if (itemClicked.Type == ScheduleItemType.Appointment)
                {
                    e.View.ShowSelectedView(false);
                    AppointmentDetailActivity.OpenActivity(mActivity, itemClicked.AppointmentId, false);
                }
            }
        }

        /// <summary>
        /// The dialog is dismissed on the UI thread after GetAppointments has completed, including
        /// after its empty-list path.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var progress = StaticHelper.GetLoadingDialog(Context);

            ThreadPool.QueueUserWorkItem(async delegate
            {
                await GetAppointments();

                mActivity.RunOnUiThread(() =>
                {
                    progress.Dismiss();
                });
            });
        }

        public async Task GetAppointments()
        {
            GetAppointmentsRequest appTypeRequest = new GetAppointmentsRequest();

            // The range starts at midnight one year before today.
            appTypeRequest.StartDate = DateTime.Now.Date.AddYears(-1);
            appTypeRequest.NumberOfDays = 0;
            appTypeRequest.CustomerId = BookItApp.Auth.UserId;

            BIAppointmentReturn appResult = await WebHandler.Instance.GetAppointmentsBy(BookItApp.Auth, appTypeRequest);

            // A null or unsuccessful result leaves mAllAppointments as it was. On a first load
            // that means null, so the empty message is shown.
            if (appResult != null && appResult.Success == true)
            {
                mAllAppointments = new List<APPScheduleListItem>();
                // Keeps only appointments with status Complete and wraps each one as an
                // Appointment-type schedule item.
                mAllAppointments = appResult.Appointments.Where(x => x.StatusId == AppointmentStatus.Complete).Select(x => new APPScheduleListItem(x, ScheduleItemType.Appointment)).ToList();
            }

            if (mActivity != null)
            {
                mActivity.RunOnUiThread(() =>
                {
                    // Any earlier empty message is cleared before deciding which state to show.
                    lsvHistory.HideEmptyMessage();

                    if (mAllAppointments != null && mAllAppointments.Count > 0)
                    {
                        if (Activity != null)
                        {
                            // Binding is posted again through Activity, and it is skipped when the
                            // fragment is no longer attached and Activity is null.
                            Activity.RunOnUiThread(() =>
                            {
                                mListAdapter = new AppointmentsAdapter(mActivity, mAllAppointments, null);

                                lsvHistory.Adapter = mListAdapter;
                                mListAdapter.NotifyDataSetChanged();
                            });
                        }
                    }
                    else
                    {
                        // In the empty case the adapter holds no rows, and the list shows the
                        // no-past-appointments message.
                        mListAdapter = new AppointmentsAdapter(mActivity, new List<APPScheduleListItem>(), null);
                        lsvHistory.ShowEmptyMessage(BookItCore.AppLocalization.Messages.client_noPastAppts_generic, true);
                    }
                });
            }
        }
    }
}
