/*
 * Fills a list of promotion rows, each with a title, a "new" badge, a lock overlay, a promo code,
 * a link button and a pager of pictures. GetView fills in a row and stores it in mView and pager,
 * then calls LoadResources, which reads those two fields to size the pager and give it a
 * MediaAdapter. Decoded pictures are cached in mResourceBitmaps by post id, so when a row is shown
 * again its pictures are reused rather than decoded again. A locked promotion that hasn't been
 * bought opens a purchase dialog, which starts PurchaseMediaActivity for a result delivered to the
 * fragment. While the pager is scrolling, swipe-to-refresh is turned off.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using AndroidX.ViewPager.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.Subclasses;
using BookItCore.AppLocalization;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using TelleLio.AndroidNS.Helpers;
using Uri = Android.Net.Uri;
using Android.Util;

#endregion

namespace TelleLio.AndroidNS.Adapters
{
    public class PromosAdapter : BaseAdapter<BIPromo>
    {
        private Activity mContext;
        public List<BIPromo> mItems = new List<BIPromo>();
        /// <summary>
        /// The row GetView built most recently; LoadResources works on this row only.
        /// </summary>
        private View mView;
        public int mCurrentPage = 0;
        public bool mEndOfPosts = false;
        public bool mIsLoadingMore;

        /// <summary>
        /// This field is set in GetView before LoadResources reads it, and is not the local pager
        /// used when a row is inflated.
        /// </summary>
        ViewPager pager;
        SwipeRefreshLayout mRefreshControl;

        /// <summary>
        /// Decoded pictures for each promotion, keyed by PostId, kept across GetView calls.
        /// </summary>
        public Dictionary<long, List<Bitmap>> mResourceBitmaps = new Dictionary<long, List<Bitmap>>();
        private PromosFragment mFragment;

        public PromosAdapter(Activity c, PromosFragment pFragment, List<BIPromo> promos, SwipeRefreshLayout pRefreshControl)
        {
            // The caller's list is kept by reference, so Count and the indexer reflect any later
            // changes to it.
            mItems = promos;
            mContext = c;
            mFragment = pFragment;
            mResourceBitmaps = new Dictionary<long, List<Bitmap>>();
            mRefreshControl = pRefreshControl;
        }

        #region implemented abstract members of BaseAdapter

        public override BIPromo this[int position]
        {
            get { return mItems[position]; }
        }

        public override int Count
        {
            get { return mItems.Count; }
        }

        /// <summary>
        /// The id is only the position, so ids change when items move.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            var promo = mItems[position];
            var view = convertView;

            // The pager listeners are added only to newly inflated rows; recycled rows keep the
            // ones they already have.
            if (view == null)
            {
                view = mContext.LayoutInflater.Inflate(Resource.Layout.layout_home_promos_item, null);
                var pager = view.FindViewById<ViewPager>(Resource.Id.resource_pager);

                // Any pager scroll turns off pull-to-refresh, so a sideways swipe is not read as a
                // refresh.
                pager.ScrollChange += ((s, e) =>
                {
                    mRefreshControl.Enabled = false;
                });

                pager.PageScrollStateChanged += ((s, e) =>
                {
                    // Refresh comes back once the pager is idle and goes off again as soon as a
                    // drag starts.
                    if (e.State == ViewPager.ScrollStateIdle)
                        mRefreshControl.Enabled = true;

                    if (e.State == ViewPager.ScrollStateDragging)
                        mRefreshControl.Enabled = false;
                });
            }

            ThemeHelper.SetCustomFont(view.FindViewById<ViewGroup>(Resource.Id.container_promoitem), mContext);
            // This must be set before LoadResources is called, because that method looks up the
            // tab layout and the pager box through mView.
            mView = view;

            // A promotion counts as new when its PostDate is later than the last time the
            // promotion gallery was seen.
            var lastDateSeen = StaticPreferences.GetLastSeenForGallery(mContext, PostTypeEnum.Promo);
            // A bought promotion is shown unlocked even when IsLocked is true.
            var isLocked = (promo.IsLocked && !promo.IsPurchased);
            var isNew = false;
            if (lastDateSeen < promo.PostDate)
            {
                isNew = true;
            }

            var tvNew = view.FindViewById<ThemeTextView>(Resource.Id.tvNew); ;
            tvNew.Type = LabelType.SubtitleText;
            tvNew.TextSize = 12;
            tvNew.Visibility = isNew ? ViewStates.Visible : ViewStates.Gone;

            var lockedLayout = view.FindViewById<View>(Resource.Id.locked_layout);
            lockedLayout.Visibility = isLocked ? ViewStates.Visible : ViewStates.Gone;

            var lockedImage = view.FindViewById<ImageView>(Resource.Id.iv_locked);
            lockedImage.Visibility = isLocked ? ViewStates.Visible : ViewStates.Gone;

            // The click listener is set only on locked rows; on unlocked rows the overlay is Gone
            // and so can't be clicked.
            if (isLocked)
            {
                view.FindViewById<View>(Resource.Id.locked_layout).Enabled = true;
                view.FindViewById<View>(Resource.Id.locked_layout).Clickable = true;

                LocalOnClickListener clickListener = new LocalOnClickListener();
                clickListener.HandleOnClick = () =>
                {
                    AlertDialog alert = new AlertDialog.Builder(mContext).Create();
                    alert.SetTitle(Messages.post_availableForPurchase);
                    // Requires LockPrice to have a value for every locked promotion.
                    alert.SetMessage(string.Format(Messages.post_purchase_oneTimePrice, StringFormatHelper.GetCurrency(promo.LockPrice.Value)));
                    alert.SetButton(Labels.common_purchase, new EventHandler<DialogClickEventArgs>((object anotherSender, DialogClickEventArgs anotherE) =>
                    {
                        // Without a fragment, the purchase button only closes the dialog.
                        if (mFragment != null)
                        {
                            PurchaseMediaActivity.OpenActivityForResult(mContext, mFragment, PurchaseMediaActivity.RESULT_PURCHASED,
                                promo, promo.PromoTitle, promo.LockDescription);
                        }
                    }));
                    // Cancel has an empty handler, so it only closes the dialog.
                    alert.SetButton2(Labels.common_cancelBtn, new EventHandler<DialogClickEventArgs>((object anotherSender, DialogClickEventArgs anotherE) =>
                    {
                    }));
                    alert.Show();
                };

                view.FindViewById<View>(Resource.Id.locked_layout).SetOnClickListener(clickListener);
            }

            var tvPromoTitle = view.FindViewById<ThemeTextView>(Resource.Id.tv_promoTitle);
            tvPromoTitle.Text = promo.PromoTitle;
            tvPromoTitle.Type = LabelType.SubtitleText;

            pager = mView.FindViewById<ViewPager>(Resource.Id.resource_pager);
            var tvCode = view.FindViewById<TextView>(Resource.Id.tv_code);
            var tvPromoURL = view.FindViewById<Button>(Resource.Id.tv_promoURL);
            tvPromoURL.SetTextColor(BookItApp.Theme.ActionColor);
            // Both views start hidden so that a recycled row doesn't keep the visibility from its
            // previous promotion.
            tvCode.Visibility = ViewStates.Gone;
            tvPromoURL.Visibility = ViewStates.Gone;

            if (isLocked)
            {
                view.FindViewById<TextView>(Resource.Id.tv_promoDescription).Text = promo.LockDescription;
                view.FindViewById<TextView>(Resource.Id.tv_promoDescription).Visibility = ViewStates.Visible;

                tvCode.Visibility = ViewStates.Gone;
                tvPromoURL.Visibility = ViewStates.Gone;
            }
            else
            {
                // Removing the handler before adding it keeps a recycled row to one handler, so
                // one tap opens the link once.
                tvPromoURL.Click -= TvPromoURL_Click;
                tvPromoURL.Click += TvPromoURL_Click;

                var tvPromoDescription = view.FindViewById<TextView>(Resource.Id.tv_promoDescription);
                tvPromoDescription.Visibility = ViewStates.Gone;
                if (!string.IsNullOrWhiteSpace(promo.PromoDescription))
                {
                    tvPromoDescription.Visibility = ViewStates.Visible;
                    tvPromoDescription.Text = promo.PromoDescription;
                }

                // The old formatted text is cleared so that a recycled row can't show the previous
                // promotion's code.
                tvCode.TextFormatted = null;
                if (!string.IsNullOrWhiteSpace(promo.Code))
                {
                    tvCode.Visibility = ViewStates.Visible;

                    var builder = new SpannableStringBuilder();

                    // The code line is the uppercased label and ": " in the subtitle font,
                    // followed by the code in the text font, all in black; a code of SAVE10 is
                    // shown after the label's colon.
                    SpannableString availablePromo = new SpannableString(Labels.push_promoCode.ToUpper() + ": ");
                    availablePromo.SetSpan(new ForegroundColorSpan(Color.Black), 0, availablePromo.Length(), 0);
                    availablePromo.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, availablePromo.Length(), 0);
                    // add to builder
                    builder.Append(availablePromo);

                    SpannableString promoCode = new SpannableString(promo.Code);
                    promoCode.SetSpan(new ForegroundColorSpan(Color.Black), 0, promoCode.Length(), 0);
                    promoCode.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.TextFont), 0, promoCode.Length(), 0);
                    // add to builder
                    builder.Append(promoCode);

                    //adding the builder to the TextView
                    tvCode.TextFormatted = builder;
                }

                // Clearing the text matters here because the click handler reads the displayed
                // text as the address.
                tvPromoURL.TextFormatted = null;
                if (!string.IsNullOrWhiteSpace(promo.PromoURL))
                {
                    tvPromoURL.Visibility = ViewStates.Visible;

                    var builder = new SpannableStringBuilder();

                    // The link is shown underlined; the click handler reads this
                    // displayed text.
                    SpannableString promoUrl = new SpannableString(promo.PromoURL);
                    promoUrl.SetSpan(new ForegroundColorSpan(Color.Black), 0, promoUrl.Length(), 0);
                    promoUrl.SetSpan(new UnderlineSpan(), 0, promoUrl.Length(), 0);
                    promoUrl.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, promoUrl.Length(), 0);
                    builder.Append(promoUrl);

                    //adding the builder to the TextView
                    tvPromoURL.TextFormatted = builder;
                }
            }

            var layoutPager = view.FindViewById<RelativeLayout>(Resource.Id.layout_pager);
            // Pictures are loaded only when the first resource has data; otherwise the pager and
            // its dot tabs are hidden.
            if (promo.Resources.Count > 0 && promo.Resources.First().FileData != null)
            {
                layoutPager.Visibility = ViewStates.Visible;
                LoadResources(promo.Resources, promo.PostId);
            }
            else
            {
                layoutPager.Visibility = ViewStates.Gone;
                view.FindViewById<View>(Resource.Id.tab_layout).Visibility = ViewStates.Gone;
            }

            return view;
        }

        private void TvPromoURL_Click(object sender, EventArgs e)
        {
            var sentText = ((TextView)sender).Text;
            if (!sentText.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !sentText.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                sentText = "http://" + sentText;
            }

            var uri = Uri.Parse(sentText);
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndNormalize(uri);
            mContext.StartActivity(intent);
        }

        /// <summary>
        /// Relies on GetView having set mView and pager to the same row beforehand.
        /// </summary>
        private void LoadResources(List<BIPostResource> pResources, long pPostId)
        {
            if (mView == null)
                return;

            var tabLayout = mView.FindViewById<Google.Android.Material.Tabs.TabLayout>(Resource.Id.tab_layout);

            // The tab layout serves as the dot indicator for the pager's pages.
            ThemeHelper.SetDotControlDrawable(tabLayout, mContext);

            if (pResources.Count > 0)
            {
                var heightInPixels = global::Android.Util.TypedValue.ApplyDimension(global::Android.Util.ComplexUnitType.Dip, pResources.First().Height, mContext.Resources.DisplayMetrics);
                // The pager box is made the full screen width in pixels and as tall as the first
                // resource's Height value.
                LinearLayout.LayoutParams th = new LinearLayout.LayoutParams(mContext.Resources.DisplayMetrics.WidthPixels, pResources.First().Height);

                mView.FindViewById<RelativeLayout>(Resource.Id.layout_pager).LayoutParameters = th;

                // A post already in the cache reuses its pictures, so nothing is decoded again.
                if (mResourceBitmaps.ContainsKey(pPostId))
                {
                    pager.Adapter = new MediaAdapter(mContext, mResourceBitmaps[pPostId], "", pResources.First().Height, mContext.Resources.DisplayMetrics.WidthPixels);
                }
                else
                {
                    var bitmaps = new List<Bitmap>();

                    foreach (var item in pResources)
                    {
                        if (item.FileData != null)
                        {
                            try
                            {
                                var opt = new BitmapFactory.Options();
                                // Out sizes are set beforehand to the resource's own width and
                                // height so the sample-size helper can compare them with the
                                // target size.
                                opt.OutHeight = item.Height;
                                opt.OutWidth = item.Width;
                                // The target size is the full screen width by the first resource's
                                // Height, the same box the pager gets.
                                opt.InSampleSize = StaticHelper.CalculateInSampleSize(opt, mContext.Resources.DisplayMetrics.WidthPixels, pResources.First().Height);

                                // A resource that throws while decoding is written to the console
                                // and skipped; the other resources still load.
                                var bitmap = BitmapFactory.DecodeByteArray(item.FileData, 0, item.FileData.Length, opt);
                                mContext.RunOnUiThread(() =>
                                {
                                    // A null result from the decoder is not added, so the pager
                                    // shows only pictures that decoded.
                                    if (bitmap != null)
                                        bitmaps.Add(bitmap);
                                });
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine(ex);
                            }
                        }
                    }

                    // The list is cached even if it is empty, so a post whose pictures all failed
                    // is not decoded again.
                    mResourceBitmaps.Add(pPostId, bitmaps);
                    pager.Adapter = new MediaAdapter(mContext, bitmaps, "", pResources.First().Height, mContext.Resources.DisplayMetrics.WidthPixels);
                }

                // Creates one dot tab per pager page and keeps the dots in step when the adapter
                // changes.
                tabLayout.SetupWithViewPager(pager, true);
            }

            // The dots are hidden for zero or one resource; the count is of resources, not of
            // decoded pictures.
            if (pResources.Count < 2)
            {
                tabLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                tabLayout.Visibility = ViewStates.Visible;
            }
        }
        #endregion

        /// <summary>
        /// Drops references to the activity, the items and the picture cache so that they can be
        /// garbage-collected once the adapter is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            mContext = null;
            mItems = null;
            mResourceBitmaps = null;
        }
    }
}
