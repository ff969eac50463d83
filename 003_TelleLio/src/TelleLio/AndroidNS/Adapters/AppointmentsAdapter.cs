/*
 * Feeds an Android list with appointment rows grouped under date headings. The constructor keeps
 * the raw APPScheduleListItem list and calls SetData, which sorts and groups it into mItems, a
 * flat list in which each DateTime is a heading followed by that day's appointments. Count, the
 * indexer, GetItemViewType, GetItemId and GetView all index into that flat list. GetView chooses
 * the section or appointment layout by the element's runtime type and reuses a view holder kept in
 * the view's Tag. UpdateUnreadCountForItem edits a raw item, rebuilds mItems through SetData and
 * then notifies the list so it redraws.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using TelleLio.AndroidNS.Helpers;
using BookItCore;
using BookItCore.AppLocalization;
using Java.Lang;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelleLio.AndroidNS.Adapters
{
    /// <summary>
    /// The element type is object because mItems mixes DateTime headings and APPScheduleListItem
    /// rows; every member here tells them apart with an is-DateTime check.
    /// </summary>
    public class AppointmentsAdapter : BaseAdapter<object>
    {

        /// <summary>
        /// View type ids returned by GetItemViewType; Android requires them to lie in
        /// 0..ViewTypeCount-1, so with ViewTypeCount at 2 only 0 and 1 are valid.
        /// </summary>
        private static int TYPE_ITEM = 0;
        private static int TYPE_SECTION = 1;

        private LayoutInflater mInflater;

        /// <summary>
        /// Flattened display list rebuilt by SetData; positions from the list view index into this
        /// list, not into mRawItems.
        /// </summary>
        public List<object> mItems;
        /// <summary>
        /// The same list object the caller passed in; UpdateUnreadCountForItem edits it in place
        /// and regroups from it.
        /// </summary>
        private List<APPScheduleListItem> mRawItems;
        private Context mContext;
        /// <summary>
        /// When set, SetData keeps only appointments on that calendar day in ascending order; when
        /// null, every appointment is kept newest first and headings use the full date.
        /// </summary>
        private DateTime? mSelectedDate;

        /// <summary>
        /// Cached child views of an inflated section_two layout, stored in the view's Tag so a
        /// recycled heading row skips FindViewById.
        /// </summary>
        private class SectionViewHolder : Java.Lang.Object
        {
            public LinearLayout llSection;

            public ThemeTextView tvSection;
        }

        /// <summary>
        /// Cached child views of an inflated item_client_appointment layout, stored in the view's
        /// Tag so a recycled appointment row skips the lookups and the one-time badge setup.
        /// </summary>
        private class AppointmentViewHolder : Java.Lang.Object
        {

            public ThemeTextView tvStartTime;
            public ThemeTextView tvEndTime;
            public LinearLayout llMobileAddress;
            public ThemeTextView tvMobileAddress;
            public LinearLayout llApptPendingBar;
            public ThemeTextView tvStatus;
            public ThemeTextView tvApptService;
            public ThemeTextView tvNotifBadge;
            public ThemeTextView tvApptStaff;
            public ThemeTextView tvError;
            public CardView cvCompletedIconParent;
            public ImageView ivCompletedIcon;
        }

        #region Custom Methods

        /// <summary>
        /// Increments the unread chat count of the first raw item whose AppointmentId equals pId,
        /// then redraws; an id not in the list changes nothing. Example: raw ids 5 and 9 with pId 9
        /// give index 1, the count goes from 0 to 1, and the badge appears on the next GetView.
        /// </summary>
        public void UpdateUnreadCountForItem(long pId)
        {
            int item = mRawItems.FindIndex(x => x.AppointmentId == pId);

            if (item > -1)
            {
                if (mRawItems.Count > item)
                {
                    mRawItems[item].UnreadChatCount++;

                    // Rebuilds mItems from the updated raw list before the notify, so the list
                    // view reads the new count at the recomputed positions.
                    SetData(mRawItems);

                    this.NotifyDataSetChanged();
                }
            }
        }
        #endregion

        /// <summary>
        /// pItems must not be null, because SetData runs LINQ over it straight away; the Activity
        /// supplies the LayoutInflater service used for every row.
        /// </summary>
        public AppointmentsAdapter(Activity pContext, List<APPScheduleListItem> pItems, DateTime? pSelectedDate)
        {
            mSelectedDate = pSelectedDate;
            mInflater = (LayoutInflater)pContext.GetSystemService(Context.LayoutInflaterService);
            mContext = pContext;
            mRawItems = pItems;
            SetData(pItems);
        }

        /// <summary>
        /// Set the appointment data and stick section headings as members
        /// </summary>
        /// <param name="pItems"></param>
        private void SetData(List<APPScheduleListItem> pItems)
        {
            // Grouping into a dictionary keyed by date puts all appointments of one day under a
            // single key, so each day gets exactly one heading.
            Dictionary<DateTime, List<APPScheduleListItem>> dictionary = new Dictionary<DateTime, List<APPScheduleListItem>>();

            if (mSelectedDate != null)
            {
                // Selected-date mode: only that day survives the filter, ordered by
                // AppointmentDate then StartTime ascending, so there is at most one group; with no
                // match, mItems ends up empty.
                dictionary = pItems
                .Where(x => x.AppointmentDate.Date == mSelectedDate.Value.Date).OrderBy(x => x.AppointmentDate).ThenBy(x => x.StartTime)
                .GroupBy(x => x.AppointmentDate.Date).ToDictionary(k => k.Key, v => v.ToList());
            }
            else
            {
                // All-dates mode: newest date first and, within a day, latest StartTime first;
                // GroupBy keeps keys in order of first appearance, so the groups are produced
                // newest day first.
                dictionary = pItems.OrderByDescending(x => x.AppointmentDate).ThenByDescending(x => x.StartTime)
                .GroupBy(x => x.AppointmentDate.Date).ToDictionary(k => k.Key, v => v.ToList());
            }

            // Each day adds one DateTime heading followed by its appointments. Example: two
            // appointments on one day and one on the next give five elements: heading, two rows,
            // heading, one row.
            mItems = new List<object>();

            foreach (var kvp in dictionary)
            {
                // The heading is the date with its time part stripped; GetView recognises it by
                // its DateTime type.
                mItems.Add(kvp.Key.Date);
                mItems.AddRange(kvp.Value);
            }
        }

        /// <summary>
        /// Two layouts mean the list view keeps separate recycling pools, so GetView receives a
        /// convertView of the kind already matching the element at that position.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return 2;
            }
        }

        public override int GetItemViewType(int position)
        {
            if (mItems[position] is DateTime)
                return TYPE_SECTION;
            return TYPE_ITEM;
        }

        /// <summary>
        /// Null-tolerant lookup that returns null for heading positions and for positions at or
        /// past Count, and the appointment otherwise.
        /// </summary>
        public APPScheduleListItem GetItemFromPosition(int pPosition)
        {
            if (mItems.Count > pPosition)
            {
                if (mItems[pPosition] is DateTime)
                {
                    return null;
                }
                else
                {
                    return (mItems[pPosition] as APPScheduleListItem);
                }
            }

            return null;
        }

        public override object this[int position]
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
        /// Every heading reports id 0; appointment rows report their AppointmentId.
        /// </summary>
        public override long GetItemId(int position)
        {
            if (mItems[position] is DateTime)
            {
                return 0;
            }

            return (mItems[position] as APPScheduleListItem).AppointmentId;
        }

        /// <summary>
        /// Builds or recycles the row for one position: a heading row when the element is a
        /// DateTime, otherwise an appointment row. A recycled view carries the holder that was
        /// stored in its Tag when it was first inflated.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            var item = mItems[position];

            var theme = BookItApp.Theme;

            if (item is DateTime)
            {
                var dayIndex = (DateTime)item;

                // Selected-date mode shows weekday, month and day; all-dates mode overwrites that
                // text with GetFullDate output.
                var output = StringFormatHelper.GetWeekdayMonthDayLong(dayIndex);

                if (mSelectedDate == null)
                {
                    output = StringFormatHelper.GetFullDate(dayIndex);
                }

                // A fresh holder is created first and replaced by the Tag holder when the view is
                // recycled.
                SectionViewHolder svh = new SectionViewHolder();

                if (view == null)
                {
                    view = mInflater.Inflate(Resource.Layout.section_two, null);

                    svh.llSection = view.FindViewById<LinearLayout>(Resource.Id.llSection);
                    svh.tvSection = view.FindViewById<ThemeTextView>(Resource.Id.tvSection);
                    view.Tag = svh;
                }
                else
                {
                    svh = view.Tag as SectionViewHolder;
                }

                svh.tvSection.Text = output;
                svh.tvSection.Type = LabelType.SubtitleText;

                // A new outlined rectangle is built on every bind: a 3-pixel stroke in the theme
                // primary colour and no fill colour set.
                GradientDrawable drawable = new GradientDrawable();
                drawable.SetShape(ShapeType.Rectangle);
                drawable.SetStroke(3, BookItApp.Theme.PrimaryColor);
                svh.llSection.Background = drawable;

            }
            else
            {
                var appItem = item as APPScheduleListItem;

                // A fresh holder is created first and replaced by the Tag holder when the view is
                // recycled.
                AppointmentViewHolder ws = new AppointmentViewHolder();


                if (view == null)
                {
                    view = mInflater.Inflate(Resource.Layout.item_client_appointment, null);

                    ws.tvStartTime = view.FindViewById<ThemeTextView>(Resource.Id.tvStartTime);
                    ws.tvEndTime = view.FindViewById<ThemeTextView>(Resource.Id.tvEndTime);
                    ws.llMobileAddress = view.FindViewById<LinearLayout>(Resource.Id.llMobileAddress);
                    ws.tvMobileAddress = view.FindViewById<ThemeTextView>(Resource.Id.tvMobileAddress);
                    ws.llApptPendingBar = view.FindViewById<LinearLayout>(Resource.Id.llApptPendingBar);
                    ws.tvStatus = view.FindViewById<ThemeTextView>(Resource.Id.tvStatus);
                    ws.tvApptService = view.FindViewById<ThemeTextView>(Resource.Id.tvApptService);
                    ws.tvNotifBadge = view.FindViewById<ThemeTextView>(Resource.Id.tvNotifBadge);

                    // Badge text size is 10 dp converted to pixels and passed with the Px unit, so
                    // it scales with screen density. The oval badge and its colours are set once
                    // per inflated view, not on every bind.
                    int dp = 10;
                    GradientDrawable drawableBadge = new GradientDrawable();
                    drawableBadge.SetColor((int)BookItApp.Theme.PrimaryColor);
                    drawableBadge.SetShape(ShapeType.Oval);
                    ws.tvNotifBadge.Background = drawableBadge;
                    ws.tvNotifBadge.SetTextColor(BookItApp.Theme.PrimaryTextColor);
                    ws.tvNotifBadge.Type = LabelType.SubtitleText;
                    ws.tvNotifBadge.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(dp, mContext));

                    ws.tvApptStaff = view.FindViewById<ThemeTextView>(Resource.Id.tvApptStaff);
                    ws.tvError = view.FindViewById<ThemeTextView>(Resource.Id.tvError);
                    // The error line's colour and style are set only at inflation; the completed
                    // branch below may recolour it later.
                    ws.tvError.SetTextColor(BookItApp.Theme.BGError);
                    ws.tvError.Type = LabelType.SubtitleText;
                    ws.cvCompletedIconParent = view.FindViewById<CardView>(Resource.Id.cvCompletedIconParent);
                    ws.ivCompletedIcon = view.FindViewById<ImageView>(Resource.Id.ivCompletedIcon);

                    view.Tag = ws;
                }
                else
                {
                    ws = view.Tag as AppointmentViewHolder;
                }

                // These four labels get the subtitle style on every bind.
                var listItem = new List<ThemeTextView>() { ws.tvStartTime, ws.tvApptService, ws.tvStatus, ws.tvError };
                listItem.ForEach(x => x.Type = LabelType.SubtitleText);
                
                // Optional parts are hidden before the status branches because a recycled view may
                // still show them for an earlier appointment; each branch below turns on only what
                // it needs.
                ws.tvError.Visibility = ViewStates.Gone;
                ws.cvCompletedIconParent.Visibility = ViewStates.Gone;
                ws.tvNotifBadge.Visibility = ViewStates.Gone;

                ws.llApptPendingBar.Visibility = ViewStates.Gone;

                string startTime = StringFormatHelper.Get12HrTime(appItem.StartTime);
                ws.tvStartTime.Text = startTime;
                string endTime = StringFormatHelper.Get12HrTime(appItem.EndTime);
                ws.tvEndTime.Text = endTime;

                ws.tvApptService.Text = appItem.ServiceName;
                // The quantity suffix is added only for Qty above zero, with null counted as 0.
                // Example: Qty 3 picks common_spots_fmt, Qty 1 picks common_spot_fmt, and the text
                // becomes ServiceName, " x ", then the formatted count.
                if (appItem.Qty.GetValueOrDefault(0) > 0)
                {
                    ws.tvApptService.Text = appItem.ServiceName + " x " + string.Format((appItem.Qty.Value > 1 ? Labels.common_spots_fmt : Labels.common_spot_fmt), appItem.Qty.Value);
                }

                ws.tvApptStaff.Text = appItem.EmployeeName;

                ws.tvStartTime.Text = StringFormatHelper.Get12HrTime(appItem.StartTime);
                ws.tvEndTime.Text = StringFormatHelper.Get12HrTime(appItem.EndTime);

                // The address row stays hidden unless the appointment is mobile and has an
                // address; the null check lets a layout without that row bind without error.
                if (ws.llMobileAddress != null)
                {
                    ws.llMobileAddress.Visibility = ViewStates.Gone;
                    if (appItem.IsMobile && appItem.MobileAddress != null)
                    {
                        ws.llMobileAddress.Visibility = ViewStates.Visible;
                        ws.tvMobileAddress.Text = appItem.MobileAddress.ToString();
                    }
                }

                // Only the first true flag applies, in this order: delinquent, confirmed, pending
                // or awaiting admin approval, awaiting client approval, not approved, completed.
                // An item with none of them keeps the bar hidden and gets no status text.
                // Delinquent shows an error-coloured bar with the payment-required status and also
                // reveals the error line hidden above.
                if (appItem.IsDelinquent)
                {
                    ws.llApptPendingBar.Visibility = ViewStates.Visible;
                    ws.llApptPendingBar.SetBackgroundColor(theme.BGError);

                    ws.tvStatus.Text = Labels.appt_status_paymentRequired;
                    ws.tvStatus.SetTextColor(Android.Graphics.Color.White);

                    if (ws.tvError != null)
                    {
                        ws.tvError.Visibility = ViewStates.Visible;
                        ws.tvError.Text = Messages.appt_client_error_paymentRequired;
                    }
                }
                else if (appItem.IsConfirmed)
                {
                    // Confirmed: no bar, black service and time text, and gray staff text.
                    ws.llApptPendingBar.Visibility = ViewStates.Gone;

                    ws.tvApptService.SetTextColor(Color.Black);
                    ws.tvApptStaff.SetTextColor(Color.Gray);
                    ws.tvStartTime.SetTextColor(Color.Black);
                    ws.tvEndTime.SetTextColor(Color.Black);
                }
                else if (appItem.IsPending || appItem.IsAwaitingAdminApproval)
                {
                    // Pending and awaiting admin approval share one look: a pending-coloured bar
                    // with white status text and pending-coloured labels.
                    ws.llApptPendingBar.Visibility = ViewStates.Visible;
                    ws.llApptPendingBar.SetBackgroundColor(theme.BGPending);

                    ws.tvStatus.Text = Labels.appt_status_pending;
                    ws.tvStatus.SetTextColor(Android.Graphics.Color.White);

                    ws.tvApptService.SetTextColor(theme.BGPending);
                    ws.tvApptStaff.SetTextColor(theme.BGPending);
                    ws.tvStartTime.SetTextColor(theme.BGPending);
                    ws.tvEndTime.SetTextColor(theme.BGPending);
                }
                else if (appItem.IsAwaitingClientApproval)
                {
                    // Awaiting client approval shows the edited label on a primary-colour bar,
                    // with pending-coloured labels.
                    ws.llApptPendingBar.Visibility = ViewStates.Visible;
                    ws.llApptPendingBar.SetBackgroundColor(theme.PrimaryColor);

                    ws.tvStatus.Text = Labels.appt_status_edited;
                    ws.tvStatus.SetTextColor(Android.Graphics.Color.White);

                    ws.tvApptService.SetTextColor(theme.BGPending);
                    ws.tvApptStaff.SetTextColor(theme.BGPending);
                    ws.tvStartTime.SetTextColor(theme.BGPending);
                    ws.tvEndTime.SetTextColor(theme.BGPending);
                }
                else if (appItem.IsNotApproved)
                {
                    // Not approved shows the rejected label on an error-coloured bar, with
                    // pending-coloured labels.
                    ws.llApptPendingBar.Visibility = ViewStates.Visible;
                    ws.llApptPendingBar.SetBackgroundColor(theme.BGError);

                    ws.tvStatus.Text = Labels.appt_status_rejected;
                    ws.tvStatus.SetTextColor(Android.Graphics.Color.White);

                    ws.tvApptService.SetTextColor(theme.BGPending);
                    ws.tvApptStaff.SetTextColor(theme.BGPending);
                    ws.tvStartTime.SetTextColor(theme.BGPending);
                    ws.tvEndTime.SetTextColor(theme.BGPending);
                }
                else if (appItem.IsCompleted)
                {
                    // Completed: no bar, all text in the pending colour, and the check icon made
                    // visible.
                    ws.llApptPendingBar.Visibility = ViewStates.Gone;

                    ws.tvApptService.SetTextColor(theme.BGPending);
                    ws.tvApptStaff.SetTextColor(theme.BGPending);                    
                    ws.tvStartTime.SetTextColor(theme.BGPending);
                    ws.tvEndTime.SetTextColor(theme.BGPending);
                    ws.tvMobileAddress.SetTextColor(theme.BGPending);
                    ws.tvError.SetTextColor(theme.BGPending);

                    ws.cvCompletedIconParent.Visibility = ViewStates.Visible;
                    // Mutate gives this drawable its own state, so the SrcIn tint in BGSuccess
                    // does not spread to other users of the same drawable resource.
                    var drawable = mContext.GetDrawable(Resource.Drawable.ic_done_white_18dp).Mutate();
                    drawable.SetColorFilter(theme.BGSuccess, PorterDuff.Mode.SrcIn);
                    ws.ivCompletedIcon.SetImageDrawable(drawable);
                }

                // The badge is shown only for a positive unread count, with the count as plain
                // digits; zero or less hides it.
                if (appItem.UnreadChatCount > 0)
                {
                    ws.tvNotifBadge.Text = appItem.UnreadChatCount.ToString();
                    ws.tvNotifBadge.Visibility = ViewStates.Visible;
                }
                else
                {
                    ws.tvNotifBadge.Visibility = ViewStates.Gone;
                }

                ws.tvNotifBadge.Visibility = ViewStates.Gone;
                if (appItem.UnreadChatCount > 0)
                {
                    ws.tvNotifBadge.Text = appItem.UnreadChatCount.ToString();
                    ws.tvNotifBadge.Visibility = ViewStates.Visible;
                }
                else
                {
                    ws.tvNotifBadge.Visibility = ViewStates.Gone;
                }
            }

            return view;
        }
    }
}
