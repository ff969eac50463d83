/*
 * Binds BIVideo items to list rows. GetView inflates or reuses a row and fills in the title, date,
 * new-item arrow, promo code, link, description and play target, or shows a lock overlay that
 * opens a purchase dialog. Image resources go into a horizontal ViewPager with dot tabs through
 * LoadResources. LoadResources reads the row and pager that GetView stores in mView and pager just
 * before calling it. Decoded bitmaps are cached per post id, and pager gestures switch the
 * SwipeRefreshLayout off and on so horizontal swipes are not taken as pulls to refresh.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.ViewPager.Widget;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.Subclasses;
using BookItCore.AppLocalization;
using Google.Android.Material.Tabs;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelleLio.AndroidNS.Adapters
{
    public class VideosAdapter : BaseAdapter<BIVideo>
    {
        Activity mContext;
        public List<BIVideo> mItems;

        /// <summary>
        /// Row most recently bound by GetView; LoadResources reads its tab dots and resource
        /// container from here.
        /// </summary>
        View mView = null;
        public int mCurrentPage = 0;
        public bool mEndOfPosts = false;
        public bool mIsLoadingMore = false;
        /// <summary>
        /// Decoded resource bitmaps keyed by PostId, so binding the same post again reuses them
        /// instead of decoding its FileData again.
        /// </summary>
        public Dictionary<long, List<Bitmap>> mResourceBitmaps = null;
        VideosFragment mFragment = null;
        /// <summary>
        /// Pager of the row most recently bound; GetView sets it before LoadResources assigns its
        /// adapter.
        /// </summary>
        ViewPager pager;
        SwipeRefreshLayout mRefreshControl;

        /// <summary>
        /// Keeps the caller's list itself, so Count and the indexer follow changes made to that
        /// list.
        /// </summary>
        public VideosAdapter(Activity c,VideosFragment pFragment, List<BIVideo> vids, SwipeRefreshLayout pRefreshControl)
        {
            mItems = vids;
            mContext = c;
            mFragment = pFragment;
            mResourceBitmaps = new Dictionary<long, List<Bitmap>>();
            mRefreshControl = pRefreshControl;
        }

        #region Overrides

        public override BIVideo this[int position]
        {
            get { return mItems[position]; }
        }

        public override int Count
        {
            get { return mItems.Count; }
        }

        /// <summary>
        /// The position is used as the id, so ids change when items are inserted or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            BIVideo video = mItems[position];
            View v = convertView;
            // Pager listeners are attached only to newly inflated rows; a recycled convertView
            // already has them, so they are not added twice.
            if (v == null)
            {
                v = mContext.LayoutInflater.Inflate(Resource.Layout.adapter_stored_video, null);

                //Pager change events for small item
                var viewPager = v.FindViewById<ViewPager>(Resource.Id.postResourcesPager);
                // Any scroll of the pager turns pull-to-refresh off.
                viewPager.ScrollChange += (s, e) => {
                    mRefreshControl.Enabled = false;
                };

                v.FindViewById<ViewPager>(Resource.Id.postResourcesPager).PageScrollStateChanged += (s, e) => 
                {
                    // Refresh comes back on only once the pager is idle again, and is turned off
                    // while the user drags it.
                    if (e.State == ViewPager.ScrollStateIdle)
                        mRefreshControl.Enabled = true;
                    else if (e.State == ViewPager.ScrollStateDragging)
                        mRefreshControl.Enabled = false;
                };
            }
            mView = v;
            v.FindViewById<ViewGroup>(Resource.Id.adapterContainer).SetCustomFont(mContext);
            // The arrow marks videos posted after the stored last-seen time for the video gallery:
            // a later PostDate shows it, and an equal or earlier one hides it.
            DateTime lastSeen = StaticPreferences.GetLastSeenForGallery(mContext, PostTypeEnum.Video);

            // The overlay shows only until purchase: IsLocked true with IsPurchased false shows
            // it, and IsPurchased true shows the normal row.
            bool lockScreen = video.IsLocked && !video.IsPurchased;
            bool arrowVisible = false;
            var createdDate = video.PostDate;
            if (lastSeen < createdDate)
            {
                arrowVisible = true;
            }
            var arrow = v.FindViewById<ThemeTextView>(Resource.Id.viewArrow);
            arrow.Type = LabelType.SubtitleText;
            arrow.TextSize = 12f;
            arrow.Visibility = (arrowVisible) ? ViewStates.Visible : ViewStates.Gone;
            v.FindViewById<View>(Resource.Id.lockScreen).Visibility = (lockScreen) ? ViewStates.Visible : ViewStates.Gone;
            v.FindViewById<ImageView>(Resource.Id.lockImage).Visibility = (lockScreen) ? ViewStates.Visible : ViewStates.Gone;

            if (lockScreen)
            {
                v.FindViewById<View>(Resource.Id.lockScreen).Enabled = true;
                v.FindViewById<View>(Resource.Id.lockScreen).Clickable = true;

                // Tapping the overlay opens a dialog quoting the one-time price, which
                // StringFormatHelper.GetCurrency formats from LockPrice.
                var lockTap = new LocalOnClickListener();
                lockTap.HandleOnClick = () =>
                {
                    AlertDialog alert = new AlertDialog.Builder(mContext).Create();

                    alert.SetTitle(BookItCore.AppLocalization.Messages.post_availableForPurchase);
                    alert.SetMessage(string.Format(BookItCore.AppLocalization.Messages.post_purchase_oneTimePrice, StringFormatHelper.GetCurrency(video.LockPrice.Value)));

                    alert.SetButton(BookItCore.AppLocalization.Labels.common_purchase, (c, ev) =>
                    {
                        if (mFragment != null)
                        {
                            // Opened for result through the fragment, so the fragment receives the
                            // purchase outcome; with no fragment the button does nothing.
                            PurchaseMediaActivity.OpenActivityForResult(mContext, mFragment, PurchaseMediaActivity.RESULT_PURCHASED, video, video.VideoTitle, video.LockDescription);
                        }
                    });
                    // Cancel only dismisses the dialog.
                    alert.SetButton2(BookItCore.AppLocalization.Labels.common_cancelBtn, (c, ev) =>
                    {
                        
					});
                    
                    alert.Show();
                };
                v.FindViewById<View>(Resource.Id.lockScreen).SetOnClickListener(lockTap);
            }
            var videoTitle = v.FindViewById<ThemeTextView>(Resource.Id.videoTitle);
            videoTitle.Text = video.VideoTitle;
            videoTitle.Type = LabelType.SubtitleText;
            v.FindViewById<TextView>(Resource.Id.viewDate).Text = video.PostDate.ToString("MM/dd/yyyy");

            var code = v.FindViewById<TextView>(Resource.Id.viewCode);
            code.Text = video.Code;

            var link = v.FindViewById<Button>(Resource.Id.viewLink);
            var playVideo = v.FindViewById<ImageView>(Resource.Id.view_Video);

            link.SetAllCaps(false);
            link.SetTextColor(BookItApp.Theme.ActionColor);


            pager = mView.FindViewById<ViewPager>(Resource.Id.postResourcesPager);

            var playButtonOverlay = v.FindViewById<Button>(Resource.Id.playButtonOverlay);

            // The overlay button is not made tappable anywhere in this method; playback starts
            // from the playVideo image instead.
            playButtonOverlay.Enabled = false;
            playButtonOverlay.Clickable = false;


            if (lockScreen)
            {
                // Locked rows show LockDescription in place of the normal description and hide the
                // code and link.
                v.FindViewById<TextView>(Resource.Id.viewDescription).Text = video.LockDescription;
                v.FindViewById<TextView>(Resource.Id.viewDescription).Visibility = ViewStates.Visible;
                code.Visibility = ViewStates.Gone;
                link.Visibility = ViewStates.Gone;
                playButtonOverlay.Enabled = false;
                playButtonOverlay.Clickable = false;
            }
            else
            {
                // Cleared first so a recycled row does not keep the previous video's promo text.
                code.TextFormatted = null;
                if(!string.IsNullOrWhiteSpace(video.Code))
                {
                    code.Visibility = ViewStates.Visible;
                    var sbCode = new SpannableStringBuilder();

                    // Builds LABEL: code in black, with the upper-cased promo label in the
                    // subtitle font and the code in the body font.
                    var codeTextBold = new SpannableString(Labels.push_promoCode.ToUpper() + ": ");
                    codeTextBold.SetSpan(new ForegroundColorSpan(Color.Black), 0, codeTextBold.Length(), SpanTypes.ExclusiveExclusive);
                    codeTextBold.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, codeTextBold.Length(), SpanTypes.ExclusiveExclusive);
                    sbCode.Append(codeTextBold);

                    var codeTextRegular = new SpannableString(video.Code);
                    codeTextRegular.SetSpan(new ForegroundColorSpan(Color.Black), 0, codeTextRegular.Length(), SpanTypes.ExclusiveExclusive);
                    codeTextRegular.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.TextFont), 0, codeTextRegular.Length(), SpanTypes.ExclusiveExclusive);
                    sbCode.Append(codeTextRegular);

                    code.TextFormatted = sbCode;
                }

                link.TextFormatted = null;
                if(!string.IsNullOrWhiteSpace(video.Link))
                {
                    link.Visibility = ViewStates.Visible;
                    var sbLink = new SpannableStringBuilder();
                    // The link text is lower-cased and underlined in the subtitle font.
                    var linkTextUnderline = new SpannableString(video.Link.ToLower());
                    linkTextUnderline.SetSpan(new ForegroundColorSpan(Color.Black), 0, linkTextUnderline.Length(), SpanTypes.ExclusiveExclusive);
                    linkTextUnderline.SetSpan(new UnderlineSpan(), 0, linkTextUnderline.Length(), SpanTypes.ExclusiveExclusive);
                    linkTextUnderline.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, linkTextUnderline.Length(), SpanTypes.ExclusiveExclusive);
                    sbLink.Append(linkTextUnderline);
                    link.TextFormatted = sbLink;
                }

                // Link taps and play taps both go through TapURL, which adds a scheme when one is
                // missing.
                var linkTap = new LocalOnClickListener();
                linkTap.HandleOnClick = () =>
                {
                    TapURL(video.Link);
                   
                };
                link.SetOnClickListener(linkTap);

                var viewDescription = v.FindViewById<TextView>(Resource.Id.viewDescription);
                // Hidden unless VideoDescription has non-whitespace text; hiding it first also
                // resets recycled rows.
                viewDescription.Visibility = ViewStates.Gone;
                if (!string.IsNullOrWhiteSpace(video.VideoDescription))
                {
                    viewDescription.Visibility = ViewStates.Visible;
                    viewDescription.Text = video.VideoDescription;
                }

                playVideo.Enabled = true;
                playVideo.Clickable = true;

                var videoTap = new LocalOnClickListener();
                videoTap.HandleOnClick = () =>
                {
                    TapURL(video.VideoUrl);

                };
                playVideo.SetOnClickListener(videoTap);
            }
            
            // The pager is shown only when there is at least one resource and the first one has
            // FileData. Otherwise it is made Invisible, which keeps its space in the layout, and
            // the dots are hidden.
            if (video.Resources.Count > 0)
            {
                if(video.Resources.First().FileData == null)
                {
                    pager.Visibility = ViewStates.Invisible;
                    v.FindViewById<TabLayout>(Resource.Id.tabDots).Visibility = ViewStates.Gone;
                }
                else
                {
                   pager.Visibility = ViewStates.Visible;
                    LoadResources(video.Resources, video.VideoUrl, video.PostId);
                }

            }
            else
            {
                pager.Visibility = ViewStates.Invisible;
                v.FindViewById<TabLayout>(Resource.Id.tabDots).Visibility = ViewStates.Gone;
            }

            return v;
        }

        void TapURL(string url)
        {
            try
            {
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                    url = "http://" + url;
                Intent webIntent = new Intent(Intent.ActionView);

                webIntent.SetData(Android.Net.Uri.Parse(url));
                mContext.StartActivity(webIntent);
            }
            catch (Exception)
            {
                mContext.ToastMessage("Cannot open link");
            }
        }

        /// <summary>
        /// Fills the current row's pager from pResources, using the row and pager fields set by
        /// GetView. The container is sized to the screen width and the first resource's Height, and
        /// the bitmaps are decoded against that same size.
        /// </summary>
        void LoadResources(List<BIPostResource> pResources, string pVideoURL, long pPostId)
        {

            // Returns without changes if no row has been bound yet.
            if (mView == null)
                return;

           var tabLayout = mView.FindViewById<TabLayout>(Resource.Id.tabDots);
			tabLayout.SetDotControlDrawable(mContext);


			if ( pResources.Count > 0)
            {
                var imageHeight = TypedValue.ApplyDimension(ComplexUnitType.Dip, pResources.First().Height, mContext.Resources.DisplayMetrics);

                var lp = new LinearLayout.LayoutParams(mContext.Resources.DisplayMetrics.WidthPixels,
                    pResources.First().Height);
                mView.FindViewById<RelativeLayout>(Resource.Id.resources_container).LayoutParameters = lp;

                // On a cache hit, the bitmaps decoded earlier for this post are reused.
                if (mResourceBitmaps.ContainsKey(pPostId))
                {
                    pager.Adapter = new MediaAdapter(mContext, mResourceBitmaps[pPostId], "", pResources.First().Height, mContext.Resources.DisplayMetrics.WidthPixels);
                    
                }
                else
                {
                    var temp = new List<Bitmap>();
                    foreach (BIPostResource r in pResources)
                    {
						if (r.FileData != null)
						{
							try
							{
								// The options carry the resource's stored Width and Height, so the
								// sample size is worked out against the screen width and the first
								// resource's Height before any bytes are decoded.
								BitmapFactory.Options options = new BitmapFactory.Options();
								options.OutHeight = r.Height;
								options.OutWidth = r.Width;
								options.InSampleSize = StaticHelper.CalculateInSampleSize(options, mContext.Resources.DisplayMetrics.WidthPixels, pResources.First().Height);
								var bitmap = BitmapFactory.DecodeByteArray(r.FileData, 0, r.FileData.Length, options);
								// Called on the UI thread, Activity.RunOnUiThread runs the action
								// at once, so temp is filled before the adapter below is created;
								// a null decode result is skipped.
								mContext.RunOnUiThread(() =>
								{
									if (bitmap != null)
									{
										temp.Add(bitmap);
									}
								});
							}
							catch (Exception e)
							{
								// A resource that fails to decode is logged and left out, and the
								// others still load.
								Console.WriteLine(e);
							}
						}
					}
					// The list is cached even when every decode failed, so a later bind reuses it
					// instead of retrying.
					mResourceBitmaps.Add(pPostId, temp);
                    pager.Adapter = new MediaAdapter(mContext, temp, "", pResources.First().Height, mContext.Resources.DisplayMetrics.WidthPixels);

                }
				tabLayout.SetupWithViewPager(pager, true);
			}
            // Dots appear only for two or more resources; a single image has nothing to page to,
            // so they are hidden.
            if(pResources.Count <2)
            {
				tabLayout.Visibility = ViewStates.Gone;
				}
			else
            {
				tabLayout.Visibility = ViewStates.Visible;
            }

        }

        #endregion
        #region IDisposable implementation

        /// <summary>
        /// Drops the references to the activity, the item list and the bitmap cache after the base
        /// class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            //Clean up any references
            mContext = null;
            mItems = null;
            mResourceBitmaps = null;
        }
        #endregion
    }

}
