// Stand-in of Android's android.media (stubs/Android): no video decoding, so no thumbnail can be made.
namespace Android.Media
{
	public static class ThumbnailUtils
	{
		// Android answers null when the video cannot be decoded; this host decodes no video.
		public static Android.Graphics.Bitmap CreateVideoThumbnail(string filePath, Android.Provider.ThumbnailKind kind) => null;
	}
}

namespace Android.Provider
{
	public enum ThumbnailKind
	{
		MiniKind = 1,
		FullScreenKind = 2,
		MicroKind = 3,
	}
}
