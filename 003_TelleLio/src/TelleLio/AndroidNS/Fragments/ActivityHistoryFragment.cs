/*
 * Lists the user's activity history and opens the matching detail screen when a row is tapped.
 * SetData, started from OnViewCreated, fetches the history from the web service and saves a
 * successful result through APPActivityHistoryService. It then reads the stored history back
 * through DataHelper and binds it to a HistoryAdapter, together with the last-seen marker from
 * StaticPreferences. Scrolling to the end of the list triggers LoadMore, which requests the next
 * server page and appends it to adapter.histories; mCurrentPage, mEndOfPosts and isNewDataLoading
 * are the paging state it relies on. OnPause records a new last-seen marker for the next visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq;
using AndroidX.AppCompat.App;
using Android.App;
using Android.Content;
using Android.Graphics;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.Widget;
using Android.OS;
using AndroidX.Core.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS;
using TelleLio.AndroidNS.Helpers;
using BookItCore;
using Google.Android.Material.Tabs;
using TelleLio.Models.Enums;
using TelleLio.AndroidNS.Adapters;

namespace TelleLio.AndroidNS.fragments
{
    public class ActivityHistoryFragment : AndroidX.Fragment.App.Fragment
    {
        ListView lsvHistory;
        HistoryAdapter adapter;
        ProgressDialog mProgressDialog;
        Activity mActivity;

        /// <summary>
        /// Set once a page comes back empty or a request fails; from then on LoadMore does nothing
        /// for the life of this fragment instance.
        /// </summary>
        bool mEndOfPosts;
        /// <summary>
        /// Stops LoadMore from starting a second request while one is being awaited.
        /// </summary>
        bool isNewDataLoading;
        /// <summary>
        /// The last page appended by LoadMore. It starts at 0, so the first scroll-triggered
        /// request asks for page 1.
        /// </summary>
        int mCurrentPage;

        public ActivityHistoryFragment() 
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
            // Stores the last-seen marker that SetData passes to HistoryAdapter the next time the
            // list is built.
            StaticPreferences.SetLastSeenForActivities(mActivity);
        }
        public async override void OnDetach()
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
            var theme = BookItApp.Theme;

            View view = inflater.Inflate(Resource.Layout.fragment_activityhistory, container, false);
            lsvHistory = view.FindViewById<ListView>(Resource.Id.fragment_activityhistory_lsv);
            var toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.header_toolbarAsActionbar);

            // Installs the toolbar as the action bar and blanks its built-in title, so only the
            // custom title view shows text.
            activity.SetSupportActionBar(toolbar);
            toolbar.Title = "";

            ThemeTextView tvActBarTitle = view.FindViewById<ThemeTextView>(Resource.Id.header_toolbar_tv_barTitle);
            tvActBarTitle.Type = LabelType.Subtitle;
            tvActBarTitle.Text = BookItCore.AppLocalization.Labels.menu_activity; ;

            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);


            var backArrowActionbar = view.FindViewById<ImageView>(Resource.Id.header_toolbar_iv_back);
            backArrowActionbar.Clickable = true;
            backArrowActionbar.Enabled = true;
            backArrowActionbar.Click += (s, e) =>
            {
                activity.OnBackPressed();
            };

            // ScrollChange checks adapter for null because SetData assigns it only after its web
            // and database awaits have finished.
            lsvHistory.ItemClick += LsvHistory_ItemClick;
            lsvHistory.ScrollChange += ScrollChange;
            return view;

        }

        /// <summary>
        /// Routes by ReferenceType. Appointment and class types open AppointmentDetailActivity,
        /// consultation types open the consultation details, and any other type is ignored without
        /// highlighting the row. Each matching branch highlights the tapped row first and then
        /// passes the item's ReferenceId.
        /// </summary>
        private void LsvHistory_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var item = adapter.histories[e.Position];
            if(item.ReferenceType == HistoryReferenceTypes.Appointment || item.ReferenceType == HistoryReferenceTypes.AppointmentBooking 
                || item.ReferenceType == HistoryReferenceTypes.AppointmentComplete || item.ReferenceType == HistoryReferenceTypes.AppointmentDeposit
                || item.ReferenceType == HistoryReferenceTypes.AppointmentEdit || item.ReferenceType == HistoryReferenceTypes.AppointmentPayment || item.ReferenceType == HistoryReferenceTypes.AppointmentBooking)
            {
                e.View.ShowSelectedView();
                AppointmentDetailActivity.OpenActivity(mActivity, item.ReferenceId);
            }
            if (item.ReferenceType == HistoryReferenceTypes.InAppConsultation || item.ReferenceType == HistoryReferenceTypes.InAppConsultationSubmitted || item.ReferenceType == HistoryReferenceTypes.InAppConsultationUpdated)
            {
                e.View.ShowSelectedView ();
                Data.ShowConsultationDetails(mActivity, item.ReferenceId);
            }
            if(item.ReferenceType == HistoryReferenceTypes.ClassAppointment || item.ReferenceType == HistoryReferenceTypes.ClassBooked 
                || item.ReferenceType == HistoryReferenceTypes.ClassDeposit || item.ReferenceType == HistoryReferenceTypes.ClassPayment || item.ReferenceType == HistoryReferenceTypes.ClassComplete || item.ReferenceType == HistoryReferenceTypes.ClassNoShow || item.ReferenceType == HistoryReferenceTypes.ClassCancelled)
            {
                e.View.ShowSelectedView();
                AppointmentDetailActivity.OpenActivity(mActivity, item.ReferenceId);
            }
        }

        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {

            // SetData is async void and is not awaited, so this dialog is dismissed as soon as
            // SetData reaches its first await. SetData shows its own dialog through ShowLoading.
            ProgressDialog pd = StaticHelper.GetLoadingDialog(Context);
            SetData();
            pd.Dismiss();

        }


        /// <summary>
        /// Runs on every scroll change. It loads more only when the last adapter row is the last
        /// visible position and that row's bottom edge lies within the list. For example, with 20
        /// rows, LastVisiblePosition must be 19 and the final child must be fully on screen.
        /// </summary>
        void ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
            if (lsvHistory != null && adapter != null && adapter.histories != null && adapter.histories.Count > 0)
            {
                if (lsvHistory.LastVisiblePosition + 1 == adapter.Count)
                {
                    if ((lsvHistory.GetChildAt(lsvHistory.ChildCount - 1).Bottom <= lsvHistory.Height))
                    {
                        LoadMore();
                    }
                }
            }
        }



        public async void LoadMore()
        {
            // Both flags must be clear: end-of-data stops paging for good, and isNewDataLoading
            // drops scroll events that arrive while a request is awaited.
            if (!mEndOfPosts && !isNewDataLoading)
            {
                isNewDataLoading = true;
                // The page number is committed to mCurrentPage only after a successful, non-empty
                // response, so a failed or empty page is not counted.
                int nextPage = mCurrentPage + 1;
                TelleLio.Models.Models.BIActivityHistoryReturn ret = new Models.Models.BIActivityHistoryReturn();
                ret = await SharedCore.WebServices.WebHandler.Instance.GetActivityHistory(BookItApp.Auth, nextPage);
                // List changes run on the UI thread because the adapter backs the visible
                // ListView.
                mActivity.RunOnUiThread(() =>
                {
                    if (ret != null && ret.Success)
                    {
                        if (ret.History.Count > 0)
                        {
                            foreach (var item in ret.History)
                            {
                                adapter.histories.Add(new SharedCore.Domain.APPActivityHistory(item));
                            }
                            mCurrentPage = nextPage;
                        }
                        else
                        {
                            mEndOfPosts = true;
                        }
                    }
                    // Set when a request fails, so a failed load is not retried on every scroll.
                    if (ret == null || !ret.Success)
                        mEndOfPosts = true;
                    // Refreshes the list in every case, including when nothing was appended.
                    adapter.NotifyDataSetChanged();
                });
                isNewDataLoading = false;
            }
        }

        /// <summary>
        /// ShowLoading keeps the dialog in mProgressDialog. HideLoading dismisses that same
        /// instance, so ShowLoading must have run first.
        /// </summary>
        public void ShowLoading()
        {
            mProgressDialog = new ProgressDialog(Activity);
            mProgressDialog = StaticHelper.GetLoadingDialog(Activity);
        }

        public void HideLoading()
        {
            mProgressDialog.Dismiss();
        }


        public async void SetData()
        {
            // SetData is called on the UI thread from OnViewCreated, so RunOnUiThread runs
            // ShowLoading at once, before the first await.
            Activity.RunOnUiThread(() => ShowLoading());
            List<SharedCore.Domain.APPActivityHistory> activity = new List<SharedCore.Domain.APPActivityHistory>();
            TelleLio.Models.Models.BIActivityHistoryReturn ret = await SharedCore.WebServices.WebHandler.Instance.GetActivityHistory(BookItApp.Auth);

            // A successful server response updates the local store. Whether or not it succeeds,
            // the list is then read back from the store, so a failed request still shows
            // previously saved history.
            if (ret != null && ret.Success && ret.History != null)
                await (await SharedCore.DataServices.Implementation.APPActivityHistoryService.NewService()).UpdateUserActivityHistory(ret.History);
            var histories = await SharedCore.Helpers.DataHelper.GetActivityHistory(BookItApp.Auth);
            // After the awaits, the fragment may have been detached, leaving Activity null; in
            // that case it stops before touching any views.
            if (Activity == null)
            {
                HideLoading();
                return;
            }
            activity = histories;
            // Any earlier empty message is cleared first, and the localized no-activities message
            // is shown only when the stored list is empty.
            lsvHistory.HideEmptyMessage();
            if(activity.Count == 0)
            {
                lsvHistory.ShowEmptyMessage(BookItCore.AppLocalization.Messages.history_noActivities);
            }
            Activity.RunOnUiThread(() =>
            {
                // From here on the adapter owns the list; LoadMore and the click handler read and
                // extend adapter.histories.
                adapter = new HistoryAdapter(Activity, activity, StaticPreferences.GetLastSeenForActivities(mActivity));
                lsvHistory.Adapter = adapter;

                HideLoading();

            });
        }
    }
}
