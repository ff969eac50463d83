// Stand-in of Android's android.graphics.drawable (stubs/Android): drawables keep their colour, shape, filter and bounds; nothing is drawn.
namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		public Rect Bounds { get; private set; } = new Rect();
		public ColorFilter ColorFilter { get; private set; }
		public virtual int IntrinsicWidth => -1;
		public virtual int IntrinsicHeight => -1;
		public Color? Tint { get; private set; }
		public virtual Drawable Mutate() => this;
		public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);
		public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
		public void SetTint(int tintColor) => Tint = new Color(tintColor);
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable() { }
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; set; }
	}

	public enum ShapeType
	{
		Rectangle = 0,
		Oval = 1,
		Line = 2,
		Ring = 3,
	}

	public class GradientDrawable : Drawable
	{
		public ShapeType Shape { get; private set; }
		public Color Color { get; private set; }
		public int StrokeWidth { get; private set; }
		public Color StrokeColor { get; private set; }
		public float CornerRadius { get; private set; }
		public void SetShape(ShapeType shape) => Shape = shape;
		public void SetColor(int argb) => Color = new Color(argb);
		public void SetStroke(int width, int color) { StrokeWidth = width; StrokeColor = new Color(color); }
		public void SetCornerRadius(float radius) => CornerRadius = radius;
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
		/// <summary>
		/// The resources are ignored, so there is no density scaling: IntrinsicWidth and
		/// IntrinsicHeight are always the bitmap's pixel size, where Android scales them from the
		/// bitmap's density to the resources' density.
		/// </summary>
		public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
		public override int IntrinsicWidth => Bitmap?.Width ?? -1;
		public override int IntrinsicHeight => Bitmap?.Height ?? -1;
	}

	public class AnimationDrawable : Drawable
	{
		public bool IsRunning { get; private set; }
		public void Start() => IsRunning = true;
		public void Stop() => IsRunning = false;
	}
}

namespace Android.Graphics.Drawables.Shapes
{
	public abstract class Shape : Java.Lang.Object
	{
	}
}
