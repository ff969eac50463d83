/*
 * Touch listener that turns a tap on the right-hand icon of BusinessActivity's company text field
 * into a company search.
 */
using System;
using Android.Views;

namespace TelleLio.AndroidNS
{
    public class EditTextDrawableListener : Java.Lang.Object, View.IOnTouchListener
    {
        BusinessActivity _businessActivity;

        public EditTextDrawableListener(BusinessActivity businessActivity)
        {
            _businessActivity = businessActivity;
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // Index 2 is the right drawable, because GetCompoundDrawables returns left, top, right
            // and bottom.
            int DRAWABLE_RIGHT = 2;

            // A touch counts as on the icon when its x is at least the field's right edge minus
            // the icon width.
            if (e.RawX >= (_businessActivity.txtCompany.Right - _businessActivity.txtCompany.GetCompoundDrawables()[DRAWABLE_RIGHT].Bounds.Width()))
            {
                // Touches in the icon area are consumed, and only the finger lifting starts the
                // search, so it runs once per tap.
                if (e.Action == MotionEventActions.Up)
                    _businessActivity.SearchCompanies();
                return true;
            }
            return false;
        }
    }
}
