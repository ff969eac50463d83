/*
 * List view that measures its height as if almost unbounded, so it grows to fit all its rows
 * instead of scrolling them.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using Java.Lang;

namespace TelleLio.AndroidNS
{
    public class WrappableListView : ListView
    {
        public WrappableListView(Context context) : base(context)
        {
        }

        public WrappableListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WrappableListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Shifting right by two keeps the size within the bits a measure spec leaves beside
            // its two mode bits. AtMost then lets the list take any height up to that size, while
            // the width spec passes through unchanged.
            int expandSpec = MeasureSpec.MakeMeasureSpec(System.Int32.MaxValue >> 2, Android.Views.MeasureSpecMode.AtMost);
            base.OnMeasure(widthMeasureSpec, expandSpec);
        }
    }
}
