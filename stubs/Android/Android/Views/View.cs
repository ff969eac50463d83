// Stand-in of android.view.View (stubs/Android): a node of the in-memory view tree with the properties and events the app uses.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public enum TextAlignment
	{
		Inherit = 0,
		Gravity = 1,
		TextStart = 2,
		TextEnd = 3,
		Center = 4,
		ViewStart = 5,
		ViewEnd = 6,
	}

	public enum LayerType
	{
		None = 0,
		Software = 1,
		Hardware = 2,
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 1073741824,
		AtMost = -2147483648,
	}

	public interface IViewParent : Android.Runtime.IJavaObject
	{
		IViewParent Parent { get; }
		void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
		void RequestLayout();
	}

	public partial class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
		protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; internal set; }
		public virtual int Id { get; set; } = -1;
		static int sLastGeneratedId;
		public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref sLastGeneratedId);
		public Java.Lang.Object Tag { get; set; }
		readonly Dictionary<int, Java.Lang.Object> mKeyedTags = new();
		public Java.Lang.Object GetTag(int key) => mKeyedTags.GetValueOrDefault(key);
		public void SetTag(int key, Java.Lang.Object tag) => mKeyedTags[key] = tag;
		public virtual ViewStates Visibility { get; set; }
		bool mEnabled = true;
		public virtual bool Enabled { get => mEnabled; set => mEnabled = value; }
		public virtual bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public virtual bool Selected { get; set; }
		public bool Activated { get; set; }
		public bool Pressed { get; set; }
		public float Alpha { get; set; } = 1;
		public float Elevation { get; set; }
		public float TranslationX { get; set; }
		public float TranslationY { get; set; }
		public float ScaleX { get; set; } = 1;
		public float ScaleY { get; set; } = 1;
		public float Rotation { get; set; }
		public float X { get; set; }
		public float Y { get; set; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
		/// <summary>
		/// Taken from LayoutParameters, not from a layout pass, so wrap_content, match_parent and
		/// unset params all give 0, unlike Android, which returns Right minus Left.
		/// </summary>
		public int Width => LayoutParameters?.Width > 0 ? LayoutParameters.Width : 0;
		public int Height => LayoutParameters?.Height > 0 ? LayoutParameters.Height : 0;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public int PaddingStart => PaddingLeft;
		public int PaddingEnd => PaddingRight;
		public int ScrollX { get; set; }
		public int ScrollY { get; set; }
		public bool ClipToOutline { get; set; }
		public bool NestedScrollingEnabled { get; set; }
		public bool VerticalScrollBarEnabled { get; set; } = true;
		public bool HorizontalScrollBarEnabled { get; set; } = true;
		public bool ClipToPadding { get; set; }
		public int MinimumHeight { get; private set; }
		public int MinimumWidth { get; private set; }
		public TextAlignment TextAlignment { get; set; }
		public LayoutDirection LayoutDirection { get; set; }
		public string ContentDescription { get; set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }
		public bool KeepScreenOn { get; set; }
		public Drawable Foreground { get; set; }
		public virtual Drawable Background { get; set; }
		public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
		public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.Content.Res.Resources.System;
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public IViewParent Parent { get; internal set; }
		public View RootView { get { View v = this; while (v.Parent is View p) { v = p; } return v; } }
		/// <summary>
		/// Checks visibility up the parent chain only; Android also returns false when the view is
		/// not attached to a window.
		/// </summary>
		public bool IsShown { get { for (View v = this; v != null; v = v.Parent as View) { if (v.Visibility != ViewStates.Visible) { return false; } } return true; } }
		public bool IsAttachedToWindow => RootView is Android.Host.WindowRoot;
		/// <summary>
		/// A new Binder on each call, even when the view is not attached, where Android returns
		/// null for a detached view.
		/// </summary>
		public Android.OS.IBinder WindowToken => new Android.OS.Binder();
		public Android.OS.Handler Handler => new Android.OS.Handler(Android.OS.Looper.MainLooper);
		public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
		public bool HasFocus => IsFocused;
		public bool IsFocused => Android.Host.HostCore.FocusedView == this;

		public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
		public void SetPaddingRelative(int start, int top, int end, int bottom) => SetPadding(start, top, end, bottom);
		public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
		public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;
		public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public virtual void SetBackgroundResource(int resid) => Background = Resources.GetDrawable(resid, null);
		public void SetBackgroundDrawable(Drawable background) => Background = background;
		public void SetLayerType(LayerType layerType, Paint paint) { }
		public void SetX(float x) => X = x;
		public void SetY(float y) => Y = y;
		/// <summary>
		/// Always writes 0, 0 in this stub, unlike Android, which reports the view's real position.
		/// </summary>
		public void GetLocationOnScreen(int[] location) { location[0] = 0; location[1] = 0; }
		public void GetLocationInWindow(int[] location) { location[0] = 0; location[1] = 0; }

		public virtual void Invalidate() { }
		public void PostInvalidate() { }
		public virtual void RequestLayout() { }
		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }
		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		protected virtual void OnDraw(Canvas canvas) { }
		public virtual void Draw(Canvas canvas) => OnDraw(canvas);
		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }
		internal void Attached(bool attached) { if (attached) { OnAttachedToWindow(); } else { OnDetachedFromWindow(); } }
		public virtual bool OnTouchEvent(MotionEvent e) => false;
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (mTouchListener != null && mTouchListener.OnTouch(this, e)) { return true; }
			if (Touch != null) { var a = new TouchEventArgs(true, e); Touch(this, a); if (a.Handled) { return true; } }
			return OnTouchEvent(e);
		}

		public void BringToFront() { }
		public void Layout(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; OnLayout(true, l, t, r, b); }
		public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);
		public void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }
		public void ScrollBy(int x, int y) { ScrollX += x; ScrollY += y; }
		public void StartAnimation(Android.Views.Animations.Animation animation) => Android.Host.HostCore.RunAnimation(this, animation);
		public void ClearAnimation() { }
		/// <summary>
		/// Always null here, even after StartAnimation, whereas Android returns the animation that
		/// was started.
		/// </summary>
		public Android.Views.Animations.Animation Animation => null;
		public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
		/// <summary>
		/// Always takes focus and returns true, while Android returns false for a view that is not
		/// focusable, is hidden or is disabled.
		/// </summary>
		public bool RequestFocus() { Android.Host.HostCore.FocusedView = this; OnFocusChanged(true); return true; }
		public void ClearFocus() { if (IsFocused) { Android.Host.HostCore.FocusedView = null; OnFocusChanged(false); } }
		internal virtual void OnFocusChanged(bool hasFocus)
		{
			mFocusListener?.OnFocusChange(this, hasFocus);
			FocusChange?.Invoke(this, new FocusChangeEventArgs(true, hasFocus));
		}

		public bool Post(Action action) { Android.Host.HostCore.Post(action, 0); return true; }
		public bool Post(Java.Lang.IRunnable action) => Post(action.Run);
		public bool PostDelayed(Action action, long delayMillis) { Android.Host.HostCore.Post(action, delayMillis); return true; }
		public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) => PostDelayed(action.Run, delayMillis);
		/// <summary>
		/// Returns true without removing anything, so an action already posted still runs, whereas
		/// Android removes the pending callback.
		/// </summary>
		public bool RemoveCallbacks(Action action) => true;

		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
		public View FindViewById(int id) => id == -1 ? null : FindViewTraversal(id);
		internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
		public View FindViewWithTag(Java.Lang.Object tag) => Find(v => Equals(v.Tag, tag));
		internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;

		IOnClickListener mClickListener;
		IOnTouchListener mTouchListener;
		IOnFocusChangeListener mFocusListener;
		IOnLongClickListener mLongClickListener;
		EventHandler mClick;
		public event EventHandler Click { add { mClick += value; Clickable = true; } remove { mClick -= value; } }
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<ScrollChangeEventArgs> ScrollChange;
		public event EventHandler<KeyEventArgs> KeyPress;
		public void SetOnClickListener(IOnClickListener l) { mClickListener = l; Clickable = true; }
		public void SetOnLongClickListener(IOnLongClickListener l) => mLongClickListener = l;
		public void SetOnTouchListener(IOnTouchListener l) => mTouchListener = l;
		public void SetOnFocusChangeListener(IOnFocusChangeListener l) => mFocusListener = l;
		public bool HasOnClickListeners => mClickListener != null || mClick != null;
		internal bool IsTappable => HasOnClickListeners || Clickable;

		public virtual bool PerformClick()
		{
			// Android's performClick does not check Enabled and calls the listener anyway; this
			// stub returns false for a disabled view without raising Click or calling the
			// listener.
			if (!Enabled) { return false; }
			bool handled = OnClickInternal();
			if (mClickListener != null) { mClickListener.OnClick(this); handled = true; }
			if (mClick != null) { mClick(this, EventArgs.Empty); handled = true; }
			return handled;
		}

		internal virtual bool OnClickInternal() => false;
		public bool CallOnClick() => PerformClick();

		public bool PerformLongClick()
		{
			if (mLongClickListener != null) { return mLongClickListener.OnLongClick(this); }
			var a = new LongClickEventArgs(true);
			LongClick?.Invoke(this, a);
			return LongClick != null && a.Handled;
		}

		internal void RaiseScrollChange(int x, int y, int oldX, int oldY) => ScrollChange?.Invoke(this, new ScrollChangeEventArgs(this, x, y, oldX, oldY));
		internal bool RaiseKey(Keycode code, KeyEvent e) { var a = new KeyEventArgs(true, code, e); KeyPress?.Invoke(this, a); return KeyPress != null && a.Handled; }

		public interface IOnClickListener : Android.Runtime.IJavaObject
		{
			void OnClick(View v);
		}

		public interface IOnLongClickListener : Android.Runtime.IJavaObject
		{
			bool OnLongClick(View v);
		}

		public interface IOnTouchListener : Android.Runtime.IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public interface IOnFocusChangeListener : Android.Runtime.IJavaObject
		{
			void OnFocusChange(View v, bool hasFocus);
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool handled, bool hasFocus) { Handled = handled; HasFocus = hasFocus; }
			public bool Handled { get; set; }
			public bool HasFocus { get; }
		}

		public class ScrollChangeEventArgs : EventArgs
		{
			public ScrollChangeEventArgs(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY) { V = v; ScrollX = scrollX; ScrollY = scrollY; OldScrollX = oldScrollX; OldScrollY = oldScrollY; }
			public View V { get; }
			public int ScrollX { get; }
			public int ScrollY { get; }
			public int OldScrollX { get; }
			public int OldScrollY { get; }
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
			public bool Handled { get; set; }
			public Keycode KeyCode { get; }
			public KeyEvent Event { get; }
		}

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
			public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
		}
	}
}
