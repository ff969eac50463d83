/*
 * Binds a user's packages to list rows and shows status, usage, dates and membership billing
 * details. The constructor builds its own reordered list from the input: the packages are grouped
 * by status in a fixed order, and each group is sorted newest purchase first. The indexer, Count
 * and GetView all work on that reordered list, not on the list passed in. GetView reuses recycled
 * rows through a ViewHolder stored in the row's Tag. Because a recycled row still shows the
 * previous item's values, every bind first resets colours, badge and visibility to defaults, then
 * applies the settings for this package's status and type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Enums.Package;
using SharedCore.Domain;
using SharedCore.Helpers;
using Android.Util;
using Java.Lang;
using String = System.String;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// Orders packages by status group: Active, PastDue, Pending, Completed, Expired, Cancelled, each
    /// newest purchase first.
    /// </summary>
    public class MyPackagesAdapter : BaseAdapter<APPUserPackages>
    {
        private Activity activity;
        private LayoutInflater mInflater;
        private List<APPUserPackages> mItems;

        public MyPackagesAdapter(Android.App.Activity pActivity, List<APPUserPackages> pItems)
        {
            this.activity = pActivity;
            mInflater = LayoutInflater.From(pActivity);

            // Items whose status is none of these six are left out of the list entirely.
            this.mItems = new List<APPUserPackages>();
            // Each group filters the input by one status and sorts by PurchaseDate descending. The
            // AddRange calls below then join the groups in order. Example: Expired bought last
            // week, Active bought last year, Active bought yesterday become Active (yesterday),
            // Active (last year), Expired.
            var actives = (from w in pItems
                           where w.Status == PackageStatusTypes.Active
                           orderby w.PurchaseDate descending
                           select w);
            // This group matches the literal status string "PastDue" rather than a
            // PackageStatusTypes member.
            var pastDue = (from w in pItems
                           where w.Status == "PastDue"
                           orderby w.PurchaseDate descending
                           select w);
            var pending = (from w in pItems
                           where w.Status == PackageStatusTypes.Pending
                           orderby w.PurchaseDate descending
                           select w);
            var completed = (from w in pItems
                             where w.Status == PackageStatusTypes.Completed
                             orderby w.PurchaseDate descending
                             select w);
            var expired = (from w in pItems
                           where w.Status == PackageStatusTypes.Expired
                           orderby w.PurchaseDate descending
                           select w);
            var cancelled = (from w in pItems
                             where w.Status == PackageStatusTypes.Cancelled
                             orderby w.PurchaseDate descending
                             select w);
            this.mItems.AddRange(actives);
            this.mItems.AddRange(pastDue);
            this.mItems.AddRange(pending);
            this.mItems.AddRange(completed);
            this.mItems.AddRange(expired);
            this.mItems.AddRange(cancelled);
        }

        /// <summary>
        /// Positions index the reordered list, so position 0 is the newest Active package, not the
        /// first item passed to the constructor.
        /// </summary>
        public override APPUserPackages this[int position]
        {
            get { return this.mItems[position]; }
        }

        public override int Count
        {
            get { return this.mItems.Count; }
        }

        /// <summary>
        /// The row id is simply the position in the reordered list.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            APPUserPackages packageUpdate = this.mItems[position];

            // Inflates the row and looks up its child views only when no recycled view is
            // supplied. Otherwise it reads back the holder stored in Tag by an earlier call.
            if (convertView == null)
            {
                holder = new ViewHolder();
                convertView = mInflater.Inflate(Resource.Layout.item_my_package, parent, false);


                holder.tvTitle = convertView.FindViewById<ThemeTextView>(Resource.Id.tvTitle);
                holder.mPackageIcon = convertView.FindViewById<ImageView>(Resource.Id.mPackageIcon);

                holder.mLastRedeemedLabel = convertView.FindViewById<ThemeTextView>(Resource.Id.mLastRedeemedLabel);
                holder.mTotalUsedLabel = convertView.FindViewById<ThemeTextView>(Resource.Id.mTotalUsedLabel);

                holder.mStatusView = convertView.FindViewById<LinearLayout>(Resource.Id.mStatusView);
                holder.mStatusLabel = convertView.FindViewById<ThemeTextView>(Resource.Id.mStatusLabel);


                holder.mPaymentDetailsLabel = convertView.FindViewById<ThemeTextView>(Resource.Id.mPaymentDetailsLabel);
                holder.mPurchaseDateLabel = convertView.FindViewById<ThemeTextView>(Resource.Id.mPurchaseDateLabel);
                holder.mExpiryLabel = convertView.FindViewById<ThemeTextView>(Resource.Id.mExpiryLabel);
                holder.mCurrentCycle = convertView.FindViewById<ThemeTextView>(Resource.Id.mCurrentCycle);
                holder.mLastPaymentLabel = convertView.FindViewById<ThemeTextView>(Resource.Id.mLastPaymentLabel);
                holder.mNextPaymentLabel = convertView.FindViewById<ThemeTextView>(Resource.Id.mNextPaymentLabel);
                holder.mPaymentErrorLabel = convertView.FindViewById<ThemeTextView>(Resource.Id.mPaymentErrorLabel);

                convertView.Tag = holder;
            }
            else
            {
                holder = convertView.Tag as ViewHolder;
            }
            // The label types are set on every bind, not just at inflation, so new and recycled
            // rows are styled the same.
            holder.tvTitle.Type = LabelType.SubtitleText;
            holder.mStatusLabel.Type = LabelType.SubtitleText;
            holder.mTotalUsedLabel.Type = LabelType.SubtitleText;
            holder.mPaymentDetailsLabel.Type = LabelType.SubtitleText;

            // Usage is shown as items redeemed over services included, unless LimitHours is set;
            // then it is hours redeemed over the limit, with a null HoursRedeemed counted as 0.
            // Example: LimitHours 10 and HoursRedeemed null give "0/10 Hours"; no limit with 3 of
            // 5 redeemed gives "3/5 Total".
            var usedHours = packageUpdate.TotalItemsRedeemed.ToString();
            var serviceHours = packageUpdate.TotalServicesIncluded.ToString();
            var label = "Total";
            if (packageUpdate.LimitHours != null)
            {
                usedHours = (packageUpdate.HoursRedeemed ?? 0).ToString();
                serviceHours = packageUpdate.LimitHours.Value.ToString();
                label = "Hours";
            }
            holder.mTotalUsedLabel.Text = $"{usedHours}/{serviceHours} {label}";


            holder.tvTitle.Text = packageUpdate.PackageName;
            // Shows the full month name, day and year, or "N/A" when the package has never been
            // redeemed.
            holder.mLastRedeemedLabel.Text = packageUpdate.LastRedeemedOn.HasValue ? "Last Redeemed: " + packageUpdate.LastRedeemedOn.Value.ToString("MMMM d, yyyy") : "Last Redeemed: N/A";

            // Memberships are labelled as subscribed, all other package types as purchased; both
            // use the same date format.
            if (packageUpdate.PackageType == PackageTypes.Membership)
            {
                holder.mPurchaseDateLabel.Text = "Subscribed: " + packageUpdate.PurchaseDate.ToString("MMMM d, yyyy");
            }
            else
            {
                holder.mPurchaseDateLabel.Text = "Purchased: " + packageUpdate.PurchaseDate.ToString("MMMM d, yyyy");
            }

            holder.mExpiryLabel.Text = "Expires: " + packageUpdate.ExpiryDescription;

            // The badge defaults to green "ACTIVE" and is overwritten only by the branches below,
            // so Active, Pending and any other unmatched status keep the ACTIVE badge.
            holder.mStatusView.SetBackgroundDrawable(ContextCompat.GetDrawable(this.activity, Resource.Drawable.rounded_border_button_green));
            holder.mStatusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#4c7a34"));
            holder.mStatusLabel.Text = "ACTIVE";
            if (packageUpdate.Status == PackageStatusTypes.Cancelled)
            {
                holder.mStatusView.SetBackgroundDrawable(ContextCompat.GetDrawable(this.activity, Resource.Drawable.rounded_border_button_red));
                holder.mStatusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#ff3b30"));
                holder.mStatusLabel.Text = "CANCELLED";
            }
            else if (packageUpdate.Status == PackageStatusTypes.Expired)
            {
                holder.mStatusView.SetBackgroundDrawable(ContextCompat.GetDrawable(this.activity, Resource.Drawable.rounded_border_button_gray));
                holder.mStatusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#606060"));
                holder.mStatusLabel.Text = "EXPIRED";
            }
            else if (packageUpdate.Status == PackageStatusTypes.Completed)
            {
                holder.mStatusView.SetBackgroundDrawable(ContextCompat.GetDrawable(this.activity, Resource.Drawable.rounded_border_button_green));
                holder.mStatusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#4c7a34"));
                holder.mStatusLabel.Text = "COMPLETED";
            }
            else if (packageUpdate.Status == "PastDue" || (packageUpdate.SubscriptionDetail != null && packageUpdate.SubscriptionDetail.Status == PackageCycleTrackingStatus.Failed))
            {
                holder.mStatusView.SetBackgroundDrawable(ContextCompat.GetDrawable(this.activity, Resource.Drawable.rounded_border_button_red_light));
                holder.mStatusLabel.SetTextColor(Android.Graphics.Color.ParseColor("#ff3333"));
                holder.mStatusLabel.Text = "PAST DUE";
            }


            //subscription stuff
            holder.mPaymentDetailsLabel.Visibility = ViewStates.Gone;
            // All subscription labels start hidden; the membership branch below turns on only
            // those it has data for.
            holder.mCurrentCycle.Visibility = ViewStates.Gone;
            holder.mNextPaymentLabel.Visibility = ViewStates.Gone;
            holder.mLastPaymentLabel.Visibility = ViewStates.Gone;
            holder.mPaymentErrorLabel.Visibility = ViewStates.Gone;

            var whiteTypeface = TelleLioApp.Theme.TextFont;
            // 11dp is converted to pixels here and applied with the Px unit, so the density
            // scaling happens exactly once.
            var smallerFont = StaticHelper.ConvertDpToPixels(11.0f, this.activity);


            holder.mNextPaymentLabel.SetTypeface(whiteTypeface, TypefaceStyle.Normal);
            holder.mNextPaymentLabel.SetTextSize(ComplexUnitType.Px, smallerFont);

            holder.mLastPaymentLabel.SetTypeface(whiteTypeface, TypefaceStyle.Normal);
            holder.mLastPaymentLabel.SetTextSize(ComplexUnitType.Px, smallerFont);

            holder.mPaymentErrorLabel.SetTypeface(whiteTypeface, TypefaceStyle.Normal);
            holder.mPaymentErrorLabel.SetTextSize(ComplexUnitType.Px, smallerFont);

            //normal package
            holder.mPackageIcon.Visibility = ViewStates.Invisible;
            // Defaults for a normal package: black title and the package icon hidden, with its
            // layout space kept. Memberships override both.
            holder.tvTitle.SetTextColor(Android.Graphics.Color.ParseColor("#000000"));

            //membership
            if (packageUpdate.PackageType == PackageTypes.Membership)
            {
                holder.tvTitle.SetTextColor(Android.Graphics.Color.ParseColor("#1464f6"));
                holder.mPackageIcon.Visibility = ViewStates.Visible;

                if (packageUpdate.SubscriptionDetail != null)
                {
                    holder.mPaymentDetailsLabel.Visibility = ViewStates.Visible;
                    // Shows the currency-formatted total and the billing frequency, as in
                    // "<amount> - Every <Frequency>".
                    holder.mPaymentDetailsLabel.Text = StringFormatHelper.GetCurrency(packageUpdate.Total) + " - Every " + packageUpdate.SubscriptionDetail.Frequency;

                    holder.mCurrentCycle.Visibility = ViewStates.Visible;
                    holder.mCurrentCycle.Text = "Current Cycle: " + StringFormatHelper.GetFullDate(packageUpdate.SubscriptionDetail.CurrentCycleStart) + " - " + StringFormatHelper.GetFullDate(packageUpdate.SubscriptionDetail.CurrentCycleEnd.Value);
                    // The label stays hidden unless NextPaymentDate has a value, in which case it
                    // is shown with the formatted date.
                    holder.mNextPaymentLabel.Text = "Next Payment: N/A";
                    if (packageUpdate.SubscriptionDetail.NextPaymentDate.HasValue)
                    {
                        holder.mNextPaymentLabel.Visibility = ViewStates.Visible;
                        holder.mNextPaymentLabel.Text = "Next Payment: " + StringFormatHelper.GetFullDate(packageUpdate.SubscriptionDetail.NextPaymentDate.Value);
                    }

                    holder.mLastPaymentLabel.Text = "Last Payment: N/A";
                    if (packageUpdate.SubscriptionDetail.LastPaymentDate.HasValue)
                    {
                        holder.mLastPaymentLabel.Visibility = ViewStates.Visible;
                        holder.mLastPaymentLabel.Text = "Last Payment: " + StringFormatHelper.GetFullDate(packageUpdate.SubscriptionDetail.LastPaymentDate.Value);
                    }

                    // The error label's text is not set here; only its visibility changes, and
                    // only when the last payment attempt failed.
                    if (packageUpdate.SubscriptionDetail.IsLastAttemptFailure)
                    {
                        holder.mPaymentErrorLabel.Visibility = ViewStates.Visible;
                    }
                }
            }

            return convertView;
        }


        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in a View's Tag.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public LinearLayout mStatusView { get; set; }
            public ThemeTextView mStatusLabel { get; set; }

            public ThemeTextView tvTitle { get; set; }

            public ThemeTextView mTotalUsedLabel { get; set; }
            public ThemeTextView mLastRedeemedLabel { get; set; }

            public ThemeTextView mPaymentDetailsLabel { get; set; }
            public ThemeTextView mNextPaymentLabel { get; set; }
            public ThemeTextView mLastPaymentLabel { get; set; }
            public ThemeTextView mPaymentErrorLabel { get; set; }

            public ThemeTextView mExpiryLabel { get; set; }
            public ThemeTextView mCurrentCycle { get; set; }

            public ThemeTextView mPurchaseDateLabel { get; set; }

            public ImageView mPackageIcon { get; set; }
        }
    }
}
