/*
 * A ViewPager whose touch swiping stays off until SetPagingEnabled(true), so pages change only
 * through code such as SetCurrentItem.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace TelleLio.AndroidNS
{
    public class NonSwipeableViewPager : ViewPager
    {
        public NonSwipeableViewPager(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        /// <summary>
        /// False by default on both constructors, so swiping is disabled until it is enabled
        /// explicitly.
        /// </summary>
        private bool Enabled;

        public NonSwipeableViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Enabled = false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            return Enabled && base.OnTouchEvent(e);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return Enabled && base.OnInterceptTouchEvent(ev);
        }

        public void SetPagingEnabled(bool enabled)
        {
            this.Enabled = enabled;
        }
    }
}
