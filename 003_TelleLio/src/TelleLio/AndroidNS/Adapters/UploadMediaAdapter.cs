/*
 * Pages through upload resources in a ViewPager, with one page for each ResourceInfo. Images load
 * from LocalPath through the Universal Image Loader, and videos get a thumbnail from
 * StaticHelper.AddVideoThumbAsync. InstantiateItem adds the inflated page to the container and
 * returns it as the page key. IsViewFromObject and DestroyItem cast that key to LinearLayout, so
 * the page layout's root must be a LinearLayout.
 */
using System.Collections.Generic;
using AndroidX.ViewPager.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Android.App;
using Android.Content;
using TelleLio.AndroidNS.Helpers;
using SharedCore.Domain;

namespace TelleLio.AndroidNS.Adapters
{
    public class UploadMediaAdapter : PagerAdapter
    {
        LayoutInflater mInflater;
        Activity mContext;
        List<ResourceInfo> mResources;

        public UploadMediaAdapter(Activity c, List<ResourceInfo> resources)
        {
            mInflater = LayoutInflater.From(c);
            mContext = c;
            mResources = resources;
			
        }

        public override int Count
        {
            get { return mResources.Count; }
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return ( view == ( (LinearLayout)@object ) );
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {

			var resource = mResources[position];

			var itemView = mInflater.Inflate(Resource.Layout.upload_media_viewpager_item, container, false);

			var imgMedia = (ImageView)itemView.FindViewById(Resource.Id.image_view_media);

		    if ( resource.IsImage() ) {
				Com.Nostra13.Universalimageloader.Core.ImageLoader.Instance.DisplayImage(resource.LocalPath, imgMedia, StaticHelper.GetDisplayImageOptions());
			} else {
				// The activity passed to the constructor must be a HomeActivity, or this cast
				// throws for any video page. No text view is passed here, only the image view.
				StaticHelper.AddVideoThumbAsync(imgMedia, null,  resource.LocalPath, (HomeActivity)mContext);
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
