/*
 * Keeps an ordered list of fragments for a ViewPager and serves them by position.
 * FragmentPageListener calls OnResume on whichever fragment becomes selected. A title is stored
 * alongside each fragment, but no title is reported to the pager.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Android.Views;

namespace TelleLio.AndroidNS.Adapters
{
    public class MainPagerAdapter : FragmentStatePagerAdapter
    {
        private Context context;
        public List<Fragment> mFragmentList    = new List<Fragment>();
        private List<string> mFragmentTitleList = new List<string>();

        public MainPagerAdapter(FragmentManager fm) : base(fm)
        {

        }

        public override int Count => mFragmentList.Count;

        public List<Fragment> GetPages()
        {
            return mFragmentList;
        }

        public int GetPosition(Fragment pPage)
        {
            // Matches by runtime type, so it returns the index of the first fragment of the same
            // class, or -1 when none is registered.
            return mFragmentList.FindIndex(x => x.GetType() == pPage.GetType());
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }

        public void AddFragment(Fragment fragment, string title)
        {
            mFragmentList.Add(fragment);
            mFragmentTitleList.Add(title);
        }

        public override Fragment GetItem(int position)
        {
            return mFragmentList[position];
        }
    }

    public class FragmentPageListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
    {
        private MainPagerAdapter mAdapter;
        private int mCurrentPosition;

        public FragmentPageListener(MainPagerAdapter pAdapter)
        {
            mAdapter = pAdapter;
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageSelected(int position)
        { 
            mCurrentPosition = position;

            // The bounds check skips positions beyond the fragment list. Otherwise the selected
            // fragment has OnResume called on it directly.
            if(mAdapter.mFragmentList != null && mAdapter.mFragmentList.Count > mCurrentPosition)
            {
                mAdapter.mFragmentList[mCurrentPosition].OnResume();
            }
        }
    }
}
