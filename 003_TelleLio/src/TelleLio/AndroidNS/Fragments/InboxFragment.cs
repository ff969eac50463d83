/*
 * Shows the stored notifications in a list, newest first, and marks all of them as read when the
 * fragment detaches. OnViewCreated creates the notification service, loads and sorts the
 * notifications, and binds them to an InboxAdapter; these three fields are shared with RefreshPage
 * and OnDetach. While the fragment is resumed, a PageRefresher is registered for the local
 * "RELOAD_INBOX" broadcast. On that broadcast it calls RefreshPage on the UI thread, which reloads
 * the list and pushes it into the existing adapter. OnPause unregisters the receiver, so
 * broadcasts sent while paused do nothing.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using TelleLio.AndroidNS.Helpers;
using SharedCore.Domain;
using TelleLio.AndroidNS.Adapters;
using Android.Widget;
using Android.Views;
using SharedCore.DataServices.Implementation;
using System.Linq;
using AndroidX.Core.Content;
using Android.Content;
using AndroidX.LocalBroadcastManager.Content;

namespace TelleLio.AndroidNS.fragments
{
    public class InboxFragment : Fragment
    {
        #region Database Connection
        /// <summary>
        /// Created asynchronously in OnViewCreated and null until that await finishes, which is why
        /// RefreshPage checks it before use.
        /// </summary>
        private BINotificationService _notificationDbService;
        #endregion

        #region Objects
        /// <summary>
        /// The list last loaded and sorted; RefreshPage replaces it, so OnDetach marks whichever
        /// list was loaded most recently as read.
        /// </summary>
        private List<BINotification> notifications;
        #endregion

        #region Controls
        private ListView lsvInbox;
        #endregion

        #region Adapter
        private InboxAdapter adapter;
        #endregion

        public InboxFragment()
        {

        }

        #region Broadcast Receiver
        /// <summary>
        /// A new instance is created on every OnResume and unregistered in OnPause, so at most one
        /// is registered at a time.
        /// </summary>
        private PageRefresher pageRefresher;
        /// <summary>
        /// Adapts a plain callback to a BroadcastReceiver, holding the activity so the callback can
        /// be run on that activity's UI thread.
        /// </summary>
        private class PageRefresher : BroadcastReceiver
        {
            private Action action;
            private Activity activity;
            #region Constructor
            public PageRefresher(Action action, Activity act)
            {
                this.action = action;
                this.activity = act;
            }
            #endregion

            #region On Receive Event Handler
            public override void OnReceive(Context context, Intent intent)
            {
                // Runs the action through the activity's UI thread because the action updates list
                // views and shows a dialog.
                this.activity.RunOnUiThread(() =>
                {
                    action();
                });
            } 
            #endregion
        }
        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnPause()
        {
            base.OnPause();

            if (pageRefresher != null)
            {
                LocalBroadcastManager.GetInstance(this.Context).UnregisterReceiver(pageRefresher);
            }
        }

        /// <summary>
        /// Leaving the inbox counts as reading every loaded notification: each gets IsRead set and
        /// the whole list is saved in one UpdateAll call. Because the method is async void, nothing
        /// waits for that save to finish.
        /// </summary>
        public override async void OnDetach()
        {
            base.OnDetach();

            // A list that was never loaded or is empty skips the database write entirely.
            if (notifications != null && notifications.Count > 0)
            {
                foreach (var notification in notifications)
                {
                    notification.IsRead = true;
                }
                await _notificationDbService.UpdateAll(notifications);
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Captures the current Activity, so the receiver always posts to the activity the
            // fragment is attached to at this resume.
            pageRefresher = new PageRefresher(RefreshPage, this.Activity);
            // Only broadcasts whose action string is exactly "RELOAD_INBOX" reach the receiver.
            LocalBroadcastManager.GetInstance(this.Context).RegisterReceiver(pageRefresher, new IntentFilter("RELOAD_INBOX"));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.fragment_inbox, container, false);
            return view;
        }

        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // The loading dialog stays up through the service creation and the load, and is
            // dismissed only after the adapter is attached.
            ProgressDialog progress = StaticHelper.GetLoadingDialog(this.Context);
            // The menu image and title belong to the host activity's layout, not the fragment's
            // view. The casts at the Click hookups require the host to be a HomeActivity.
            ImageView ivMenuImage = this.Activity.FindViewById<ImageView>(Resource.Id.ivMenuImage);
            ivMenuImage.SetImageDrawable(ContextCompat.GetDrawable(this.Activity, Resource.Drawable.logo_home_icon));
            ivMenuImage.Click += ((HomeActivity)this.Activity).IvMenuLogo_Click;

            LinearLayout llQuickNavMore = view.FindViewById<LinearLayout>(Resource.Id.llQuickNavMore);
            llQuickNavMore.Click += ((HomeActivity)this.Activity).LlQuickNavMore_Click;
            TextView tvTitle = this.Activity.FindViewById<TextView>(Resource.Id.tvTitle);
            tvTitle.Text = GetString(Resource.String.menu_inbox);

            // Must finish before GetAll. It also makes RefreshPage usable from this point on.
            this._notificationDbService = await BINotificationService.NewService();

            this.notifications = await _notificationDbService.GetAll();
            // Sorts by ReceivedDate, latest first: items received at 9:00, 11:00 and 10:00 are
            // listed 11:00, 10:00, 9:00.
            this.notifications = this.notifications.OrderByDescending(x => x.ReceivedDate).ToList();

            this.lsvInbox = view.FindViewById<ListView>(Resource.Id.lsvInbox);
            this.adapter = new InboxAdapter(this.Activity, this.notifications);
            this.lsvInbox.Adapter = this.adapter;
            progress.Dismiss();
        }

        /// <summary>
        /// Uses the service and adapter set up in OnViewCreated, so a broadcast before that
        /// finishes is ignored.
        /// </summary>
        public async void RefreshPage()
        {
            if (_notificationDbService == null || this.adapter == null)
            {
                return;
            }
            ProgressDialog progress = StaticHelper.GetLoadingDialog(this.Context);

            this.notifications = await _notificationDbService.GetAll();
            this.notifications = this.notifications.OrderByDescending(x => x.ReceivedDate).ToList();
            // Reuses the adapter created in OnViewCreated and hands it the newly sorted list
            // instead of building a new adapter.
            this.adapter.UpdateInbox(this.notifications);
            progress.Dismiss();
        }
    }
}
