// Stand-in of Universal Image Loader (stubs/Android): shows the image of a local file (or the placeholder) in the view; loads nothing from the network.
using Android.Graphics;
using Android.Widget;

namespace Com.Nostra13.Universalimageloader.Core
{
	public class DisplayImageOptions
	{
		public int EmptyUriImage { get; private set; }

		public class Builder
		{
			readonly DisplayImageOptions mOptions = new DisplayImageOptions();
			public Builder ShowImageOnLoading(int pResId) { return this; }
			public Builder ShowImageForEmptyUri(int pResId) { mOptions.EmptyUriImage = pResId; return this; }
			public Builder ShowImageOnFail(int pResId) { return this; }
			public Builder CacheInMemory(bool pCache) { return this; }
			public Builder CacheOnDisk(bool pCache) { return this; }
			public Builder ConsiderExifParams(bool pConsider) { return this; }
			public Builder BitmapConfig(Bitmap.Config pConfig) { return this; }
			public DisplayImageOptions Build() { return mOptions; }
		}
	}

	public class ImageLoader
	{
		public static ImageLoader Instance { get; } = new ImageLoader();

		/// <summary>
		/// Unlike Universal Image Loader, reads only local files, synchronously, and shows
		/// EmptyUriImage for every other URI.
		/// </summary>
		public void DisplayImage(string pUri, ImageView pView, DisplayImageOptions pOptions)
		{
			var path = pUri != null && pUri.StartsWith("file://") ? pUri.Substring(7) : pUri;
			if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
			{
				pView.SetImageBitmap(BitmapFactory.DecodeFile(path));
			}
			else
			{
				pView.SetImageResource(pOptions.EmptyUriImage);
			}
		}
	}
}
