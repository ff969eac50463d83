/*
 * Turns a list of promo, photo, video or blog posts into swipeable gallery pages for the home
 * screen. Each constructor converts its post kind into HomePagerItem records held in mItems. The
 * pager then calls InstantiateItem for each position, which inflates a page, sets badges and
 * overlays, decodes the first resource into the image and wires a tap that asks HomeActivity to
 * switch pages. DestroyItem removes the page view again. Because GetItemPosition returns
 * PositionNone, every page is rebuilt after a data-set change.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using SharedCore.Domain;
using SharedCore.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Java.Lang;

namespace TelleLio.AndroidNS.Adapters
{
    public class HomeGalleryAdapter : PagerAdapter
    {
        /// <summary>
        /// Common shape for the four post kinds, so one page layout can render any of them. Type
        /// records which constructor built the item, and it later selects the overlay, scaling,
        /// play icon and navigation target.
        /// </summary>
        public class HomePagerItem
        {
            public long PostId;
            public string Title;
            public List<BIPostResource> Resources;
            public bool IsLocked;
            public bool IsPurchased;
            public DateTime PostDate;
            public PostTypeEnum Type;

            /// <summary>
            /// The four constructors copy the same shared fields and differ only in which title
            /// property they read and which Type they stamp.
            /// </summary>
            public HomePagerItem(BIPromo pItem)
            {
                PostId = pItem.PostId;
                Title = pItem.PromoTitle;
                Resources = pItem.Resources;
                IsLocked = pItem.IsLocked;
                IsPurchased = pItem.IsPurchased;
                PostDate = pItem.PostDate;
                Type = PostTypeEnum.Promo;
            }

            public HomePagerItem(BIPhoto pItem)
            {
                PostId = pItem.PostId;
                Title = pItem.PhotoTitle;
                Resources = pItem.Resources;
                IsLocked = pItem.IsLocked;
                IsPurchased = pItem.IsPurchased;
                PostDate = pItem.PostDate;
                Type = PostTypeEnum.Photo;
            }

            public HomePagerItem(BIVideo pItem)
            {
                PostId = pItem.PostId;
                Title = pItem.VideoTitle;
                Resources = pItem.Resources;
                IsLocked = pItem.IsLocked;
                IsPurchased = pItem.IsPurchased;
                PostDate = pItem.PostDate;
                Type = PostTypeEnum.Video;
            }

            public HomePagerItem(BIBlog pItem)
            {
                PostId = pItem.PostId;
                Title = pItem.BlogTitle;
                Resources = pItem.Resources;
                IsLocked = pItem.IsLocked;
                IsPurchased = pItem.IsPurchased;
                PostDate = pItem.PostDate;
                Type = PostTypeEnum.Blog;
            }
        }

        private HomePagerItem mItem;

        public List<HomePagerItem> mItems;
        private Activity mContext;

        private LayoutInflater mInflater;

        /// <summary>
        /// All four adapter constructors do the same work for a different post list. The caller's
        /// list is projected into a new list of HomePagerItem objects, so later additions to or
        /// removals from the caller's list are not seen here.
        /// </summary>
        public HomeGalleryAdapter(Activity pContext, List<BIPromo> pItems)
        {
            mContext = pContext;

            mInflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);

            mItems = pItems.Select(x => new HomePagerItem(x)).ToList();
        }

        public HomeGalleryAdapter(Activity pContext, List<BIPhoto> pItems)
        {
            mContext = pContext;

            mInflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);

            mItems = pItems.Select(x => new HomePagerItem(x)).ToList();
        }

        public HomeGalleryAdapter(Activity pContext, List<BIVideo> pItems)
        {
            mContext = pContext;

            mInflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);

            mItems = pItems.Select(x => new HomePagerItem(x)).ToList();
        }

        public HomeGalleryAdapter(Activity pContext, List<BIBlog> pItems)
        {
            mContext = pContext;

            mInflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);

            mItems = pItems.Select(x => new HomePagerItem(x)).ToList();
        }

        public override int Count => mItems.Count;

        #region "Overrides"
        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            // InstantiateItem hands back the inflated page view itself as the key object, so an
            // identity comparison pairs them. The cast requires the layout root to be a
            // RelativeLayout.
            return view == (RelativeLayout)@object;
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            // Returning PositionNone tells the ViewPager that no existing page keeps its place, so
            // NotifyDataSetChanged destroys and re-creates every page instead of reusing them.
            return PagerAdapter.PositionNone;
        }
        #endregion

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            HomePagerItem item = mItems[position];
            mItem = item;

            View viewItem = mInflater.Inflate(Resource.Layout.AndroidPagerPromo, container, false);

            bool showNew = false;

            // The "new" label shows when the post is dated after the moment last recorded as seen
            // for this gallery type; a post dated at or before that moment leaves the label
            // hidden.
            if (Helpers.StaticPreferences.GetLastSeenForGallery(mContext, item.Type) < item.PostDate)
                showNew = true;

            var tvNew = viewItem.FindViewById<ThemeTextView>(Resource.Id.tvNew);
            tvNew.Type = LabelType.SubtitleText;
            tvNew.TextSize = 12;
            tvNew.Visibility = showNew ? ViewStates.Visible : ViewStates.Gone;

            var viewLockOverlay = viewItem.FindViewById(Resource.Id.viewLockOverlay);
            // The lock overlay and the padlock show only for posts that are locked and not yet
            // bought. A locked and purchased post hides both, and an unlocked post never shows
            // them.
            viewLockOverlay.Visibility = item.IsLocked && !item.IsPurchased ? ViewStates.Visible : ViewStates.Gone;

            var ivPadlock = viewItem.FindViewById<ImageView>(Resource.Id.ivPadlock);
            ivPadlock.Visibility = item.IsLocked && !item.IsPurchased ? ViewStates.Visible : ViewStates.Gone;

            var playIcon = viewItem.FindViewById<ImageView>(Resource.Id.imgPlay);
            playIcon.Visibility = item.Type == PostTypeEnum.Video ? ViewStates.Visible : ViewStates.Gone;

            var galleryOverlay = (RelativeLayout)viewItem.FindViewById(Resource.Id.vwImageOverLay);
            var tvTitle = (ThemeTextView)viewItem.FindViewById(Resource.Id.tvTitle);
            var imgResource = (ImageView)viewItem.FindViewById(Resource.Id.imgResource);
            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(
                             RelativeLayout.LayoutParams.WrapContent,
                             RelativeLayout.LayoutParams.WrapContent);

            tvTitle.Type = LabelType.TitleText;
            tvTitle.Text = item.Title;

            // Promo pages get a dimmed overlay at 0.8 alpha and lift the title by 25 dp, converted
            // to pixels for this device. Other types keep the title at the bottom edge with no
            // margin.
            if(item.Type == PostTypeEnum.Promo)
            {
                galleryOverlay.Alpha = 0.8f;
                layoutParams.BottomMargin = (int)(Helpers.StaticHelper.ConvertDpToPixels(25, mContext));
            }
            else
            {
                layoutParams.BottomMargin = 0;
            }

            tvTitle.LayoutParameters = layoutParams;

            imgResource.SetImageBitmap(null);

            // Promos fill and crop the frame, while other types are scaled to fit whole inside it.
            if (item.Type == PostTypeEnum.Promo)
            {
                imgResource.SetScaleType(ImageView.ScaleType.CenterCrop);
            }
            else
            {
                imgResource.SetScaleType(ImageView.ScaleType.FitCenter);
            }

            // Only the first resource is shown; an empty resource list or missing file data leaves
            // the image blank.
            if (item.Resources.Count > 0 && item.Resources[0].FileData != null)
            {
                // The out sizes are filled from the resource's stored dimensions rather than from
                // a bounds-only decode. The sample size is computed from those values against the
                // screen's pixel size, and the decoder then downsamples by that factor.
                BitmapFactory.Options options = new BitmapFactory.Options();
                options.OutHeight = item.Resources.First().Height;
                options.OutWidth = item.Resources.First().Width;
                options.InSampleSize = Helpers.StaticHelper.CalculateInSampleSize(options, mContext.Resources.DisplayMetrics.WidthPixels, mContext.Resources.DisplayMetrics.HeightPixels);

                try
                {
                    // Decoding runs synchronously on the calling thread; a null result or an
                    // exception leaves the cleared image in place.
                    Bitmap result = BitmapFactory.DecodeByteArray(item.Resources[0].FileData, 0, item.Resources[0].FileData.Length, options);

                    // If we could not convert to a bitmap then it is not an image.
                    if (result != null)
                    {
                        imgResource.SetImageBitmap(result);
                    }
                } 
                catch(System.Exception)
                {

                }
            }

            imgResource.Enabled = true;
            imgResource.Clickable = true;

            // The handler captures this page's own item, so each page navigates to its own post.
            LocalOnClickListener galleryListener = new LocalOnClickListener();

            galleryListener.HandleOnClick = () => GoToPage(item.Type, item.PostId);

            imgResource.SetOnClickListener(galleryListener);


            container.AddView(viewItem);

            return viewItem;
        }

        private void GoToPage(PostTypeEnum pType, long pPostId)
        {
            // Navigation goes through the hosting activity, so the adapter must be created with a
            // HomeActivity. The post id travels in the bundle under the "PostId" key, and each
            // type maps to a fixed page number passed to SetCurrentPage. A type outside these four
            // cases does nothing.
            HomeActivity act = (HomeActivity)mContext;

            Bundle pExtras = new Bundle();

            pExtras.PutLong("PostId", pPostId);

            switch (pType)
            {
                case PostTypeEnum.Promo:
                    act.SetCurrentPage(6, pExtras);
                    break;

                case PostTypeEnum.Photo:
                    act.SetCurrentPage(2, pExtras);
                    break;

                case PostTypeEnum.Video:
                    act.SetCurrentPage(3, pExtras);
                    break;

                case PostTypeEnum.Blog:
                    act.SetCurrentPage(4, pExtras);
                    break;
            }
        }


        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object view)
        {
            // Removes the view that InstantiateItem added; the cast relies on the same
            // RelativeLayout root as IsViewFromObject.
            container.RemoveView((RelativeLayout)view);
        }
    }
}
