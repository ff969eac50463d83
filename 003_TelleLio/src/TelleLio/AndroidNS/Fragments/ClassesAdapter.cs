/*
 * Feeds an Android list with class schedules for one location, interleaved with date headers. The
 * constructor filters the schedules, sorts them by date and start time, groups them by calendar
 * day and flattens the groups into one mixed list. In that list a DateTime marks a header and each
 * APPClassSchedule after it is a class on that day. GetItemViewType, GetItemId,
 * GetItemFromPosition and GetView all branch on whether the entry at a position is a DateTime, so
 * headers and classes share one index space.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using SharedCore.Domain;
using TelleLio.AndroidNS.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS.fragments
{
    public class ClassesAdapter : BaseAdapter<object>
    {
        LayoutInflater mInflater;
        /// <summary>
        /// Mixed list of DateTime headers and APPClassSchedule rows, built once in the constructor;
        /// every position-based member indexes into it.
        /// </summary>
        List<object> mItems;
        /// <summary>
        /// View-type ids returned by GetItemViewType; Android requires them to lie between 0 and
        /// ViewTypeCount minus one, so here 0 and 1.
        /// </summary>
        static int TYPE_ITEM = 0;
        static int TYPE_SECTION = 1;
        bool mEndOfPosts;
        bool mNewDataLoading;
        long mLocationId;
        Context mContext;

        public ClassesAdapter(Context pContext, List<APPClassSchedule> pItems, long pLocationId, DateTime? pSelectedDate = null)
        {
            mInflater = (LayoutInflater)pContext.GetSystemService(Context.LayoutInflaterService);
            mContext = pContext;
            mLocationId = pLocationId;

            // Group items by date.
            Dictionary<DateTime, List<APPClassSchedule>> dictItems = new Dictionary<DateTime, List<APPClassSchedule>>();
            // With a selected date, only schedules at this location on that calendar day are kept.
            // If no schedule in pItems, at any location, falls on that day, the dictionary stays
            // empty and the list has no rows.
            if (pSelectedDate != null)
            {
                if (pItems.Any(x => x.Date.Date == pSelectedDate.Value.Date))
                {
                    // Comparing .Date drops the time part, so a schedule dated 3 March 18:00 still
                    // matches a selected 3 March 00:00.
                    dictItems = pItems.Where(x => x.LocationId == pLocationId && x.Date.Date == pSelectedDate.Value.Date).OrderBy(x => x.Date).ThenBy(x => x.StartTime)
                                   .GroupBy(x => x.Date.Date, v => v)
                                   .ToDictionary(k => k.Key, v => v.ToList());
                }
            }
            else
            {
                // Without a date, every schedule at the location is kept; sorting before GroupBy
                // means each day's list comes out ordered by StartTime.
                dictItems = pItems.Where(x => x.LocationId == pLocationId).OrderBy(x => x.Date).ThenBy(x => x.StartTime)
                               .GroupBy(x => x.Date.Date, v => v)
                               .ToDictionary(k => k.Key, v => v.ToList());
            }

            mItems = new List<object>();
            // Each day adds its header date followed by its classes, e.g. a day with two classes
            // adds three entries: the DateTime, then both schedules.
            foreach (KeyValuePair<DateTime, List<APPClassSchedule>> kvp in dictItems)
            {
                mItems.Add(kvp.Key.Date);
                mItems.AddRange(kvp.Value);
            }
        }

        /// <summary>
        /// There are two row layouts, header and class; ListView only passes GetView a recycled
        /// view of the same type, which is what makes the Tag casts in GetView valid.
        /// </summary>
        public override int ViewTypeCount { get { return 2; } }

        public override int GetItemViewType(int position)
        {
            if (mItems[position] is DateTime)
                return TYPE_SECTION;
            return TYPE_ITEM;
        }

        /// <summary>
        /// Returns null for header positions so callers can tell a tapped header from a class.
        /// </summary>
        public APPClassSchedule GetItemFromPosition(int pPosition)
        {
            if (mItems[pPosition] is DateTime)
                return null;
            return mItems[pPosition] as APPClassSchedule;
        }

        // Indexer
        public override object this[int position]
        {
            get { return mItems[position]; }
        }

        // Count
        public override int Count
        {
            get { return mItems.Count; }
        }

        class SectionViewHolder : Java.Lang.Object
        {
            public LinearLayout llSection;
            public ThemeTextView tvSection;
        }

        class ClassViewHolder : Java.Lang.Object
        {
            public ThemeTextView tvStartTime;
            public ThemeTextView tvEndTime;
            public ThemeTextView tvClassName;
            public ThemeTextView tvInstructorName;
            public ImageView ivStatusIcon;
        }

        /// <summary>
        /// Every header reports id 0 and each class row reports its ClassId, so ids are not unique
        /// across headers.
        /// </summary>
        public override long GetItemId(int pPosition)
        {
            if (mItems[pPosition] is DateTime)
                return 0;
            return (mItems[pPosition] as APPClassSchedule).ClassId;
        }

        public override View GetView(int position, View pConvertView, ViewGroup parent)
        {
            // When pConvertView is not null, it is a recycled row of the same view type, and its
            // holder is stored in its Tag.
            View vi = pConvertView;

            object item = mItems[position];
            if (item is DateTime)
            {
                string dtStr = ((DateTime)item).GetWeekdayMonthDayLong();
                // A fresh holder is made on each call but is only kept for a newly inflated view;
                // for a recycled view it is replaced by the holder stored in Tag.
                var viewHolder = new SectionViewHolder();
                if (vi == null)
                {
                    vi = mInflater.Inflate(Resource.Layout.listview_section, null);
                    viewHolder.llSection = vi.FindViewById<LinearLayout>(Resource.Id.llSection);
                    viewHolder.tvSection = vi.FindViewById<ThemeTextView>(Resource.Id.tvSection);
                    vi.Tag = viewHolder;
                }
                else viewHolder = vi.Tag as SectionViewHolder;

                viewHolder.tvSection.Text = dtStr;
                viewHolder.tvSection.Type = LabelType.SubtitleText;

                // The header background is a rectangle outlined with a 3-pixel stroke in the
                // theme's primary colour, rebuilt on every bind.
                var gradientDrawable = new Android.Graphics.Drawables.GradientDrawable();

                gradientDrawable.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
                gradientDrawable.SetStroke(3, BookItApp.Theme.PrimaryColor);

                viewHolder.llSection.Background = gradientDrawable;
            }
            else
            {
                var classSched = item as APPClassSchedule;
                var viewHolder = new ClassViewHolder();
                if (vi == null)
                {
                    vi = mInflater.Inflate(Resource.Layout.listitem_classschedule, null);
                    viewHolder.tvStartTime = vi.FindViewById<ThemeTextView>(Resource.Id.tvStartTime);
                    viewHolder.tvEndTime = vi.FindViewById<ThemeTextView>(Resource.Id.tvEndTime);
                    viewHolder.tvClassName = vi.FindViewById<ThemeTextView>(Resource.Id.tvClassName);
                    viewHolder.tvInstructorName = vi.FindViewById<ThemeTextView>(Resource.Id.tvInstructorName);
                    viewHolder.ivStatusIcon = vi.FindViewById<ImageView>(Resource.Id.ivStatusIcon);
                    vi.Tag = viewHolder;
                }
                else viewHolder = vi.Tag as ClassViewHolder;

                var startTimeStr = classSched.StartTime.Get12HrTime();
                viewHolder.tvStartTime.Text = startTimeStr;
                var endTimeStr = classSched.EndTime.Get12HrTime();
                viewHolder.tvEndTime.Text = endTimeStr;

                viewHolder.tvClassName.Type = LabelType.SubtitleText;
                viewHolder.tvClassName.Text = classSched.ClassName;

                viewHolder.tvInstructorName.Text = classSched.StaffName;

                // The icon is hidden first because a recycled row may still show the icon of an
                // earlier schedule; cancelled takes precedence over complete when both are set.
                viewHolder.ivStatusIcon.Visibility = ViewStates.Gone;
                if (classSched.IsCancelled)
                {
                    viewHolder.ivStatusIcon.Visibility = ViewStates.Visible;
                    // Mutate gives this drawable its own state, so the colour filter does not tint
                    // other users of the same resource.
                    var cancelIcon = mContext.GetDrawable(Resource.Drawable.ion_close_circled).Mutate();
                    cancelIcon.SetColorFilter(BookItApp.Theme.BGError, PorterDuff.Mode.SrcIn);
                    viewHolder.ivStatusIcon.SetImageDrawable(cancelIcon);
                }
                else if (classSched.IsComplete)
                {
                    viewHolder.ivStatusIcon.Visibility = ViewStates.Visible;
                    var completeIcon = mContext.GetDrawable(Resource.Drawable.ion_android_done).Mutate();
                    completeIcon.SetColorFilter(BookItApp.Theme.BGSuccess, PorterDuff.Mode.SrcIn);
                    viewHolder.ivStatusIcon.SetImageDrawable(completeIcon);
                }
            }

            return vi;
        }
    }
}
