/*
 * Binds photo posts to list rows with a title, date and a "new" badge for posts later than the
 * gallery's last-seen time. A locked, unpurchased post shows a blurred overlay that offers a
 * purchase; any other post shows its blurb, promo code and link. A post's images are decoded once
 * into bitmaps, cached by post id in mResourceBitmaps, and paged through a ViewPager with tab
 * dots. GetView stores the current row in mView and pager before it calls LoadResources, which
 * reads those fields. Horizontal paging inside a row turns off the surrounding swipe-to-refresh,
 * so a sideways drag is not taken as a pull to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using static Android.Gms.Common.Apis.GoogleApiClient;
using static Android.Views.View;
using static AndroidX.ViewPager.Widget.ViewPager;
using Google.Android.Material.Tabs;
using TelleLio.AndroidNS.fragments;
using TelleLio.Models.Enums;
using AndroidX;
using AndroidX.SwipeRefreshLayout.Widget;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.AndroidNS.Listeners;
using SharedCore.Enums;
using TelleLio.AndroidNS.Helpers;

namespace TelleLio.AndroidNS.Adapters
{

    public class PhotosAdapter : BaseAdapter<SharedCore.Domain.BIPhoto>
    {
        /// <summary>
        /// Stored as passed, not copied, so the caller's list and this adapter see the same
        /// changes. Callers must call NotifyDataSetChanged after editing it.
        /// </summary>
        public List<SharedCore.Domain.BIPhoto> mItems;
        Activity mContext;
        /// <summary>
        /// The row most recently bound by GetView. LoadResources reads this field and pager, so
        /// both must be set earlier in the same bind.
        /// </summary>
        View mView;
        ViewPager pager;
        PhotosFragment mFragment;
        SwipeRefreshLayout mRefreshControl;

        public int mCurrentPage;
        public bool mEndOfPosts;
        public bool mIsLoadingMore;

        /// <summary>
        /// Decoded bitmaps per post id. An entry is added the first time a post's images load and
        /// is reused on every later bind, even when some or all resources failed to decode. Entries
        /// are released only when Dispose nulls the dictionary.
        /// </summary>
        public Dictionary<long, List<Bitmap>> mResourceBitmaps;

        /// <summary>
        /// pFragment may be null; the purchase button then does nothing.
        /// </summary>
        public PhotosAdapter(Activity c,PhotosFragment pFragment, List<SharedCore.Domain.BIPhoto> phots, SwipeRefreshLayout pRefreshControl)
        {
            mItems = phots;
            mContext = c;
            mResourceBitmaps = new Dictionary<long, List<Bitmap>>();
            mFragment = pFragment;
            mRefreshControl = pRefreshControl;
        }

        public override SharedCore.Domain.BIPhoto this[int position]
        {
            get { return mItems[position]; }
        }

        public override int Count
        {
            get { return mItems.Count; }
        }

        public override long GetItemId(int position)
        {
            // Item ids are positions, so an id moves to a different post when items are inserted
            // or removed.
            return position;
        }

        /// <summary>
        /// Binds one post. Each optional view is reset before it is filled, because a recycled row
        /// keeps its previous state.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            SharedCore.Domain.BIPhoto photo = mItems[position];

            View view = convertView;
            // Pager listeners are attached only when a row is inflated, so a recycled row does not
            // collect duplicates. Any scroll disables refresh, and refresh is enabled again only
            // when the pager goes idle.
            if (view == null) // otherwise create a new one
            {
                view = mContext.LayoutInflater.Inflate(Resource.Layout.custom_photo_layout, null);
                view.FindViewById<ViewPager>(Resource.Id.pager).ScrollChange += delegate (object s, ScrollChangeEventArgs e)
                {
                    mRefreshControl.Enabled = false;
                };
                view.FindViewById<ViewPager>(Resource.Id.pager).PageScrollStateChanged += delegate (object s, PageScrollStateChangedEventArgs e)
                {
                    if (e.State == ViewPager.ScrollStateIdle)
                    {
                        mRefreshControl.Enabled = true;
                    }
                    if (e.State == ViewPager.ScrollStateDragging)
                    {
                        mRefreshControl.Enabled = false;
                    }
                };
            }

            ThemeHelper.SetCustomFont(view.FindViewById<ViewGroup>(Resource.Id.photoContainer), mContext);

            mView = view;
            pager = mView.FindViewById<ViewPager>(Resource.Id.pager);

            // A post counts as new only when its PostDate is strictly later than the stored
            // last-seen time for photo posts; an equal time is not new.
            DateTime lastSeen = StaticPreferences.GetLastSeenForGallery(mContext,PostTypeEnum.Photo);
            bool isLocked = photo.IsLocked && !photo.IsPurchased;
            bool isNewPost = false;
            if(lastSeen < photo.PostDate)
            {
                isNewPost = true;
            }

            ThemeTextView tvNewPost = view.FindViewById<ThemeTextView>(Resource.Id.tvNewPost);
            tvNewPost.Type = LabelType.SubtitleText;
            tvNewPost.TextSize = 12;
            tvNewPost.Visibility = isNewPost ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById<View>(Resource.Id.blurView).Visibility = photo.IsLocked && !photo.IsPurchased ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById<ImageView>(Resource.Id.IvLock).Visibility = photo.IsLocked && !photo.IsPurchased ? ViewStates.Visible : ViewStates.Gone;
            // The blur listener is set only for locked rows. Other rows hide the blur view, so a
            // listener left from an earlier bind cannot be tapped.
            if (isLocked)
            {
                view.FindViewById<View>(Resource.Id.blurView).Enabled = true;
                view.FindViewById<View>(Resource.Id.blurView).Clickable = true;
                LocalOnClickListener blurTap = new LocalOnClickListener();
                blurTap.HandleOnClick = () =>
                {
                    // LockPrice must have a value here, because .Value on an empty nullable
                    // throws. Purchase opens PurchaseMediaActivity for a result through the
                    // fragment; Cancel only closes the dialog.
                    Android.App.AlertDialog alert = new Android.App.AlertDialog.Builder(mContext).Create();
                    alert.SetTitle(BookItCore.AppLocalization.Messages.post_availableForPurchase);
                    alert.SetMessage(string.Format(BookItCore.AppLocalization.Messages.post_purchase_oneTimePrice,
                        SharedCore.Helpers.StringFormatHelper.GetCurrency(photo.LockPrice.Value)));
                    alert.SetButton(BookItCore.AppLocalization.Labels.common_purchase, (c, ev) =>
                    {

                        if(mFragment != null)
                        {
                            PurchaseMediaActivity.OpenActivityForResult(mContext, mFragment, PurchaseMediaActivity.RESULT_PURCHASED, photo, photo.PhotoTitle, photo.LockDescription);
                        }
                    });
                    alert.SetButton2(BookItCore.AppLocalization.Labels.common_cancelBtn, (c, ev) =>
                    {

                    });
                    alert.Show();
                };
                view.FindViewById<View>(Resource.Id.blurView).SetOnClickListener(blurTap);
            }
            ThemeTextView tvPhotoTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvPhotoTitle);
            tvPhotoTitle.Text = photo.PhotoTitle;
            tvPhotoTitle.Type = LabelType.SubtitleText;
            view.FindViewById<TextView>(Resource.Id.tvPhotoDate).Text = photo.PostDate.ToString("MM/dd/yyyy");
            TextView tvPromoCode = view.FindViewById<TextView>(Resource.Id.tvPromoCode);
            tvPromoCode.Text = photo.Code;

            Button btnLink = view.FindViewById<Button>(Resource.Id.btnLink);
            // The plain link text is replaced below by a spanned copy with the same characters.
            // TapURL later reads that text back as the URL.
            btnLink.Text = photo.Link;
            // Removing before adding keeps exactly one TapURL handler on a recycled button.
            btnLink.Click -= TapURL;
            btnLink.Click += TapURL;
            btnLink.SetAllCaps(false);
            btnLink.SetTextColor(BookItApp.Theme.ActionColor);
            // Promo code and link start hidden. They are shown only for unlocked posts where the
            // value is not blank.
            tvPromoCode.Visibility = ViewStates.Gone;
            btnLink.Visibility = ViewStates.Gone;

            // The locked branch writes LockDescription and shows the description view.
            if (isLocked)
            {
                // Locked posts show LockDescription instead of the blurb, and the code and link
                // stay hidden even when they are set.
                view.FindViewById<TextView>(Resource.Id.tvPhotoDescription).Text = photo.LockDescription;
                view.FindViewById<TextView>(Resource.Id.tvPhotoDescription).Visibility = ViewStates.Visible;
                tvPromoCode.Visibility = ViewStates.Gone;
                btnLink.Visibility = ViewStates.Gone;
            }
            else
            {
                TextView tvPhotoDescription = view.FindViewById<TextView>(Resource.Id.tvPhotoDescription);
                tvPhotoDescription.Visibility = ViewStates.Gone;
                if (!string.IsNullOrWhiteSpace(photo.PhotoBlurb))
                {
                    tvPhotoDescription.Visibility = ViewStates.Visible;
                    tvPhotoDescription.Text = photo.PhotoBlurb;
                }

                // Old formatted text is cleared first. The label, upper-cased and followed by ":
                // ", uses the subtitle font and the code uses the text font, both in black.
                tvPromoCode.TextFormatted = null;
                if (!string.IsNullOrWhiteSpace(photo.Code))
                {
                    tvPromoCode.Visibility = ViewStates.Visible;
                    var resultString = new SpannableStringBuilder();
                    var resultPromoCodeLbl = new SpannableString(BookItCore.AppLocalization.Labels.push_promoCode.ToUpper() + ": ");
                    resultPromoCodeLbl.SetSpan(new ForegroundColorSpan(Color.Black), 0, resultPromoCodeLbl.Length(), SpanTypes.ExclusiveExclusive);
                    resultPromoCodeLbl.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, resultPromoCodeLbl.Length(), SpanTypes.ExclusiveExclusive);
                    resultString.Append(resultPromoCodeLbl);

                    var resultPromoCode = new SpannableString(photo.Code);
                    resultPromoCode.SetSpan(new ForegroundColorSpan(Color.Black), 0, resultPromoCode.Length(), SpanTypes.ExclusiveExclusive);
                    resultPromoCode.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.TextFont), 0, resultPromoCode.Length(), SpanTypes.ExclusiveExclusive);
                    resultString.Append(resultPromoCode);

                    tvPromoCode.TextFormatted = resultString;
                }

                btnLink.TextFormatted = null;
                if (!string.IsNullOrWhiteSpace(photo.Link))
                {
                    btnLink.Visibility = ViewStates.Visible;
                    var valueString = new SpannableStringBuilder();

                    // The link is drawn black and underlined in the subtitle font, replacing the
                    // action color set earlier.
                    var resultPromoLink = new SpannableString(photo.Link);
                    resultPromoLink.SetSpan(new ForegroundColorSpan(Color.Black), 0, resultPromoLink.Length(), SpanTypes.ExclusiveExclusive);
                    resultPromoLink.SetSpan(new UnderlineSpan(), 0, resultPromoLink.Length(), SpanTypes.ExclusiveExclusive);
                    resultPromoLink.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, resultPromoLink.Length(), SpanTypes.ExclusiveExclusive);
                    valueString.Append(resultPromoLink);

                    btnLink.TextFormatted = valueString;

                }
            }
            // When the first resource has no file data, the pager is made invisible but keeps its
            // space. The pager adapter and dots are cleared first so a recycled row does not keep
            // the previous post's state when LoadResources is not called.
            pager.Adapter = null;
            mView.FindViewById<TabLayout>(Resource.Id.tabDots).Visibility = ViewStates.Gone;
            if (photo.Resources.Count > 0)
            {
                if (photo.Resources.First().FileData == null)
                {
                    mView.FindViewById<ViewPager>(Resource.Id.pager).Visibility = ViewStates.Invisible;
                }
                else
                {
                    mView.FindViewById<ViewPager>(Resource.Id.pager).Visibility = ViewStates.Visible;
                    LoadResources(photo.Resources, photo.PostId);

                }
            }


            return view;
        }

        private void TapURL(object sender, EventArgs e)
        {
            string url = ((TextView)sender).Text;


            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                url = "http://" + url;
            }
            var uri = Android.Net.Uri.Parse(url);
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndNormalize(uri);
            mContext.StartActivity(intent);
        }

        /// <summary>
        /// Sizes the row's image area, then fills the pager either from the cache or by decoding
        /// each resource's FileData. Resources without data are skipped, so the pager can have
        /// fewer pages than there are resources.
        /// </summary>
        private void LoadResources(List<SharedCore.Domain.BIPostResource> pResources, long pPostId)
        {
            if (mView == null)
            {
                return;
            }
              
            TabLayout tabLayout = mView.FindViewById<TabLayout>(Resource.Id.tabDots);
            ThemeHelper.SetDotControlDrawable(tabLayout, mContext);

            if (pResources.Count > 0)
            {
                int PixelHeightValue = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, pResources.First().Height, mContext.Resources.DisplayMetrics);

                // The image area is the full screen width by the first resource's Height, used
                // directly as pixels; every page of the post uses that height.
                LinearLayout.LayoutParams sizeLayoutParams = new LinearLayout.LayoutParams(mContext.Resources.DisplayMetrics.WidthPixels, pResources.First().Height);
                mView.FindViewById<RelativeLayout>(Resource.Id.llSizeView).LayoutParameters = sizeLayoutParams;
                if (mResourceBitmaps.ContainsKey(pPostId))
                {
                    // Cache hit: the bitmaps decoded on an earlier bind are reused without
                    // decoding again.
                    pager.Adapter = new MediaAdapter(mContext, mResourceBitmaps[pPostId], "", pResources.First().Height, mContext.Resources.DisplayMetrics.WidthPixels);
                }
                else
                {
                    var TempConvertedBitmaps = new List<Bitmap>();
                    foreach (var resource in pResources)
                    {
                        if (resource.FileData != null)
                        {
                            try
                            {
                                // The options carry the resource's stored size, so
                                // StaticHelper.CalculateInSampleSize can pick a sampling factor
                                // for the screen width and the first resource's height. The decode
                                // itself runs on the calling thread.
                                var options = new BitmapFactory.Options();
                                options.OutHeight = resource.Height;
                                options.OutWidth = resource.Width;
                                options.InSampleSize = StaticHelper.CalculateInSampleSize(options, mContext.Resources.DisplayMetrics.WidthPixels, pResources.First().Height);

                                var bitmap = BitmapFactory.DecodeByteArray(resource.FileData, 0, resource.FileData.Length, options);

                                // The add is posted with RunOnUiThread. When the caller is already
                                // on the UI thread, as GetView normally is, Android runs it at
                                // once, so the list is filled before the MediaAdapter below is
                                // created.
                                mContext.RunOnUiThread(() =>
                                {
                                    if (bitmap != null)
                                    {
                                        TempConvertedBitmaps.Add(bitmap);
                                    }
                                });
                            }
                            catch (Exception e)
                            {
                                // A failed decode is logged and skipped; the remaining resources
                                // still load.
                                System.Console.WriteLine(e);
                            }

                        }
                    }
                    // The entry is added even when empty, so the post is not decoded again on
                    // later binds. The ContainsKey check above keeps Add from meeting a duplicate
                    // id, which would throw.
                    mResourceBitmaps.Add(pPostId, TempConvertedBitmaps);
                    pager.Adapter = new MediaAdapter(mContext, TempConvertedBitmaps, "", pResources.First().Height, mContext.Resources.DisplayMetrics.WidthPixels);
                }
                

               
                // Linking the dots to the pager gives one tab per page and keeps the selected dot
                // in step with the pager's position.
                tabLayout.SetupWithViewPager(pager, true);

            }
            // Dots are shown only for two or more resources. The count includes resources that had
            // no data or failed to decode.
            if (pResources.Count < 2)
            {
                tabLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                tabLayout.Visibility = ViewStates.Visible;
            }
        }
        protected override void Dispose(bool disposing)
        {
            // After base disposal the activity, item list and bitmap cache references are dropped,
            // so the adapter no longer keeps them reachable.
            base.Dispose(disposing);
            mContext = null;
            mItems = null;
            mResourceBitmaps = null;
        }
    }
}
