// Stand-in of androidx widgets (stubs/Android): Toolbar, ViewPager/PagerAdapter, RecyclerView, SwipeRefreshLayout, DrawerLayout, CardView, AppCompatImageView, NestedScrollView.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.Widget
{
	public partial class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { }
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		Android.App.Activity mUpActivity;
		public string Title { get; set; }
		public string Subtitle { get; set; }
		public Drawable NavigationIcon { get; set; }
		public Drawable Logo { get; set; }
		public IMenu Menu { get; } = new MenuImpl();
		public event EventHandler<NavigationClickEventArgs> NavigationClick;
		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
		internal bool HasUp => mUpActivity != null || NavigationClick != null;
		internal void SetUp(Android.App.Activity activity) => mUpActivity = activity;
		public void SetTitle(int resId) => Title = Context.GetString(resId);
		/// <summary>
		/// This call and the other empty setters below do nothing here; the real Toolbar applies
		/// the colour, icon, insets or menu.
		/// </summary>
		public void SetTitleTextColor(Color color) { }
		public void SetSubtitleTextColor(Color color) { }
		/// <summary>
		/// The resource id is ignored in this stub, so NavigationIcon is not changed; the real
		/// Toolbar loads and shows that drawable.
		/// </summary>
		public void SetNavigationIcon(int resId) { }
		public void SetNavigationIcon(Drawable icon) => NavigationIcon = icon;
		/// <summary>
		/// Each call adds another handler, so every listener passed so far fires; the real Toolbar
		/// keeps only the last listener.
		/// </summary>
		public void SetNavigationOnClickListener(View.IOnClickListener listener) => NavigationClick += (s, e) => listener.OnClick(this);
		public void SetContentInsetsAbsolute(int contentInsetLeft, int contentInsetRight) { }
		public void SetContentInsetsRelative(int contentInsetStart, int contentInsetEnd) { }
		/// <summary>
		/// No menu resource is inflated, so Menu stays empty, unlike the real Toolbar.
		/// </summary>
		public void InflateMenu(int resId) { }

		internal void NavigateUp()
		{
			if (NavigationClick != null) { NavigationClick(this, new NavigationClickEventArgs(this)); return; }
			if (mUpActivity is AndroidX.AppCompat.App.AppCompatActivity a)
			{
				var item = new MenuItemImpl(Android.Resource.Id.Home, "home");
				if (!a.OnOptionsItemSelected(item)) { a.NavigateUp(); }
			}
		}

		internal void RaiseMenuItem(IMenuItem item) => MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));

		public class NavigationClickEventArgs : EventArgs
		{
			public NavigationClickEventArgs(View view) { View = view; }
			public View View { get; }
		}

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
			public bool Handled { get; set; }
			public IMenuItem Item { get; }
		}

		public new class LayoutParams : Android.App.ActionBar.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}

	public partial class AppCompatImageView : ImageView
	{
		public AppCompatImageView(Context context) : base(context) { }
		public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AppCompatImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AppCompatImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

}

