/*
 * Highlights a view with a tinted background. The highlight is removed after three seconds unless
 * it is asked to stay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.Views;

namespace TelleLio.AndroidNS
{
    public static class ViewExtensions
    {
        public static void ShowSelectedView(this View pView, bool pKeepSelectedView = false)
        {
            // Mutate gives this drawable its own state, so the SrcIn tint with the theme's
            // PrimaryColor does not change other drawables loaded from the same resource.
            Android.Graphics.Drawables.Drawable background = pView.Context.GetDrawable(Resource.Drawable.highlightnoborderedit).Mutate();
            background.SetColorFilter(BookItApp.Theme.PrimaryColor, Android.Graphics.PorterDuff.Mode.SrcIn);

            pView.Background = background;

            if (pKeepSelectedView == false)
            {
                // Waits on a thread-pool thread and posts the reset to the UI thread. This
                // requires the view's Context to be an Activity. The background is set to null,
                // not restored to the earlier one.
                ThreadPool.QueueUserWorkItem(async delegate
                {
                    await Task.Delay(3000);
                    ((Android.App.Activity)pView.Context).RunOnUiThread(() =>
                    {
                        pView.Background = null;
                    });
                });
            }
        }

        public static void RemoveSelectedView(this View pView)
        {
            pView.Background = null;
        }
        
    }
}
