/*
 * List view that consumes every move touch event before normal dispatch, so drags neither scroll
 * it nor reach its children, while other actions are handled as usual.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Android.Util;

namespace TelleLio.AndroidNS.Subclasses
{
    public class CustomListView : ListView
    {
        public CustomListView(Context context) : base(context)
        {

        }

        public CustomListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Move)
                return true;
            
            return base.DispatchTouchEvent(e);
        }
    }
}
