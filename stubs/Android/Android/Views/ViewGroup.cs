// Stand-in of android.view.ViewGroup (stubs/Android): holds child views; layout params with margins.
using Android.Content;
using Android.Util;

namespace Android.Views
{
	public enum DescendantFocusability
	{
		BeforeDescendants = 131072,
		AfterDescendants = 262144,
		BlockDescendants = 393216,
	}

	public abstract partial class ViewGroup : View, IViewParent, IViewManager
	{
		protected ViewGroup(Context context) : base(context) { }
		protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		internal readonly List<View> mChildren = new();
		public int ChildCount => mChildren.Count;
		public View GetChildAt(int index) => index >= 0 && index < mChildren.Count ? mChildren[index] : null;
		public int IndexOfChild(View child) => mChildren.IndexOf(child);
		public DescendantFocusability DescendantFocusability { get; set; }
		public bool ClipChildren { get; set; }
		public void SetClipChildren(bool clipChildren) => ClipChildren = clipChildren;
		public void SetClipToPadding(bool clipToPadding) => ClipToPadding = clipToPadding;

		public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters);
		public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);
		public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
		public virtual void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));
		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			// A child that still has a parent is moved over silently; Android throws instead,
			// asking that removeView be called on the old parent first.
			if (child.Parent is ViewGroup old) { old.RemoveView(child); }
			if (@params != null) { child.LayoutParameters = @params; }
			// With no params the child gets match-parent width and wrap-content height, whereas
			// Android asks the group for its defaults, which are wrap content both ways in
			// ViewGroup itself.
			child.LayoutParameters ??= new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
			// An index past the child count appends here; Android throws an index-out-of-bounds
			// error.
			if (index < 0 || index > mChildren.Count) { mChildren.Add(child); } else { mChildren.Insert(index, child); }
			child.Parent = this;
			if (IsAttachedToWindow) { child.Attached(true); }
		}

		public virtual void RemoveView(View view) { if (mChildren.Remove(view)) { view.Parent = null; } }
		public virtual void RemoveViewAt(int index) { var v = GetChildAt(index); if (v != null) { RemoveView(v); } }
		public virtual void RemoveAllViews() { foreach (var v in mChildren.ToList()) { RemoveView(v); } }
		public virtual void RemoveAllViewsInLayout() => RemoveAllViews();
		public void UpdateViewLayout(View view, LayoutParams @params) => view.LayoutParameters = @params;
		public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }
		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
		public override bool DispatchTouchEvent(MotionEvent e) => base.DispatchTouchEvent(e);

		internal override View FindViewTraversal(int id)
		{
			if (Id == id) { return this; }
			foreach (var c in mChildren.ToList())
			{
				var v = c.FindViewTraversal(id);
				if (v != null) { return v; }
			}
			return null;
		}

		internal override View Find(Func<View, bool> match)
		{
			if (match(this)) { return this; }
			foreach (var c in mChildren.ToList())
			{
				var v = c.Find(match);
				if (v != null) { return v; }
			}
			return null;
		}

		public partial class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
			public LayoutParams(Context c, IAttributeSet attrs) { Width = MatchParent; Height = WrapContent; }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public partial class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source) { if (source is MarginLayoutParams m) { SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin); } }
			public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
			public int MarginStart { get => LeftMargin; set => LeftMargin = value; }
			public int MarginEnd { get => RightMargin; set => RightMargin = value; }
			public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}
	}

	public interface IViewManager : Android.Runtime.IJavaObject
	{
		void AddView(View view, ViewGroup.LayoutParams @params);
		void RemoveView(View view);
		void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
	}
}
