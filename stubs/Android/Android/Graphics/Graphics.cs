// Stand-in of Android's android.graphics drawing types (stubs/Android): Canvas, Paint, Typeface, PorterDuff, filters, Rect; nothing is drawn.
namespace Android.Graphics
{
	public class Canvas : Java.Lang.Object
	{
		readonly Bitmap mBitmap;
		public Canvas() { }
		/// <summary>
		/// Android throws for an immutable bitmap; this stub tracks no mutability and accepts any
		/// bitmap.
		/// </summary>
		public Canvas(Bitmap bitmap) { mBitmap = bitmap; }

		// A bitmap drawn onto a bitmap without an image of its own lends it its encoded image.
		void Take(Bitmap bitmap) { if (mBitmap != null && mBitmap.mEncoded == null && bitmap != null) { mBitmap.mEncoded = bitmap.mEncoded; } }
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) => Take(bitmap);
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) => Take(bitmap);
		public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint) => Take(bitmap);
		public void DrawARGB(int a, int r, int g, int b) { }
		public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
	}

	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
		FilterBitmap = 2,
		Dither = 4,
		UnderlineText = 8,
		StrikeThruText = 16,
		FakeBoldText = 32,
	}

	public class Paint : Java.Lang.Object
	{
		public Paint() { }
		public Paint(PaintFlags flags) { Flags = flags; }
		public PaintFlags Flags { get; set; }
		bool Flag(PaintFlags f) => (Flags & f) != 0;
		void Set(PaintFlags f, bool on) => Flags = on ? Flags | f : Flags & ~f;
		public bool AntiAlias { get => Flag(PaintFlags.AntiAlias); set => Set(PaintFlags.AntiAlias, value); }
		public bool FilterBitmap { get => Flag(PaintFlags.FilterBitmap); set => Set(PaintFlags.FilterBitmap, value); }
		public bool Dither { get => Flag(PaintFlags.Dither); set => Set(PaintFlags.Dither, value); }
		public Color Color { get; set; } = Color.Black;
		public Xfermode Xfermode { get; private set; }
		public ColorFilter ColorFilter { get; private set; }
		public Xfermode SetXfermode(Xfermode xfermode) => Xfermode = xfermode;
		public ColorFilter SetColorFilter(ColorFilter filter) => ColorFilter = filter;
		public Typeface Typeface { get; private set; }
		public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface(string family, TypefaceStyle style) { FamilyName = family; Style = style; }
		public string FamilyName { get; }
		public TypefaceStyle Style { get; }
		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
		/// <summary>
		/// Android loads the font and throws when the asset does not exist; here the asset is never
		/// opened, nothing is checked, and the path itself becomes FamilyName.
		/// </summary>
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface(path, TypefaceStyle.Normal);
		public override string ToString() => FamilyName;
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Darken, Lighten, Multiply, Screen, Add, Overlay }
	}

	public class ColorFilter : Java.Lang.Object
	{
	}

	public class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { Color = color; Mode = mode; }
		public Color Color { get; }
		public PorterDuff.Mode Mode { get; }
	}

	public class Xfermode : Java.Lang.Object
	{
	}

	public class PorterDuffXfermode : Xfermode
	{
		public PorterDuffXfermode(PorterDuff.Mode mode) { Mode = mode; }
		public PorterDuff.Mode Mode { get; }
	}

	/// <summary>The edges shared by Rect (int) and RectF (float).</summary>
	public abstract class RectOf<T> : Java.Lang.Object where T : System.Numerics.INumber<T>
	{
		protected RectOf() { }
		protected RectOf(T left, T top, T right, T bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public T Left { get; set; }
		public T Top { get; set; }
		public T Right { get; set; }
		public T Bottom { get; set; }
		public T Width() => Right - Left;
		public T Height() => Bottom - Top;
	}

	public class Rect : RectOf<int>
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) : base(left, top, right, bottom) { }
	}

	public class RectF : RectOf<float>
	{
		public RectF() { }
		public RectF(float left, float top, float right, float bottom) : base(left, top, right, bottom) { }
	}

	public class Path : Java.Lang.Object
	{
	}
}
