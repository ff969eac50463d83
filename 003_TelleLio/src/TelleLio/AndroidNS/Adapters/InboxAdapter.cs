/*
 * Binds a list of notifications to inbox rows, showing an unread marker, subject, body and
 * relative received time for each. Rows are recycled through a ViewHolder stored in the view's
 * Tag. UpdateInbox replaces the whole list and asks the list view to redraw.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SharedCore.DataServices.Implementation;
using Newtonsoft.Json;
using SharedCore.Domain;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS.Adapters
{
    public class InboxAdapter : BaseAdapter<BINotification>
    {
        private Activity activity;
        private LayoutInflater mInflater;
        private List<BINotification> notifications;

        public InboxAdapter(Activity act, List<BINotification> notis) : base()
        {
            activity = act;
            notifications = notis;
            mInflater = LayoutInflater.From(act);
        }

        public void UpdateInbox(List<BINotification> newNotifications)
        {
            // The new list replaces the old reference rather than being merged into it.
            // NotifyDataSetChanged makes the list view call GetView again for the visible rows.
            notifications = newNotifications;
            this.NotifyDataSetChanged();
        }


        public override BINotification this[int position]
        {
            get { return notifications[position]; }
        }

        public override int Count => notifications.Count;

        public override long GetItemId(int position)
        {
            // Positions double as ids, so an id does not stay with its notification across
            // UpdateInbox calls.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder viewHolder;

            // A null convertView means no row is available for reuse, so a row is inflated and its
            // child views are cached. Recycled rows take that cache back from Tag.
            if (convertView == null)
            {
                viewHolder = new ViewHolder();
                convertView = mInflater.Inflate(Resource.Layout.InboxListRow, parent, false);
                viewHolder.ivUnread = convertView.FindViewById<ImageView>(Resource.Id.ivUnread);
                viewHolder.tvTitle = convertView.FindViewById<TextView>(Resource.Id.tvTitle);
                viewHolder.tvContent = convertView.FindViewById<TextView>(Resource.Id.tvContent);
                viewHolder.tvTimeSince = convertView.FindViewById<TextView>(Resource.Id.tvTimeSince);

                convertView.Tag = viewHolder;

            }
            else
            {
                viewHolder = convertView.Tag as ViewHolder;
            }

            var item = notifications[position];
            
            // Every field is reassigned on each call, so a recycled row never keeps values from
            // its previous notification. Read items hide the unread dot.
            viewHolder.ivUnread.Visibility = item.IsRead ? ViewStates.Gone : ViewStates.Visible;
            viewHolder.tvTitle.Text = item.Subject;
            viewHolder.tvContent.Text = item.Body;
            viewHolder.tvTimeSince.Text = SharedStaticHelper.GetElapsedDateString(item.ReceivedDate, activity);
            
            return convertView;
        }
        
        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in a view's Tag.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public ImageView ivUnread { get; set; }
            public TextView tvTitle { get; set; }
            public TextView tvContent { get; set; }
            public TextView tvTimeSince { get; set; }
        }
    }
}
