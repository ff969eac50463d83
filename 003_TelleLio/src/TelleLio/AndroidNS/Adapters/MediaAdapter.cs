/*
 * Shows a swipeable strip of images taken either from ready-made bitmaps or from post resources
 * whose bytes are decoded on demand. The constructor used decides which list is filled, and Count
 * and InstantiateItem check the bitmap list first. When a URL is supplied, tapping any image opens
 * it through a view intent. Resource pages are decoded on a thread-pool thread and added to the
 * container from the UI thread after decoding.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using TelleLio.AndroidNS.Helpers;
using SharedCore.Domain;
using System;
using System.Threading;
using Android.Net;

namespace TelleLio.AndroidNS.Adapters
{
    public class MediaAdapter : PagerAdapter
    {
        Activity mContext;
        LayoutInflater mInflater;
        private List<BIPostResource> mResources;
        private List<Bitmap> mResourceBitmaps;
        private string mURL;
        private int mOutHeight;
        private int mOutWidth;

        /// <summary>
        /// The optional out sizes set the target size for downsampling; zero means each resource's
        /// own dimension is used.
        /// </summary>
        public MediaAdapter(Activity pContext, List<BIPostResource> pResources, string pUrl = "", int pOutHeight = 0, int pOutWidth = 0)
        {
            mContext = pContext;
            mInflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
            mResources = pResources;
            mURL = pUrl;
            mOutHeight = pOutHeight;
            mOutWidth = pOutWidth;
        }

        public MediaAdapter(Activity pContext, List<Bitmap> pResources, string pUrl = "", int pOutHeight = 0, int pOutWidth = 0)
        {
            mContext = pContext;
            mInflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
            mResourceBitmaps = pResources;
            mURL = pUrl;
            mOutHeight = pOutHeight;
            mOutWidth = pOutWidth;
        }

        /// <summary>
        /// Each constructor sets only one of the two lists, so a null bitmap list means resource
        /// mode.
        /// </summary>
        public override int Count { get {
                if (mResourceBitmaps == null)
                    return mResources.Count;

                return mResourceBitmaps.Count;
            } }

        #region "Overrides"
        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            // The cast requires the media layout's root to be a LinearLayout, as DestroyItem also
            // does.
            return view == (LinearLayout)@object;
        }
        #endregion

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if(mResourceBitmaps != null)
            {
                Bitmap bitmap = mResourceBitmaps[position];
                View viewItem = mInflater.Inflate(Resource.Layout.AndroidLiteGalleryMedia, container, false);
                var ivMedia = (ImageView)viewItem.FindViewById(Resource.Id.imgResource);
                ivMedia.SetImageBitmap(null);

                // With a null or empty URL, the image is not made clickable.
                if (!string.IsNullOrEmpty(mURL))
                {
                    ivMedia.Enabled = true;
                    ivMedia.Clickable = true;
                    ivMedia.Click += (s, e) =>
                    {
                        TapURL(mURL);
                    };
                }

                // A null entry in the bitmap list leaves that page blank, but the page is still
                // added.
                if (bitmap != null)
                {
                    ivMedia.SetImageBitmap(bitmap);
                }

                container.AddView(viewItem);

                return viewItem;
            }
            else
            {
                BIPostResource item = mResources[position];
                View viewItem = mInflater.Inflate(Resource.Layout.AndroidLiteGalleryMedia, container, false);
                var ivMedia = (ImageView)viewItem.FindViewById(Resource.Id.imgResource);
                ivMedia.SetImageBitmap(null);

                if (!string.IsNullOrEmpty(mURL))
                {
                    ivMedia.Enabled = true;
                    ivMedia.Clickable = true;
                    ivMedia.Click += (s, e) =>
                    {
                        TapURL(mURL);
                    };
                }

                if (item.FileData != null)
                {
                    // Decoding runs on a thread-pool thread, and views are touched only inside the
                    // RunOnUiThread callback. Pages whose resource has no file data are not
                    // decoded.
                    ThreadPool.QueueUserWorkItem(async state1 =>
                    {
                        try
                        {
                            BitmapFactory.Options options = new BitmapFactory.Options();
                            options.OutHeight = item.Height;
                            options.OutWidth = item.Width;
                            // Each dimension falls back on its own. With mOutWidth 0 and
                            // mOutHeight 600, the target is the resource's own width and 600
                            // pixels high.
                            options.InSampleSize = StaticHelper.CalculateInSampleSize(options, mOutWidth > 0 ? mOutWidth : item.Width, mOutHeight > 0 ? mOutHeight : item.Height);

                            Bitmap bitmap; 

                            bitmap = BitmapFactory.DecodeByteArray(item.FileData, 0, item.FileData.Length, options);

                            mContext.RunOnUiThread(() =>
                            {
                                if (bitmap != null)
                                {
                                    ivMedia.SetImageBitmap(bitmap);
                                }

                                container.AddView(viewItem);
                            });
                        }
                        catch (Exception e)
                        {
                            // Decode errors are only written to the console.
                            Console.WriteLine(e);
                        }
                    });
                }

                return viewItem;
            }
        }

        private void TapURL(string url)
        {
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "http://" + url;
            }

            // ActionView lets the system choose an app that can open the link.
            Intent webIntent = new Intent(Intent.ActionView);
            webIntent.SetData(Android.Net.Uri.Parse(url));

            mContext.StartActivity(webIntent);
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object view)
        {
            container.RemoveView((LinearLayout)view);
        }
    }
}
