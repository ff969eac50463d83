using System;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Content;
using AUri = Android.Net.Uri;
using System.Drawing;
using TelleLio.AndroidNS;

namespace TelleLio.AndroidNS.Helpers {
	public class ImageHelper
	{	
		public static Bitmap convert(string base64Str)
		{
			byte[] decodedBytes = Base64.Decode (base64Str, Base64Flags.Default);
			return BitmapFactory.DecodeByteArray(decodedBytes, 0, decodedBytes.Length);
		}
		public static Drawable convertToDrawable(string base64Str)
		{
			byte[] decodedBytes = Base64.Decode (base64Str, Base64Flags.Default);
			return new BitmapDrawable(BitmapFactory.DecodeByteArray(decodedBytes, 0, decodedBytes.Length));
		}
		/// <summary>
		/// JPEG at quality 100; transparency in the bitmap is not kept.
		/// </summary>
		public static string convert(Bitmap bitmap)
		{
			string base64Str = "";
			using (MemoryStream stream = new MemoryStream())
			{
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);

				base64Str = Base64.EncodeToString(stream.ToArray(), Base64Flags.Default);
			}

			return base64Str;
		}

		public static string GetDrawableBase64(int drawableId, Context c)
		{
            using (Bitmap temp_bmp = BitmapFactory.DecodeResource(c.Resources, drawableId))
			{
				return convert (temp_bmp);
			}
        }

        /// <summary>
        /// The source bitmap is recycled, so callers must not use it afterwards.
        /// </summary>
        public static Bitmap ScaleDownBitmap (Bitmap bitmap, int reqWidth, int reqHeight)
		{
			Bitmap bm = Bitmap.CreateScaledBitmap (bitmap, reqWidth, reqHeight, true);
			if (!bm.Equals (bitmap))
				bitmap.Recycle ();
			return bm;
		}

        /// <summary>
        /// Note the argument order: height comes before width.
        /// </summary>
        public static Bitmap scaleCenterCrop(Bitmap source, int newHeight, int newWidth) {
            int sourceWidth = source.Width;
            int sourceHeight = source.Height;

            // Compute the scaling factors to fit the new height and width, respectively.
            // To cover the final image, the final scaling will be the bigger 
            // of these two.
            float xScale = (float) newWidth / sourceWidth;
            float yScale = (float) newHeight / sourceHeight;
            // The larger scale makes the image cover the target, cropping the overflow. Example:
            // 200x100 into 100x100 gives scales 0.5 and 1, scale 1, scaled 200x100, left -50, so
            // 50 px is cut from each side.
            float scale = Math.Max(xScale, yScale);

            // Now get the size of the source bitmap when scaled
            float scaledWidth = scale * sourceWidth;
            float scaledHeight = scale * sourceHeight;

            // Let's find out the upper left coordinates if the scaled bitmap
            // should be centered in the new size give by the parameters
            float left = (newWidth - scaledWidth) / 2;
            float top = (newHeight - scaledHeight) / 2;

            // The target rectangle for the new, scaled version of the source bitmap will now
            // be
            RectF targetRect = new RectF(left, top, left + scaledWidth, top + scaledHeight);

            // Finally, we create a new bitmap of the specified size and draw our new,
            // scaled bitmap onto it.
            Bitmap dest = Bitmap.CreateBitmap(newWidth, newHeight, source.GetConfig());
            Canvas canvas = new Canvas(dest);
            canvas.DrawBitmap(source, null, targetRect, null);

            return dest;
        }
    }
}