namespace AndroidX.ViewPager.Widget
{
	public abstract partial class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1;
		public const int PositionNone = -2;
		protected PagerAdapter() { }
		protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		internal event Action Changed;
		public abstract int Count { get; }
		public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new Java.Lang.UnsupportedOperationException("Required method instantiateItem was not overridden");
		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new Java.Lang.UnsupportedOperationException("Required method destroyItem was not overridden");
		public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
		public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
		public virtual float GetPageWidth(int position) => 1;
		public virtual void StartUpdate(ViewGroup container) { }
		public virtual void FinishUpdate(ViewGroup container) { }
		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
		public virtual void NotifyDataSetChanged() => Changed?.Invoke();
	}

	public partial class ViewPager : ViewGroup
	{
		public const int ScrollStateIdle = 0;
		public const int ScrollStateDragging = 1;
		public const int ScrollStateSettling = 2;
		public ViewPager(Context context) : base(context) { }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		PagerAdapter mAdapter;
		int mCurrent;
		readonly Dictionary<int, Java.Lang.Object> mItems = new();
		readonly List<IOnPageChangeListener> mListeners = new();
		public int OffscreenPageLimit { get; set; } = 1;
		public int PageMargin { get; set; }
		public event EventHandler<PageSelectedEventArgs> PageSelected;
		public event EventHandler<PageScrolledEventArgs> PageScrolled;
		public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

		public PagerAdapter Adapter
		{
			get => mAdapter;
			set
			{
				if (mAdapter != null)
				{
					mAdapter.Changed -= DataChanged;
					foreach (var kv in mItems.ToList()) { mAdapter.DestroyItem(this, kv.Key, kv.Value); }
				}
				mItems.Clear();
				mAdapter = value;
				mCurrent = 0;
				if (value != null) { value.Changed += DataChanged; Populate(); }
			}
		}

		public int CurrentItem { get => mCurrent; set => SetCurrentItem(value, true); }

		/// <summary>
		/// The smoothScroll argument is ignored and the page switches at once. Listeners get
		/// Settling, Selected and Idle in a row but never OnPageScrolled, whereas the real
		/// ViewPager animates and reports scroll progress.
		/// </summary>
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (mAdapter == null || mAdapter.Count == 0) { return; }
			item = Math.Max(0, Math.Min(item, mAdapter.Count - 1));
			bool changed = item != mCurrent;
			mCurrent = item;
			Populate();
			if (!changed) { return; }
			foreach (var l in mListeners.ToList()) { l.OnPageScrollStateChanged(ScrollStateSettling); l.OnPageSelected(item); l.OnPageScrollStateChanged(ScrollStateIdle); }
			PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(ScrollStateSettling));
			PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
			PageScrolled?.Invoke(this, new PageScrolledEventArgs(item, 0, 0));
			PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(ScrollStateIdle));
		}

		public void AddOnPageChangeListener(IOnPageChangeListener listener) => mListeners.Add(listener);
		public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => mListeners.Remove(listener);
		public void ClearOnPageChangeListeners() => mListeners.Clear();
		public void SetOnPageChangeListener(IOnPageChangeListener listener) { mListeners.Clear(); mListeners.Add(listener); }
		/// <summary>
		/// The transformer is ignored, so no page transform is applied.
		/// </summary>
		public void SetPageTransformer(bool reverseDrawingOrder, Java.Lang.Object transformer) { }

		void DataChanged()
		{
			if (mAdapter == null) { return; }
			foreach (var kv in mItems.ToList())
			{
				var pos = mAdapter.GetItemPosition(kv.Value);
				if (pos == PagerAdapter.PositionNone || kv.Key >= mAdapter.Count)
				{
					mAdapter.DestroyItem(this, kv.Key, kv.Value);
					mItems.Remove(kv.Key);
				}
			}
			if (mCurrent >= mAdapter.Count) { mCurrent = Math.Max(0, mAdapter.Count - 1); }
			Populate();
		}

		void Populate()
		{
			if (mAdapter == null) { return; }
			mAdapter.StartUpdate(this);
			int limit = Math.Max(1, OffscreenPageLimit);
			for (int i = Math.Max(0, mCurrent - limit); i <= Math.Min(mAdapter.Count - 1, mCurrent + limit); i++)
			{
				if (mItems.ContainsKey(i)) { continue; }
				// An exception from InstantiateItem is caught and recorded in HostCore.Errors, and
				// that page stays missing; in the real ViewPager the exception propagates.
				try { mItems[i] = mAdapter.InstantiateItem(this, i); }
				catch (Exception e) { HostCore.Errors.Add(e); Console.Error.WriteLine("[android] InstantiateItem(" + i + "): " + e); }
			}
			if (mItems.TryGetValue(mCurrent, out var cur)) { mAdapter.SetPrimaryItem(this, mCurrent, cur); }
			mAdapter.FinishUpdate(this);
		}

		internal bool IsCurrentPage(View child) => mAdapter != null && mItems.TryGetValue(mCurrent, out var o) && mAdapter.IsViewFromObject(child, o);

		public interface IOnPageChangeListener : IJavaObject
		{
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageScrollStateChanged(int state);
			void OnPageSelected(int position);
		}

		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs(int position) { Position = position; }
			public int Position { get; }
		}

		public class PageScrolledEventArgs : EventArgs
		{
			public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels) { Position = position; PositionOffset = positionOffset; PositionOffsetPixels = positionOffsetPixels; }
			public int Position { get; }
			public float PositionOffset { get; }
			public int PositionOffsetPixels { get; }
		}

		public class PageScrollStateChangedEventArgs : EventArgs
		{
			public PageScrollStateChangedEventArgs(int state) { State = state; }
			public int State { get; }
		}
	}
}

