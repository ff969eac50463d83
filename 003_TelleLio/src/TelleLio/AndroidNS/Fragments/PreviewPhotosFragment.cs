/*
 * Shows a list of bitmaps in a swipeable pager that opens at a given index. The two-argument
 * constructor supplies the photos and the starting position. If the list has any photos,
 * OnViewCreated finds the pager through the host activity, makes it fill its parent, attaches a
 * BitmapImageAdapter and jumps to the start index.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Adapters;
using System.Collections.Generic;
using ViewPager = AndroidX.ViewPager.Widget.ViewPager;

namespace TelleLio.AndroidNS.fragments
{
    public class PreviewPhotosFragment : AndroidX.Fragment.App.Fragment
    {
        private int mShowPosition = 0;

        public List<Bitmap> mPhotos = new();

        /// <summary>
        /// The parameterless constructor leaves mPhotos empty, so OnViewCreated skips all pager
        /// setup.
        /// </summary>
        public PreviewPhotosFragment() { }
        public PreviewPhotosFragment(List<Bitmap> pPhotos, int pShowPosition = 0) 
        {
            mPhotos = pPhotos;
            mShowPosition = pShowPosition;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.AStaffProfilePhotos, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (mPhotos.Count > 0) 
            {
                // The pager is looked up in the activity's hierarchy rather than this fragment's
                // view.
                var viewpager = Activity.FindViewById<ViewPager>(Resource.Id.viewpager);
                var prams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                viewpager.LayoutParameters = prams;

                viewpager.Adapter = new BitmapImageAdapter(Activity, mPhotos);
                // Passing false jumps straight to the start photo with no scroll animation.
                viewpager.SetCurrentItem(mShowPosition, false);
            }
        }
    }
}
