/*
 * Turns loyalty tiers or loyalty point entries into a flat list of display rows for a ListView.
 * Each constructor builds the whole LoyaltyItem list at once, so the rows never change after
 * creation and callers create a new adapter to show new data. The tier constructor makes sections
 * with headers and tier rows sorted by minimum points. The points constructor makes plain point
 * rows, highest first. GetView binds one row into a recycled item_loyalty view, and the
 * points-header row calls back into LoyaltyActivity.OpenPointsList.
 */
using Android.App;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.Listeners;

namespace TelleLio.AndroidNS
{
    public class LoyaltyAdapter : BaseAdapter<LoyaltyAdapter.LoyaltyItem>
    {
        #region Private Variables
        /// <summary>
        /// Typed as LoyaltyActivity rather than a plain Context so a row click can call
        /// OpenPointsList; it also supplies the layout inflater.
        /// </summary>
        private LoyaltyActivity mContext;
        private List<SharedCore.Domain.APPLoyaltyPoints> mPointsItems;
        private List<SharedCore.Domain.APPLoyaltyTier> mTierItems;
        private List<LoyaltyItem> mItems;
        private Dictionary<int, bool> mItemsExpanded = new Dictionary<int, bool>();

        /// <summary>
        /// One display row. Headers and the spacer have an empty Points string, which GetView uses
        /// to choose the title style; only tier rows set IsLoyaltyTier.
        /// </summary>
        public struct LoyaltyItem
        {
            public string Title { get; set; }
            public string Points { get; set; }
            public string Description { get; set; }
            public bool IsLoyaltyTier { get; set; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// pTierItems must not be null. Rows come in this order: an optional points header, then,
        /// only when there is at least one tier, a blank spacer, the levels header and one row per
        /// tier. Example: tiers with PointsMin 500 and 0 and PointsMax 999 and 499 sort to rows
        /// header, spacer, levels header, "0 - 499", "500 - 999".
        /// </summary>
        public LoyaltyAdapter(LoyaltyActivity pCtx, List<SharedCore.Domain.APPLoyaltyTier> pTierItems, bool showPointsHeader = true) {
            mContext = pCtx;
            mPointsItems = new List<SharedCore.Domain.APPLoyaltyPoints>();
            mTierItems = pTierItems.OrderBy(x => x.PointsMin).ToList();

            int count = 0;
            foreach(SharedCore.Domain.APPLoyaltyTier tier in mTierItems)
            {
                // Adds one false flag per tier, keyed by index from 0.
                mItemsExpanded.Add(count, false);
                count++;
            }

            mItems = new List<LoyaltyItem>();

            if (showPointsHeader)
            {
                mItems.Add(new LoyaltyItem
                {
                    Title = BookItCore.AppLocalization.Labels.loyalty_points_header,
                    Points = string.Empty,
                    Description = string.Empty,
                    IsLoyaltyTier = false
                });
            }

            if (mPointsItems.Count > 0)
            {
                mPointsItems.ForEach(x =>
                {
                    mItems.Add(new LoyaltyItem
                    {
                        Title = x.Title,
                        Points = x.Points.ToString(),
                        Description = string.Empty,
                        IsLoyaltyTier = false
                    });
                });
            }

            // With no tiers there is no spacer and no levels header, so only the optional points
            // header is left.
            if(mTierItems.Count > 0)
            {
                mItems.Add(new LoyaltyItem
                {
                    Title = "",
                    Points = string.Empty,
                    Description = string.Empty,
                    IsLoyaltyTier = false
                });

                mItems.Add(new LoyaltyItem
                {
                    Title = BookItCore.AppLocalization.Labels.loyalty_loyaltyLevels_header,
                    Points = string.Empty,
                    Description = string.Empty,
                    IsLoyaltyTier = false
                });

                mTierItems.ForEach(x =>
                {
                    mItems.Add(new LoyaltyItem
                    {
                        Title = x.Name,
                        Points = x.PointsMin.ToString() + " - " + x.PointsMax.ToString(),
                        Description = x.Description,
                        IsLoyaltyTier = true
                    });
                });
            }
        }

        /// <summary>
        /// Builds a points-only list with no headers, sorted by Points from highest down. For
        /// Points 10, 50 and 25 the rows read 50, 25, 10.
        /// </summary>
        public LoyaltyAdapter(LoyaltyActivity pCtx, List<SharedCore.Domain.APPLoyaltyPoints> pPointsItems)
        {
            mContext = pCtx;
            mPointsItems = pPointsItems.OrderByDescending(x => x.Points).ToList();
            mTierItems = new List<SharedCore.Domain.APPLoyaltyTier>();

            int count = 0;
            foreach (SharedCore.Domain.APPLoyaltyTier tier in mTierItems)
            {
                mItemsExpanded.Add(count, false);
                count++;
            }

            mItems = new List<LoyaltyItem>();
            mPointsItems.ForEach(x =>
            {
                mItems.Add(new LoyaltyItem
                {
                    Title = x.Title,
                    Points = x.Points.ToString(),
                    Description = string.Empty,
                    IsLoyaltyTier = false
                });
            });
        }
        #endregion

        #region BaseAdapter Methods
        public override int Count
        {
            get
            {
                return mItems.Count;
            }
        }

        public override LoyaltyItem this[int position]
        {
            get
            {
                return mItems[position];
            }
        }

        /// <summary>
        /// Rows have no stable identity of their own, so the position serves as the id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Every property is set on every call, even the defaults such as empty text and Gone. A
        /// recycled convertView still holds the values of the row it showed last.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = ((LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService))
                    .Inflate(Resource.Layout.item_loyalty, null);
            }