namespace AndroidX.RecyclerView.Widget
{
	public partial class RecyclerView : ViewGroup
	{
		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		Adapter mAdapter;
		bool mPosted;
		internal readonly Dictionary<View, ViewHolder> Holders = new();
		public bool HasFixedSize { get; set; }
		public bool NestedScrollingEnabled { get; set; } = true;
		public LayoutManager GetLayoutManager() => mLayout;
		LayoutManager mLayout;
		/// <summary>
		/// The layout manager is only stored. Rows are built in Refresh whether or not one is set,
		/// while the real RecyclerView shows nothing without one.
		/// </summary>
		public void SetLayoutManager(LayoutManager layout) => mLayout = layout;
		public Adapter GetAdapter() => mAdapter;
		public void SetAdapter(Adapter adapter)
		{
			if (mAdapter != null) { mAdapter.Changed -= PostRefresh; }
			mAdapter = adapter;
			if (adapter != null) { adapter.Changed += PostRefresh; }
			Refresh();
		}

		public void SetHasFixedSize(bool hasFixedSize) => HasFixedSize = hasFixedSize;
		/// <summary>
		/// Decorations, scrolling and scroll listeners are all ignored by this stub.
		/// </summary>
		public void AddItemDecoration(ItemDecoration decor) { }
		public void SmoothScrollToPosition(int position) { }
		public void ScrollToPosition(int position) { }
		public void AddOnScrollListener(OnScrollListener listener) { }

		void PostRefresh()
		{
			if (mPosted) { return; }
			mPosted = true;
			HostCore.Post(() => { mPosted = false; Refresh(); }, 0);
		}

		/// <summary>
		/// Every row up to the first 500 gets a fresh holder, with nothing recycled, and all rows
		/// are added as children. The real RecyclerView creates views only for visible rows and
		/// reuses them.
		/// </summary>
		internal void Refresh()
		{
			RemoveAllViews();
			Holders.Clear();
			if (mAdapter == null) { return; }
			for (int i = 0; i < Math.Min(mAdapter.ItemCount, 500); i++)
			{
				try
				{
					// ItemViewType on the holder is never set and stays 0, unlike the real
					// RecyclerView, which records the view type.
					var holder = mAdapter.OnCreateViewHolder(this, mAdapter.GetItemViewType(i));
					holder.Position = i;
					mAdapter.OnBindViewHolder(holder, i);
					Holders[holder.ItemView] = holder;
					AddView(holder.ItemView);
				}
				catch (Exception e) { HostCore.Errors.Add(e); Console.Error.WriteLine("[android] recycler row " + i + ": " + e); }
			}
		}

		public abstract partial class Adapter : Java.Lang.Object
		{
			protected Adapter() { }
			protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
			internal event Action Changed;
			public abstract int ItemCount { get; }
			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
			public abstract void OnBindViewHolder(ViewHolder holder, int position);
			public virtual int GetItemViewType(int position) => 0;
			public virtual long GetItemId(int position) => -1;
			public bool HasStableIds { get; set; }
			public void NotifyDataSetChanged() => Changed?.Invoke();
			/// <summary>
			/// Every item and range notification triggers the same full rebuild, coalesced into one
			/// posted Refresh; the real adapter updates only the named positions.
			/// </summary>
			public void NotifyItemChanged(int position) => Changed?.Invoke();
			public void NotifyItemInserted(int position) => Changed?.Invoke();
			public void NotifyItemRemoved(int position) => Changed?.Invoke();
			public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed?.Invoke();
			public void NotifyItemRangeInserted(int positionStart, int itemCount) => Changed?.Invoke();
			public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Changed?.Invoke();
		}

		public abstract partial class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView) { ItemView = itemView; }
			protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
			public View ItemView { get; }
			internal int Position = -1;
			public int AdapterPosition => Position;
			public int LayoutPosition => Position;
			public int BindingAdapterPosition => Position;
			public int AbsoluteAdapterPosition => Position;
			public int ItemViewType { get; internal set; }
		}

		public abstract partial class LayoutManager : Java.Lang.Object
		{
		}

		public abstract partial class ItemDecoration : Java.Lang.Object
		{
		}

		public abstract partial class OnScrollListener : Java.Lang.Object
		{
			public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
			public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
		}
	}

	public partial class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;
		public LinearLayoutManager(Context context) { }
		public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }
		public int Orientation { get; set; } = Vertical;
		/// <summary>
		/// Both find methods return a fixed 0 here, even when the list is empty, where the real
		/// LinearLayoutManager reports the actual positions or -1.
		/// </summary>
		public int FindFirstVisibleItemPosition() => 0;
		public int FindLastVisibleItemPosition() => 0;
	}

	public partial class GridLayoutManager : LinearLayoutManager
	{
		public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
		public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { SpanCount = spanCount; }
		public int SpanCount { get; set; }
	}
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
	public partial class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected SwipeRefreshLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public bool Refreshing { get; set; }
		public event EventHandler Refresh;
		IOnRefreshListener mListener;
		public void SetOnRefreshListener(IOnRefreshListener listener) => mListener = listener;
		/// <summary>
		/// Colour settings are ignored.
		/// </summary>
		public void SetColorSchemeColors(params int[] colors) { }
		public void SetColorSchemeResources(params int[] colorResIds) { }
		public void SetProgressBackgroundColorSchemeColor(int color) { }
		internal void Pull()
		{
			if (!Enabled) { return; }
			Refreshing = true;
			mListener?.OnRefresh();
			Refresh?.Invoke(this, EventArgs.Empty);
		}

		public interface IOnRefreshListener : IJavaObject
		{
			void OnRefresh();
		}
	}
}

