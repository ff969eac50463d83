/*
 * Pages a ViewPager through a list of bitmaps, one inflated image page per bitmap. The pager calls
 * InstantiateItem to add a page to its container and DestroyItem to remove it. IsViewFromObject
 * compares by identity because InstantiateItem returns the page view itself as the page's key
 * object.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using System.Collections.Generic;

namespace TelleLio.AndroidNS.Adapters
{
    public class BitmapImageAdapter : PagerAdapter
    {
        private Activity mContext;
        private LayoutInflater mInflater;
        private List<Bitmap> mResourceBitmaps;

        public BitmapImageAdapter(Activity pContext, List<Bitmap> pResources)
        {
            mContext = pContext;
            mInflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
            mResourceBitmaps = pResources;
        }

        public override int Count => mResourceBitmaps.Count;

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            // The cast assumes the root of the page layout is a LinearLayout.
            return view == (LinearLayout)@object;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            Bitmap bmp = mResourceBitmaps[position];

            var itemView = mInflater.Inflate(Resource.Layout.content_bookit_image_page_item, container, false);
            var imageView = (ImageView)itemView.FindViewById(Resource.Id.ivBookit);
            // The image is cleared first, so a null bitmap leaves an empty page.
            imageView.SetImageBitmap(null);
            if (bmp != null)
            {
                imageView.SetImageBitmap(bmp);
            }
            container.AddView(itemView);
            return itemView;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object view)
        {
            container.RemoveView((LinearLayout)view);
        }
    }
}
