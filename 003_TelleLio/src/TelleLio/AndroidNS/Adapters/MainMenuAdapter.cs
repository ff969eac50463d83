/*
 * Fills the main menu list with rows that show a title, an optional drawable icon looked up by
 * name and an optional round badge with a count. Rows are recycled through a ViewHolder stored in
 * the view's Tag, and the badge styling is built once per inflated row. SetMyFormsBadge updates
 * the count of the forms entry and redraws the list.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using SharedCore.Helper;

namespace TelleLio.AndroidNS.Adapters
{
    public class MainMenuAdapter : BaseAdapter<SharedCore.Helper.MenuItem>
    {
        public List<SharedCore.Helper.MenuItem> mItems;
        private Activity mContext;
        private LayoutInflater mInflater;
        private DateTime mLastSeenDate;

        public MainMenuAdapter(Activity pActivity, List<SharedCore.Helper.MenuItem> pItems)
        {
            mContext = pActivity;
            mItems = pItems;
            mInflater = LayoutInflater.From(pActivity);
        }


        public override SharedCore.Helper.MenuItem this[int position]
        {
            get { return mItems[position]; }
        }

        public override int Count => mItems.Count;

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent) 
        {
            ViewHolder viewHolder;

            if (convertView == null)
            { 
                viewHolder = new ViewHolder(); 
                convertView = mInflater.Inflate(Resource.Layout.MainMenuRow, parent, false); 
                viewHolder.ivIcon = convertView.FindViewById<ImageView>(Resource.Id.ivIcon);
                viewHolder.tvTitle = convertView.FindViewById<ThemeTextView>(Resource.Id.tvTitle);
                viewHolder.tvBadge = convertView.FindViewById<ThemeTextView>(Resource.Id.tvBadge);

                // The oval badge background uses the app theme's primary colour. It is built only
                // when a row is first inflated, and recycled rows keep it.
                GradientDrawable shape = new GradientDrawable();
                shape.SetColor((Color)TelleLioApp.Theme.PrimaryColor);
                shape.SetShape(ShapeType.Oval);

                viewHolder.tvBadge.Background = shape;
                viewHolder.tvBadge.SetTextColor(TelleLioApp.Theme.PrimaryTextColor);
                viewHolder.tvBadge.Type = LabelType.SubtitleText;
                viewHolder.tvBadge.TextAlignment = TextAlignment.Center;
                // The dp value is already converted to pixels, so it is passed with the pixel unit
                // to avoid scaling it a second time.
                viewHolder.tvBadge.SetTextSize(ComplexUnitType.Px, Helpers.StaticHelper.ConvertDpToPixels(10, mContext));
                convertView.Tag = viewHolder; 
            }
            else {
                viewHolder = convertView.Tag as ViewHolder;
            }

            var item = mItems[position];

            // The badge and the icon are hidden first and shown again only when this item needs
            // them, because a recycled row may still show the previous item's badge or icon. For
            // example, a count of 0 keeps the badge hidden, while a count of 3 shows "3".
            viewHolder.tvBadge.Visibility = ViewStates.Gone;

            viewHolder.tvTitle.Type = LabelType.SubtitleText;
            viewHolder.tvTitle.Text = item.Name;

            if(item.BadgeCount > 0)
            {
                viewHolder.tvBadge.Text = item.BadgeCount.ToString();
                viewHolder.tvBadge.Visibility = ViewStates.Visible;
            }

            viewHolder.ivIcon.Visibility = ViewStates.Gone;
            
            if(!string.IsNullOrWhiteSpace(item.IconDrawableName)) 
            {
                viewHolder.ivIcon.Visibility = ViewStates.Visible;
                // The icon name is resolved to a drawable resource id in this app's package each
                // time the row is bound.
                int iconId = mContext.Resources.GetIdentifier(item.IconDrawableName, "drawable", mContext.PackageName);
                Drawable icon = mContext.GetDrawable(iconId);
                viewHolder.ivIcon.SetImageDrawable(icon);
            }

            return convertView;
        }

        public void SetMyFormsBadge(long pCount)
        {
            // Finds the menu entry whose Id equals the forms page value. If there is none, the
            // call does nothing; otherwise it stores the count and triggers a redraw, so GetView
            // shows or hides the badge.
            int index = mItems.FindIndex(x => x.Id == (int)MobilePages.Forms);

            if (index != -1 && mItems.Count > index)
            {
                mItems[index].BadgeCount = pCount;
                NotifyDataSetChanged();
            }
        }

        private class ViewHolder : Java.Lang.Object
        {
            public ImageView ivIcon { get; set; }
            public ThemeTextView tvTitle { get; set; }
            public ThemeTextView tvBadge { get; set; }
        }
    }
}
