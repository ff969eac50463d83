/*
 * Draws the image cropped to a circle. OnDraw copies the drawable's bitmap and passes it, with the
 * view width, to getCroppedBmp. That method scales the bitmap, masks it with a circle and returns
 * a square bitmap, which OnDraw draws at the top-left corner.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using System;
using System.ComponentModel;

namespace TelleLio.AndroidNS.Extensions
{
    /// <summary>
    /// Helper to use CircularImageView in Android Studio.
    /// </summary>
    [Register("CircularImageView")]
    [DesignTimeVisible(true)]
    public class CircularImageView : AppCompatImageView
    {
        public CircularImageView(Context context) : base(context)
        {
        }

        public CircularImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CircularImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }
        protected CircularImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            var drawable = Drawable;

            // Nothing is drawn without an image or before the view has a size, since getCroppedBmp
            // would otherwise scale to a zero size.
            if (drawable == null)
            {
                return;
            }
            if (Width == 0 || Height == 0)
            {
                return;
            }

            // The drawable must be a BitmapDrawable for this cast to succeed; its bitmap is copied
            // as mutable ARGB_8888 before cropping. Only Width is passed, so the circle's diameter
            // follows the view width.
            var fullSizeBitmap = ((BitmapDrawable)drawable).Bitmap.Copy(Bitmap.Config.Argb8888, true);
            canvas.DrawBitmap(getCroppedBmp(fullSizeBitmap, Width), 0, 0, null);
        }

        /// <summary>
        /// pRadius is used as the side length of the square output, which is the diameter of the
        /// circle.
        /// </summary>
        private static Bitmap getCroppedBmp(Bitmap pBmp, int pRadius)
        {
            Bitmap sbmp;

            if (pBmp.Width != pRadius || pBmp.Height != pRadius)
            {
                float smallest = Math.Min(pBmp.Width, pBmp.Height);
                // The shorter side is scaled to pRadius: a 400x200 bitmap with pRadius 100 gives
                // factor 2 and a 200x100 scaled bitmap.
                float factor = smallest / pRadius;
                sbmp = Bitmap.CreateScaledBitmap(pBmp, (int)(pBmp.Width / factor), (int)(pBmp.Height / factor), false);
            }
            else
            {
                sbmp = pBmp;
            }

            Bitmap output = Bitmap.CreateBitmap(pRadius, pRadius, Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(output);

            Paint paint = new Paint();
            Rect rect = new Rect(0, 0, pRadius, pRadius);

            paint.AntiAlias = true;
            paint.FilterBitmap = true;
            paint.Dither = true;
            canvas.DrawARGB(0, 0, 0, 0);
            paint.Color = Android.Graphics.Color.ParseColor("#BAB399");
            // Integer halving plus small offsets: for pRadius 100 the circle is centred at 50.7
            // with radius 50.1. Only the circle's opacity matters, because SrcIn then keeps bitmap
            // pixels only where the circle was painted.
            canvas.DrawCircle(pRadius / 2 + 0.7f, pRadius / 2 + 0.7f, pRadius / 2 + 0.1f, paint);
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            // Source and destination are the same rect, so the top-left pRadius square of the
            // scaled bitmap is used; in the 200x100 example the right half is cut off.
            canvas.DrawBitmap(sbmp, rect, rect, paint);
            return output;
        }
    }
}