namespace AndroidX.DrawerLayout.Widget
{
	public partial class DrawerLayout : ViewGroup
	{
		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		readonly HashSet<View> mOpen = new();
		readonly List<IDrawerListener> mListeners = new();
		public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
		public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
		/// <summary>
		/// The gravity is ignored; the drawer is the last child whenever there are at least two.
		/// The real DrawerLayout matches the child's layout gravity.
		/// </summary>
		View Drawer(int gravity) => ChildCount > 1 ? GetChildAt(ChildCount - 1) : null;
		public void AddDrawerListener(IDrawerListener listener) => mListeners.Add(listener);
		public void RemoveDrawerListener(IDrawerListener listener) => mListeners.Remove(listener);
		public bool IsDrawerOpen(View drawer) => drawer != null && mOpen.Contains(drawer);
		public bool IsDrawerOpen(int gravity) => IsDrawerOpen(Drawer(gravity));
		public void OpenDrawer(int gravity) => OpenDrawer(Drawer(gravity));
		public void CloseDrawer(int gravity) => CloseDrawer(Drawer(gravity));
		public void CloseDrawers() { foreach (var d in mOpen.ToList()) { CloseDrawer(d); } }
		internal bool IsHiddenDrawer(View child) => ChildCount > 1 && IndexOfChild(child) > 0 && !mOpen.Contains(child);
		internal void Toggle() { var d = Drawer(0); if (IsDrawerOpen(d)) { CloseDrawer(d); } else { OpenDrawer(d); } }

		/// <summary>
		/// The drawer opens or closes at once, with no animation. Listeners get only the opened or
		/// closed calls, never OnDrawerSlide or OnDrawerStateChanged.
		/// </summary>
		public void OpenDrawer(View drawer)
		{
			if (drawer == null || !mOpen.Add(drawer)) { return; }
			foreach (var l in mListeners.ToList()) { l.OnDrawerOpened(drawer); }
			DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
		}

		public void CloseDrawer(View drawer)
		{
			if (drawer == null || !mOpen.Remove(drawer)) { return; }
			foreach (var l in mListeners.ToList()) { l.OnDrawerClosed(drawer); }
			DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
		}

		public interface IDrawerListener : IJavaObject
		{
			void OnDrawerClosed(View drawerView);
			void OnDrawerOpened(View drawerView);
			void OnDrawerSlide(View drawerView, float slideOffset);
			void OnDrawerStateChanged(int newState);
		}

		public class DrawerOpenedEventArgs : EventArgs
		{
			public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; }
			public View DrawerView { get; }
		}

		public class DrawerClosedEventArgs : EventArgs
		{
			public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; }
			public View DrawerView { get; }
		}
	}
}

namespace AndroidX.CardView.Widget
{
	public partial class CardView : FrameLayout
	{
		public CardView(Context context) : base(context) { }
		public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected CardView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public float Radius { get; set; }
		public float CardElevation { get; set; }
		public bool UseCompatPadding { get; set; }
		public Android.Content.Res.ColorStateList CardBackgroundColor { get; private set; }
		public void SetCardBackgroundColor(Color color) => CardBackgroundColor = Android.Content.Res.ColorStateList.ValueOf(color);
		public void SetCardBackgroundColor(int color) => SetCardBackgroundColor(new Color(color));
	}
}

namespace AndroidX.Core.Widget
{
	public partial class NestedScrollView : FrameLayout
	{
		public NestedScrollView(Context context) : base(context) { }
		public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		/// <summary>
		/// Jumps straight to the position; the real NestedScrollView animates the scroll.
		/// </summary>
		public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
	}
}
