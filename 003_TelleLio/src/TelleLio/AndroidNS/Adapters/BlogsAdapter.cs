/*
 * Binds blog posts to list rows showing a title, date, description, a New tag, a lock icon and a
 * thumbnail. GetView compares each post date with the stored last-seen time for blog posts to mark
 * new ones. It decodes the first resource's bytes into a Bitmap once per post and caches it in
 * mResourceBitmaps by PostId, so later binds reuse the decoded image.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Helpers;
using SharedCore.Domain;
using SharedCore.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelleLio.AndroidNS.Adapters
{   
    public class BlogsAdapter : BaseAdapter<BIBlog>
    {
        Android.App.Activity mContext;

        /// <summary>
        /// The caller's own list object, read by Count, the indexer and GetView.
        /// </summary>
        public List<BIBlog> mItems;

        /// <summary>
        /// Decoded thumbnails keyed by PostId, filled by AddBitmap.
        /// </summary>
        private Dictionary<long, Bitmap> mResourceBitmaps;

        View mView;

        public int mCurrentPage;
        public bool mEndOfPosts;
        public bool mIsLoadingMore;

        private BlogFragment mFragment;

        public BlogsAdapter(Android.App.Activity c, BlogFragment pFragment, List<BIBlog> blgs)
        {
            mItems = blgs;
            mContext = c;
            mFragment = pFragment;
            mResourceBitmaps = new Dictionary<long, Bitmap>();
        }

        public override BIBlog this[int position]
        {
            get
            {
                return mItems[position];
            }
        }

        public override int Count
        {
            get
            {
                return mItems.Count;
            }
        }

        /// <summary>
        /// Ids are positions, so a post's id changes if items are inserted or reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = mItems[position];

            var view = convertView;
            if (view == null)
            {
                view = mContext.LayoutInflater.Inflate(Resource.Layout.item_resource, null);
            }
            // The custom font is applied on every bind, whether the view is new or recycled.
            ThemeHelper.SetCustomFont(view.FindViewById<ViewGroup>(Resource.Id.commonLayout), mContext);

            mView = view;

            // A post is new when its PostDate is later than the last-seen time, and locked only
            // when IsLocked is set and it is not purchased. Example: last seen at noon and a post
            // dated 1 pm shows the New tag.
            DateTime lastSeen = StaticPreferences.GetLastSeenForGallery(mContext, PostTypeEnum.Blog);
            bool isNew = false;
            bool isLocked = false;
            if (item.IsLocked && !item.IsPurchased)
            {
                isLocked = true;
            }

            if (lastSeen < item.PostDate)
            {
                isNew = true;
            }

            var tvNew = view.FindViewById<ThemeTextView>(Resource.Id.tvNew);
            tvNew.Type = LabelType.SubtitleText;
            tvNew.TextSize = 12;
            tvNew.Visibility = isNew ? ViewStates.Visible : ViewStates.Gone;

            var ivLocked = view.FindViewById<ImageView>(Resource.Id.ivLocked);
            ivLocked.Visibility = isLocked ? ViewStates.Visible : ViewStates.Gone;

            var textView1 = view.FindViewById<ThemeTextView>(Resource.Id.textView1);
            textView1.Text = item.BlogTitle;
            textView1.Type = LabelType.TitleText;

            var textView2 = view.FindViewById<TextView>(Resource.Id.textView2);
            // The "/" in this pattern is the .NET date-separator placeholder, so the separator
            // shown follows the current culture.
            textView2.Text = item.PostDate.ToString("MM/dd/yyyy");

            var textView3 = view.FindViewById<TextView>(Resource.Id.textView3);
            textView3.Text = item.BlogDescription;

            // Only the first resource is used as the thumbnail. With no resources the ImageView is
            // cleared.
            if (item.Resources.Count > 0)
            {
                // A first resource without bytes clears the image; otherwise the cache is tried
                // before decoding.
                if (item.Resources.First().FileData == null)
                {
                    view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageBitmap(null);
                }
                else if (mResourceBitmaps.ContainsKey(item.PostId))
                {
                    view.FindViewById<ImageView>(Resource.Id.imageView1).SetScaleType(ImageView.ScaleType.CenterCrop);
                    view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageBitmap(mResourceBitmaps[item.PostId]);
                }
                else
                {
                    // First bind for this post: decode and cache. If decoding fails, the bitmap is
                    // null and the ImageView is cleared.
                    Bitmap bitmap = AddBitmap(item);
                    view.FindViewById<ImageView>(Resource.Id.imageView1).SetScaleType(ImageView.ScaleType.CenterCrop);
                    view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageBitmap(bitmap);
                }
            }
            else
            {
                view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageBitmap(null);
            }

            return view;
        }

        /// <summary>
        /// Decodes the first resource's FileData into a Bitmap. A null result for undecodable bytes
        /// is returned but not cached, so the next bind tries to decode again.
        /// </summary>
        private Bitmap AddBitmap(BIBlog blog)
        {
            Bitmap bitmap = BitmapFactory.DecodeByteArray(blog.Resources.First().FileData, 0, blog.Resources.First().FileData.Length);

            if (bitmap != null)
            {
                if (!mResourceBitmaps.ContainsKey(blog.PostId))
                {
                    mResourceBitmaps.Add(blog.PostId, bitmap);
                }
                else
                {
                    mResourceBitmaps[blog.PostId] = bitmap;
                }
            }

            return bitmap;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
