/*
 * Binds a list of posts to the rows of a ListView and reuses row views as the list scrolls.
 * GetView inflates a row layout only when Android passes no reusable view. It caches that row's
 * child views in a ViewHolder stored in the view's Tag, then refills the fields from the post at
 * that position. The first resource image is decoded on a separate thread and handed back to the
 * UI thread. It is applied there only if the holder still shows the same post. Colours, visibility
 * and opacity are set explicitly on each bind, because a recycled row still carries whatever the
 * previous post set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS.Adapters
{
    public class PostHistoryAdapter : BaseAdapter<BIPost>
    {
        //This class inherits BaseAdapter. BaseAdapter lets us specify our own row layouts in a ListView. Then we can manipulate the data as needed  
        private LayoutInflater mInflater;
        /// <summary>
        /// Used for running work on the UI thread and for looking up strings and colours.
        /// </summary>
        private Activity context;
        /// <summary>
        /// Held by reference, not copied, so Count and the indexer always read the caller's current
        /// list, and a position indexes straight into it.
        /// </summary>
        public List<BIPost> posts;

        public PostHistoryAdapter(Activity ctx, List<BIPost> inPosts)
        {
            posts = inPosts;
            mInflater = LayoutInflater.From(ctx);
            context = ctx;
        }
        //Base Adapter Required Implementations - START   
        public override BIPost this[int position]
        {
            get { return posts[position]; }
        }
        public override int Count
        {
            get { return posts.Count; }
        }
        //Base Adapter Required Implementations - END   

        public override long GetItemId(int position)
        {
            // The id is the position itself, so it identifies the row's place rather than the post
            // and changes if the list is reordered.
            return position;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;

            // Inflation and the FindViewById lookups happen only for new rows; recycled rows take
            // the cached holder from their Tag instead.
            if (convertView == null)
            {
                // attachToRoot is false because the ListView attaches rows itself, while passing
                // parent still lets the row's layout params resolve.
                convertView = mInflater.Inflate(Resource.Layout.cellPostHistroy, parent, false);

                //Find your View controls here
                holder = new ViewHolder();
                holder.ivHistory = convertView.FindViewById<ImageView>(Resource.Id.ivHistory);
                holder.tvHistoryTitle = convertView.FindViewById<TextView>(Resource.Id.tvHistoryTitle);
                holder.tvHistoryContent = convertView.FindViewById<TextView>(Resource.Id.tvHistoryContent);
                holder.tvHistoryAlbum = convertView.FindViewById<TextView>(Resource.Id.tvHistoryAlbum);
                holder.tvHistoryDate = convertView.FindViewById<TextView>(Resource.Id.tvHistoryDate);
                holder.tvHistoryTime = convertView.FindViewById<TextView>(Resource.Id.tvHistoryTime);
                holder.tvHistoryCountdown= convertView.FindViewById<TextView>(Resource.Id.tvHistoryCountdown);
                holder.tvHistoryExpiry = convertView.FindViewById<TextView>(Resource.Id.tvHistoryExpiry);
                holder.ivHistoryView = convertView.FindViewById<ImageView>(Resource.Id.ivHistoryView);
                holder.ivHistoryEdit = convertView.FindViewById<ImageView>(Resource.Id.ivHistoryEdit);

                convertView.Tag = holder;
            }
            else
            {
                holder = convertView.Tag as ViewHolder;
            }

            //Fill in your items here
            var post = posts[position];

            // Only the first resource's bytes are ever shown. The image view is cleared first, so
            // it stays empty when there is no resource or its data is null.
            holder.ivHistory.SetImageBitmap(null);
            // Must be set before the decode thread starts, so its UI callback can tell whether
            // this row has since been rebound to another post.
            holder.BoundPost = post;
            if(post.Resources.Count > 0 && post.Resources[0].FileData != null)
            {
                // Each bind with image data starts a new thread, so scrolling quickly over many
                // image posts starts one decode per bind.
                new Thread(new ThreadStart(delegate
                {
                    // DecodeByteArray returns null for bytes it cannot decode, which the UI
                    // callback checks before using the result.
                    var bitmap = BitmapFactory.DecodeByteArray(post.Resources[0].FileData, 0, post.Resources[0].FileData.Length);
                    // Update
                    context.RunOnUiThread(() =>
                    {
                        // Example: a row shows post A, is recycled for post B before A's decode
                        // finishes, so BoundPost is B and A's bitmap is dropped.
                        if (bitmap != null && holder.BoundPost == post)
                        {
                            holder.ivHistory.SetImageBitmap(bitmap);
                        }
                    });
                })).Start();
            }

            // Push posts hide the image and show the gallery name; other posts show the image and
            // an empty album line.
            bool isEvent = post.PostType == (long)BIPostTypes.Push;

            holder.ivHistory.Visibility = isEvent ? ViewStates.Gone : ViewStates.Visible;
            holder.tvHistoryTitle.Text = post.Title;
            holder.tvHistoryContent.Text = isEvent ? post.ShortDescription : post.ShortDescription;
            holder.tvHistoryAlbum.Text = isEvent ? post.GalleryName : "";

            // UpdatedOn is preferred over CreatedOn for both date and time. The date uses the
            // current culture's separator, while the time is invariant, so 14:05 shows as "02:05
            // PM".
            holder.tvHistoryDate.Text = post.UpdatedOn != null ? post.UpdatedOn.Value.ToString("MM/dd/yy") : post.CreatedOn.ToString("MM/dd/yy");
            holder.tvHistoryTime.Text = post.UpdatedOn != null ? post.UpdatedOn.Value.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture) : post.CreatedOn.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
            holder.tvHistoryExpiry.Text = context.GetString(Resource.String.post_expires) + " " + (post.ExpireOn != null ? post.ExpireOn.Value.ToString("MM/dd/yy") : DateTime.Now.ToString("MM/dd/yy")); ;
            // The expiry label is shown only when the post has an expiry date, unless the draft
            // branch below makes it visible again.
            holder.tvHistoryExpiry.Visibility = (post.ExpireOn != null) ? ViewStates.Visible : ViewStates.Gone;

            // The same timestamp chosen for display decides the colour: orange if it lies in the
            // future, blue otherwise.
            if (post.UpdatedOn != null)
            {
                if (post.UpdatedOn.Value > DateTime.Now)
                {
                    holder.tvHistoryDate.SetTextColor(ContextCompat.GetColorStateList(context, Resource.Color.bookit_orange));
                    holder.tvHistoryTime.SetTextColor(ContextCompat.GetColorStateList(context, Resource.Color.bookit_orange));

                }
                else
                {
                    holder.tvHistoryDate.SetTextColor(ContextCompat.GetColorStateList(context, Resource.Color.bookit_blue));
                    holder.tvHistoryTime.SetTextColor(ContextCompat.GetColorStateList(context, Resource.Color.bookit_blue));
                }
            }
            else
            {
                if (post.CreatedOn > DateTime.Now)
                {
                    holder.tvHistoryDate.SetTextColor(ContextCompat.GetColorStateList(context, Resource.Color.bookit_orange));
                    holder.tvHistoryTime.SetTextColor(ContextCompat.GetColorStateList(context, Resource.Color.bookit_orange));
                }
                else
                {
                    holder.tvHistoryDate.SetTextColor(ContextCompat.GetColorStateList(context, Resource.Color.bookit_blue));
                    holder.tvHistoryTime.SetTextColor(ContextCompat.GetColorStateList(context, Resource.Color.bookit_blue));
                }
            }

            // For drafts, the expiry label is replaced with the draft text in red, an edit icon
            // appears and the whole row is dimmed to 40% opacity.
            if (post.IsDraft)
            {
                holder.tvHistoryExpiry.SetTextColor(ContextCompat.GetColorStateList(context, Resource.Color.bookit_red));
                holder.tvHistoryExpiry.Text = context.GetString(Resource.String.draft);
                holder.tvHistoryExpiry.Visibility = ViewStates.Visible;
                holder.tvHistoryCountdown.Visibility = ViewStates.Gone;
                holder.ivHistoryEdit.Visibility = ViewStates.Visible;
                convertView.Alpha = 0.4f;
            }
            else
            {
                holder.ivHistoryEdit.Visibility = ViewStates.Gone;
                holder.tvHistoryExpiry.SetTextColor(ContextCompat.GetColorStateList(context, Resource.Color.bookit_blue));
                // Opacity is restored explicitly, since a recycled row may still be dimmed from a
                // draft it showed earlier.
                convertView.Alpha = 1f;
            }

            return convertView;
        }

        //The ViewHolder pattern is a way to improve the efficiency of the ListView. The ViewHolder will cache the views so that they dont need to be looked up again at runtime.  
        //We know that the fields are views, so we create fields inside a holder class that correspond with our views  
        private class ViewHolder : Java.Lang.Object
        {
            public ImageView ivHistory { get; set; }
            public TextView tvHistoryTitle { get; set; }
            public TextView tvHistoryContent { get; set; }
            public TextView tvHistoryAlbum { get; set; }
            public TextView tvHistoryDate { get; set; }
            public TextView tvHistoryTime { get; set; }
            public TextView tvHistoryCountdown { get; set; }
            public TextView tvHistoryExpiry { get; set; }
            public ImageView ivHistoryView { get; set; }
            public ImageView ivHistoryEdit { get; set; }
            /// <summary>
            /// The post this row was last bound to, compared by reference in the image callback.
            /// </summary>
            public BIPost BoundPost { get; set; }
        }
    }
}
