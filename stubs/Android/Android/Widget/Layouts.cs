// Stand-in of android.widget layouts and simple views (stubs/Android): LinearLayout, RelativeLayout, FrameLayout, ScrollView, ImageView, ProgressBar...
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public enum LayoutRules
	{
		LeftOf = 0,
		RightOf = 1,
		Above = 2,
		Below = 3,
		AlignBaseline = 4,
		AlignLeft = 5,
		AlignTop = 6,
		AlignRight = 7,
		AlignBottom = 8,
		AlignParentLeft = 9,
		AlignParentTop = 10,
		AlignParentRight = 11,
		AlignParentBottom = 12,
		CenterInParent = 13,
		CenterHorizontal = 14,
		CenterVertical = 15,
		StartOf = 16,
		EndOf = 17,
		AlignParentStart = 20,
		AlignParentEnd = 21,
	}

	public partial class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public Drawable ForegroundDrawable { get; set; }

		public new partial class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public GravityFlags Gravity { get; set; }
		}
	}

	public partial class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public Orientation Orientation { get; set; }
		public float WeightSum { get; set; }
		public void SetGravity(GravityFlags gravity) => Gravity = gravity;
		public GravityFlags Gravity { get; set; }
		/// <summary>
		/// These change nothing, Gravity included; Android updates the horizontal or vertical part
		/// of the gravity.
		/// </summary>
		public void SetHorizontalGravity(GravityFlags gravity) { }
		public void SetVerticalGravity(GravityFlags gravity) { }
		public bool BaselineAligned { get; set; }

		public new partial class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
			public LayoutParams(ViewGroup.LayoutParams p) : base(p) { }
			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; }
		}
	}

	public partial class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		/// <summary>
		/// Ignored; Android's RelativeLayout stores it and positions children by it.
		/// </summary>
		public void SetGravity(GravityFlags gravity) { }

		public new partial class LayoutParams : MarginLayoutParams
		{
			readonly Dictionary<LayoutRules, int> mRules = new();
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public void AddRule(LayoutRules verb) => mRules[verb] = -1;
			public void AddRule(LayoutRules verb, int subject) => mRules[verb] = subject;
			public void RemoveRule(LayoutRules verb) => mRules.Remove(verb);
			public int[] GetRules() => Enumerable.Range(0, 22).Select(i => mRules.GetValueOrDefault((LayoutRules)i)).ToArray();
		}
	}

	public partial class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public bool FillViewport { get; set; }
		public bool SmoothScrollingEnabled { get; set; }
		/// <summary>
		/// Scrolls nothing and always gives true; Android scrolls to the top or bottom.
		/// </summary>
		public bool FullScroll(FocusSearchDirection direction) => true;
		/// <summary>
		/// Jumps to the position at once instead of animating as Android does, then reports the
		/// change with the old offsets.
		/// </summary>
		public void SmoothScrollTo(int x, int y) { var ox = ScrollX; var oy = ScrollY; ScrollTo(x, y); RaiseScrollChange(x, y, ox, oy); }
		public void SmoothScrollBy(int dx, int dy) => SmoothScrollTo(ScrollX + dx, ScrollY + dy);
	}

	public enum FocusSearchDirection
	{
		Backward = 1,
		Forward = 2,
		Left = 17,
		Up = 33,
		Right = 66,
		Down = 130,
	}

	public partial class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context) { }
		public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		/// <summary>
		/// Jumps at once; Android animates the scroll.
		/// </summary>
		public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
		public bool FullScroll(FocusSearchDirection direction) => true;
	}

	public partial class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public Drawable Drawable { get; private set; }
		internal Bitmap ImageBitmap { get; private set; }
		public bool AdjustViewBounds { get; set; }
		public Android.Content.Res.ColorStateList ImageTintList { get; set; }
		public ColorFilter ColorFilter { get; private set; }
		public ScaleType GetScaleType() => mScaleType;
		ScaleType mScaleType = ScaleType.FitCenter;
		public virtual void SetImageDrawable(Drawable drawable) { Drawable = drawable; ImageBitmap = null; }
		public virtual void SetImageBitmap(Bitmap bm) { ImageBitmap = bm; Drawable = null; }
		public virtual void SetImageResource(int resId) => Drawable = Resources.GetDrawable(resId, null);
		/// <summary>
		/// Loads nothing and leaves the image as it was; Android shows the image at the URI.
		/// </summary>
		public virtual void SetImageURI(Android.Net.Uri uri) { }
		public void SetScaleType(ScaleType scaleType) => mScaleType = scaleType;
		public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
		/// <summary>
		/// These two overloads are ignored and leave ColorFilter unchanged; Android applies a color
		/// filter built from the color (and mode).
		/// </summary>
		public void SetColorFilter(Color color) { }
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
		public void ClearColorFilter() => ColorFilter = null;
		public void SetMaxHeight(int maxHeight) { }
		public void SetMaxWidth(int maxWidth) { }
		public int ImageAlpha { get; set; } = 255;

		public sealed class ScaleType : Java.Lang.Object
		{
			ScaleType(string name) { Name = name; }
			public string Name { get; }
			public static ScaleType Center { get; } = new("CENTER");
			public static ScaleType CenterCrop { get; } = new("CENTER_CROP");
			public static ScaleType CenterInside { get; } = new("CENTER_INSIDE");
			public static ScaleType FitCenter { get; } = new("FIT_CENTER");
			public static ScaleType FitEnd { get; } = new("FIT_END");
			public static ScaleType FitStart { get; } = new("FIT_START");
			public static ScaleType FitXy { get; } = new("FIT_XY");
			public static ScaleType Matrix { get; } = new("MATRIX");
			public override string ToString() => Name;
		}
	}

	public partial class ImageButton : ImageView
	{
		public ImageButton(Context context) : this(context, null) { }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
		protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
	}

	public partial class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		/// <summary>
		/// Progress is not clamped to Min and Max here; Android keeps it in that range. SetProgress
		/// also ignores animate.
		/// </summary>
		public virtual int Progress { get; set; }
		public int Max { get; set; } = 100;
		public int Min { get; set; }
		public int SecondaryProgress { get; set; }
		public bool Indeterminate { get; set; }
		public Drawable ProgressDrawable { get; set; }
		public Drawable IndeterminateDrawable { get; set; }
		public Android.Content.Res.ColorStateList ProgressTintList { get; set; }
		public Android.Content.Res.ColorStateList IndeterminateTintList { get; set; }
		public void SetProgress(int progress, bool animate) => Progress = progress;
		public void IncrementProgressBy(int diff) => Progress += diff;
	}

	public abstract partial class AbsSeekBar : ProgressBar
	{
		protected AbsSeekBar(Context context) : base(context) { }
		protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Drawable Thumb { get; set; }
	}

	public partial class SeekBar : AbsSeekBar
	{
		public SeekBar(Context context) : base(context) { }
		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
		/// <summary>
		/// The event fires on every set, even with the same value, and always with fromUser true;
		/// Android calls back only on a change and passes false when code set it.
		/// </summary>
		public override int Progress { get => base.Progress; set { base.Progress = value; ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, value, true)); } }

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
			public SeekBar SeekBar { get; }
			public int Progress { get; }
			public bool FromUser { get; }
		}
	}

	public partial class RatingBar : AbsSeekBar
	{
		public RatingBar(Context context) : base(context) { }
		public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		float mRating;
		public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;
		/// <summary>
		/// Like SeekBar here: fires on every set with fromUser true, and the rating is not limited
		/// to NumStars or rounded to StepSize as on Android.
		/// </summary>
		public float Rating { get => mRating; set { mRating = value; RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, value, true)); } }
		public int NumStars { get; set; } = 5;
		public float StepSize { get; set; } = 0.5f;
		public bool IsIndicator { get; set; }

		public class RatingBarChangeEventArgs : EventArgs
		{
			public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser) { RatingBar = ratingBar; Rating = rating; FromUser = fromUser; }
			public RatingBar RatingBar { get; }
			public float Rating { get; }
			public bool FromUser { get; }
		}
	}

}

namespace Android.Widget
{
	public partial class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : this(context, null) { }
		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
		protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		bool mBusy;
		public int CheckedRadioButtonId { get; private set; } = -1;
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public void Check(int id) { if (FindViewById(id) is RadioButton rb) { rb.Checked = true; } }
		public void ClearCheck() { foreach (var rb in mChildren.OfType<RadioButton>()) { rb.Checked = false; } CheckedRadioButtonId = -1; }

		internal void ChildChecked(CompoundButton button)
		{
			if (mBusy || !button.Checked) { return; }
			mBusy = true;
			foreach (var rb in mChildren.OfType<RadioButton>().Where(r => r != button)) { rb.Checked = false; }
			mBusy = false;
			CheckedRadioButtonId = button.Id;
			CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
			public int CheckedId { get; }
		}
	}
}