            if (mItems.Count > position)
            {
                LoyaltyItem item = mItems[position];

                ThemeTextView tvTitle = convertView.FindViewById<ThemeTextView>(Resource.Id.item_loyalty_tvTitle);
                ThemeTextView tvDescription = convertView.FindViewById<ThemeTextView>(Resource.Id.item_loyalty_tvDescription);
                ImageView ivButton = convertView.FindViewById<ImageView>(Resource.Id.item_loyalty_ivButton);
                ThemeTextView tvPoints = convertView.FindViewById<ThemeTextView>(Resource.Id.item_loyalty_tvPoints);
                LinearLayout buttonContainer = convertView.FindViewById<LinearLayout>(Resource.Id.item_loyalty_buttonContainer);

                tvTitle.Type = LabelType.SubtitleText;
                tvPoints.Type = LabelType.SubtitleText;

                // Headers and the spacer have no points, so they use the larger title style
                // instead of the subtitle style.
                if(string.IsNullOrEmpty(item.Points))
                {
                    tvTitle.Type = LabelType.Title;
                }

                tvTitle.Clickable = true;
                // A new listener is made on each bind so its closure captures this row's item, not
                // the item the recycled view showed before. Only the points-header row does
                // anything when clicked.
                LocalOnClickListener tvTiltleListener = new LocalOnClickListener();
                tvTiltleListener.HandleOnClick = () =>
                {
                    if (item.Title.Equals(BookItCore.AppLocalization.Labels.loyalty_points_header))
                    {
                        mContext.OpenPointsList();
                    }
                };
                tvTitle.SetOnClickListener(tvTiltleListener);

                // The spacer row has an empty title and is shown as a single space.
                if (string.IsNullOrEmpty(item.Title))
                {
                    tvTitle.Text = " ";
                }
                else
                {
                    tvTitle.Text = item.Title;
                }

                tvPoints.Text = "";
                if (!string.IsNullOrEmpty(item.Points))
                {
                    // A tier range such as "0 - 499" is shown as "0 - 499 PTS".
                    tvPoints.Text = item.Points + " PTS";
                }

                tvDescription.Text = item.Description;
                tvDescription.Visibility = ViewStates.Visible;
                if (string.IsNullOrEmpty(item.Description))
                {
                    tvDescription.Visibility = ViewStates.Gone;
                }

                ivButton.Visibility = ViewStates.Gone;
                // The points header is recognised by its title text, the same test the click
                // handler uses.
                if (item.Title.Equals(BookItCore.AppLocalization.Labels.loyalty_points_header))
                {
                    ivButton.Visibility = ViewStates.Visible;
                }
            }

            return convertView;
        }
        #endregion
    }
}
