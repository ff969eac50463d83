/*
 * Lets a user drag a view up and down inside a RelativeLayout by rewriting its top margin. On Down
 * it records the gap between the raw touch Y and the current margin. On Move it sets the margin so
 * that this gap stays fixed: a touch at y=500 on a margin of 300 gives a gap of 200, and a move to
 * y=650 then gives a margin of 450. The horizontal position is never changed, and every event is
 * consumed.
 */
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Content.Res;

namespace TelleLio.AndroidNS.Listeners
{
  public class FloatingListOnTouchListener : Java.Lang.Object, View.IOnTouchListener
  {
    //Keep track of how much move
    int mXDelta;
    int mYDelta;

    //Support for Dragging views on screen
    ViewGroup mParentContainer;
    int mWindowHeight;

    public FloatingListOnTouchListener(ViewGroup pRoot)
      : base()
    {
      mParentContainer = pRoot;
      try
      {
        // If the display metrics can't be read, mWindowHeight stays 0 and Move drags with no lower
        // limit.
        DisplayMetrics displaymetrics = Resources.System.DisplayMetrics;
        mWindowHeight = displaymetrics.HeightPixels;
      }
      catch (System.Exception) { }
    }

    public bool OnTouch(View view, MotionEvent e)
    {
      int x = (int)e.RawX;
      int y = (int)e.RawY;

      switch (e.Action & MotionEventActions.Mask)
      {
        case MotionEventActions.Down:
          {
            RelativeLayout.LayoutParams lParams = (RelativeLayout.LayoutParams)view.LayoutParameters;
            mXDelta = x - lParams.LeftMargin;
            mYDelta = y - lParams.TopMargin;
            break;
          }
        case MotionEventActions.Move:
          {
            RelativeLayout.LayoutParams layoutParams = (RelativeLayout.LayoutParams)view.LayoutParameters;

            // The limit tests the margin from before this move. On a 2000-pixel screen, once the
            // margin reaches 1800 it is pinned to 1750, and after that dragging resumes.
            if (mWindowHeight > 0)
            {
              //Don't let view go off screen, 200 accounts for height of view
              if (layoutParams.TopMargin < mWindowHeight - 200)
              {
                layoutParams.TopMargin = y - mYDelta;
                view.LayoutParameters = layoutParams;
              }
              else
              {
                //set to max height
                layoutParams.TopMargin = mWindowHeight - 250;
                view.LayoutParameters = layoutParams;
              }
            }
            else
            {
              layoutParams.TopMargin = y - mYDelta;
              view.LayoutParameters = layoutParams;
            }

            break;
          }
        case MotionEventActions.Cancel:
          {
            break;
          }
        case MotionEventActions.Outside:
          {
            break;
          }
        case MotionEventActions.PointerDown:
          {
            break;
          }
        case MotionEventActions.PointerUp:
          {
            break;
          }
      }
      mParentContainer.Invalidate();
      return true;
    }
  }
}
