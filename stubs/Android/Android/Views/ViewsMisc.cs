// Stand-in of android.view helpers (stubs/Android): Window, WindowManager, menus, input events, ViewTreeObserver, property animator, input methods.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		Left = 3,
		Right = 5,
		Top = 48,
		Bottom = 80,
		CenterHorizontal = 1,
		CenterVertical = 16,
		Center = 17,
		FillHorizontal = 7,
		FillVertical = 112,
		Fill = 119,
		Start = 8388611,
		End = 8388613,
	}

	[Flags]
	public enum SoftInput
	{
		StateUnspecified = 0,
		StateUnchanged = 1,
		StateHidden = 2,
		StateAlwaysHidden = 3,
		StateVisible = 4,
		StateAlwaysVisible = 5,
		AdjustUnspecified = 0,
		AdjustResize = 16,
		AdjustPan = 32,
		AdjustNothing = 48,
	}

	[Flags]
	public enum WindowManagerFlags
	{
		DimBehind = 2,
		NotFocusable = 8,
		NotTouchModal = 32,
		KeepScreenOn = 128,
		Fullscreen = 1024,
		Secure = 8192,
		TranslucentStatus = 67108864,
		DrawsSystemBarBackgrounds = int.MinValue,
	}

	[Flags]
	public enum StatusBarVisibility
	{
		Visible = 0,
		Hidden = 1,
	}

	[Flags]
	public enum SystemUiFlags
	{
		Visible = 0,
		LightStatusBar = 8192,
	}

	public enum LayoutDirection
	{
		Ltr = 0,
		Rtl = 1,
		Inherit = 2,
		Locale = 3,
	}

	public enum WindowFeatures
	{
		NoTitle = 1,
		ActionBar = 8,
	}

	[Flags]
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		Outside = 4,
		PointerDown = 5,
		PointerUp = 6,
		Mask = 255,
	}

	public enum Keycode
	{
		Unknown = 0,
		Back = 4,
		Enter = 66,
		Del = 67,
		Menu = 82,
		Search = 84,
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
	}

	public enum ShowAsAction
	{
		Never = 0,
		IfRoom = 1,
		Always = 2,
	}

	public class MotionEvent : Java.Lang.Object
	{
		public MotionEvent(MotionEventActions action, float x, float y) { Action = action; ActionMasked = action; mX = x; mY = y; }
		readonly float mX, mY;
		public MotionEventActions Action { get; }
		public MotionEventActions ActionMasked { get; }
		public float RawX => mX;
		public float RawY => mY;
		public float GetX() => mX;
		public float GetY() => mY;
		public int PointerCount => 1;
		public long EventTime { get; } = Environment.TickCount64;
		/// <summary>
		/// downTime, eventTime and metaState are ignored, so EventTime is the clock at creation,
		/// not the time passed in as on Android.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);
		public void Recycle() { }
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public interface IMenuItem : IJavaObject
	{
		int ItemId { get; }
		string TitleFormatted { get; }
		bool IsVisible { get; }
		IMenuItem SetVisible(bool visible);
		IMenuItem SetTitle(string title);
		IMenuItem SetIcon(int iconRes);
		IMenuItem SetShowAsAction(ShowAsAction actionEnum);
	}

	public interface IMenu : IJavaObject
	{
		int Size();
		IMenuItem GetItem(int index);
		IMenuItem FindItem(int id);
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem Add(string title);
		void Clear();
	}

	internal sealed class MenuImpl : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItemImpl> Items = new();
		public int Size() => Items.Count;
		public IMenuItem GetItem(int index) => Items[index];
		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
		/// <summary>
		/// groupId and order are ignored and items keep insertion order; Android sorts items by
		/// order.
		/// </summary>
		public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new MenuItemImpl(itemId, title); Items.Add(i); return i; }
		public IMenuItem Add(string title) => Add(0, 0, 0, title);
		public void Clear() => Items.Clear();
	}

	internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
	{
		public MenuItemImpl(int id, string title) { ItemId = id; TitleFormatted = title; }
		public int ItemId { get; }
		public string TitleFormatted { get; private set; }
		public bool IsVisible { get; private set; } = true;
		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
		public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
		public IMenuItem SetIcon(int iconRes) => this;
		public IMenuItem SetShowAsAction(ShowAsAction actionEnum) => this;
	}

	public class MenuInflater : Java.Lang.Object
	{
		/// <summary>
		/// Inflates nothing, so the menu stays as it was; Android adds the items from the menu
		/// resource.
		/// </summary>
		public void Inflate(int menuRes, IMenu menu) { }
	}

	public partial class Window : Java.Lang.Object
	{
		internal Window(Context context) { Context = context; }
		public Context Context { get; }
		public View DecorView => (Context as Android.App.Activity)?.mDecor;
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public Android.Graphics.Color StatusBarColor { get; set; }
		public Android.Graphics.Color NavigationBarColor { get; set; }
		public void SetBackgroundDrawable(Drawable drawable) { }
		public void SetBackgroundDrawableResource(int resId) { }
		public void SetSoftInputMode(SoftInput mode) { }
		/// <summary>
		/// The flag methods change nothing, Attributes.Flags included; Android's Window updates its
		/// attributes' flags.
		/// </summary>
		public void AddFlags(WindowManagerFlags flags) { }
		public void ClearFlags(WindowManagerFlags flags) { }
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
		public void SetLayout(int width, int height) { }
		public void SetGravity(GravityFlags gravity) { }
		public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
		public bool RequestFeature(WindowFeatures featureId) => true;
		public View CurrentFocus => HostCore.FocusedView;
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
		public GravityFlags Gravity { get; set; }
		public float DimAmount { get; set; }
		public WindowManagerFlags Flags { get; set; }
		public SoftInput SoftInputMode { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
	}

	public interface IWindowManager : IViewManager
	{
		Display DefaultDisplay { get; }
	}

	internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		internal static readonly WindowManagerImpl Instance = new();
		public Display DefaultDisplay { get; } = new Display();
		public void AddView(View view, ViewGroup.LayoutParams @params) { }
		public void RemoveView(View view) { }
		public void UpdateViewLayout(View view, ViewGroup.LayoutParams @params) { }
	}

	public class Display : Java.Lang.Object
	{
		public int Width => Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels;
		public int Height => Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels;
		public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
		{
			var m = Android.Content.Res.Resources.System.DisplayMetrics;
			outMetrics.WidthPixels = m.WidthPixels; outMetrics.HeightPixels = m.HeightPixels; outMetrics.Density = m.Density; outMetrics.ScaledDensity = m.ScaledDensity;
		}
		/// <summary>
		/// Same as GetMetrics here; Android's real metrics can be larger, as they include the areas
		/// the system decorations take.
		/// </summary>
		public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics) => GetMetrics(outMetrics);
	}

	public partial class SurfaceView : View
	{
		public SurfaceView(Context context) : base(context) { }
		public SurfaceView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
	}

	public sealed class ViewTreeObserver : Java.Lang.Object
	{
		readonly List<IOnGlobalLayoutListener> mLayout = new();
		public bool IsAlive => true;
		public event EventHandler GlobalLayout;
		/// <summary>
		/// Each listener is also posted one call at once, with no layout having run; Android only
		/// calls it after layout passes.
		/// </summary>
		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { mLayout.Add(listener); HostCore.Post(() => listener.OnGlobalLayout(), 0); }
		public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim) => mLayout.Remove(victim);
		public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener victim) => mLayout.Remove(victim);
		internal void Dispatch() { foreach (var l in mLayout.ToList()) { l.OnGlobalLayout(); } GlobalLayout?.Invoke(this, EventArgs.Empty); }

		public interface IOnGlobalLayoutListener : IJavaObject
		{
			void OnGlobalLayout();
		}
	}

	public sealed class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View mView;
		readonly List<Action> mSet = new();
		Action mEnd;
		/// <summary>
		/// The queued values are set in one posted step, with no animation; duration and delay are
		/// ignored, Start does nothing and Cancel cannot stop the run, unlike Android, which
		/// animates over time and can be cancelled.
		/// </summary>
		internal ViewPropertyAnimator(View view) { mView = view; HostCore.Post(Run, 0); }
		void Run() { foreach (var a in mSet) { a(); } mEnd?.Invoke(); }
		public ViewPropertyAnimator Alpha(float value) { mSet.Add(() => mView.Alpha = value); return this; }
		public ViewPropertyAnimator TranslationX(float value) { mSet.Add(() => mView.TranslationX = value); return this; }
		public ViewPropertyAnimator TranslationY(float value) { mSet.Add(() => mView.TranslationY = value); return this; }
		public ViewPropertyAnimator ScaleX(float value) { mSet.Add(() => mView.ScaleX = value); return this; }
		public ViewPropertyAnimator ScaleY(float value) { mSet.Add(() => mView.ScaleY = value); return this; }
		public ViewPropertyAnimator Rotation(float value) { mSet.Add(() => mView.Rotation = value); return this; }
		public ViewPropertyAnimator SetDuration(long duration) => this;
		public ViewPropertyAnimator SetStartDelay(long delay) => this;
		public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { mEnd = runnable.Run; return this; }
		public ViewPropertyAnimator WithEndAction(Action action) { mEnd = action; return this; }
		public void Start() { }
		public void Cancel() { }
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction
	{
		ImeNull = 0,
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6,
		Previous = 7,
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2,
	}

	[Flags]
	public enum ShowFlags
	{
		None = 0,
		Implicit = 1,
		Forced = 2,
	}

	public sealed class InputMethodManager : Java.Lang.Object
	{
		internal static readonly InputMethodManager Instance = new();
		public bool IsActive => true;
		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
		public bool ShowSoftInput(View view, ShowFlags flags) => true;
		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
	}

	public class EditorInfo : Java.Lang.Object
	{
		public ImeAction ImeOptions { get; set; }
	}
}
