// Stand-in of android.widget adapter views and adapters (stubs/Android): list views ask their adapter for every row and keep the rows as child views.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public interface IAdapter : IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		int GetItemViewType(int position);
		int ViewTypeCount { get; }
		bool HasStableIds { get; }
		bool IsEmpty { get; }
	}

	public interface IListAdapter : IAdapter
	{
		bool AreAllItemsEnabled();
		bool IsEnabled(int position);
	}

	public interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}

	public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		protected BaseAdapter() { }
		protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		internal event Action Changed;
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
		public virtual int GetItemViewType(int position) => 0;
		public virtual int ViewTypeCount => 1;
		public virtual bool HasStableIds => false;
		public virtual bool IsEmpty => Count == 0;
		public virtual bool AreAllItemsEnabled() => true;
		public virtual bool IsEnabled(int position) => true;
		public virtual void NotifyDataSetChanged() => Changed?.Invoke();
		public virtual void NotifyDataSetInvalidated() => Changed?.Invoke();
	}

	public abstract partial class BaseAdapter<T> : BaseAdapter
	{
		protected BaseAdapter() { }
		protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public abstract T this[int position] { get; }
		public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.ToJava(this[position]);
	}

	public partial class ArrayAdapter : BaseAdapter
	{
		protected readonly List<object> mObjects;
		readonly Context mContext;
		readonly int mResource;
		readonly int mFieldId;
		int mDropDownResource;

		public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<object>()) { }
		public ArrayAdapter(Context context, int resource, System.Collections.IList objects) : this(context, resource, 0, objects) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects)
		{
			mContext = context; mResource = resource; mFieldId = textViewResourceId; mDropDownResource = resource;
			mObjects = objects?.Cast<object>().ToList() ?? new List<object>();
		}

		public Context Context => mContext;
		public override int Count => mObjects.Count;
		public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.ToJava(mObjects[position]);
		public override long GetItemId(int position) => position;
		public void SetDropDownViewResource(int resource) => mDropDownResource = resource;
		public void Clear() { mObjects.Clear(); NotifyDataSetChanged(); }
		/// <summary>
		/// The flag is ignored in this stub. On Android, passing false stops Add, Insert, Remove
		/// and Clear from notifying on their own; here they always notify.
		/// </summary>
		public void SetNotifyOnChange(bool notifyOnChange) { }
		/// <summary>
		/// Unlike Android's ArrayAdapter, which reuses a non-null convertView, this stub ignores
		/// convertView and builds a new row on every call; without a layout resource it makes a
		/// bare TextView.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent) => Row(mResource, position, parent);
		public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Row(mDropDownResource, position, parent);

		View Row(int resource, int position, ViewGroup parent)
		{
			View view = ResourceTable.Lookup(resource).Name != null ? LayoutInflater.From(mContext).Inflate(resource, parent, false) : new TextView(mContext) { Id = Android.Resource.Id.Text1 };
			var tv = mFieldId != 0 ? view.FindViewById<TextView>(mFieldId) : view as TextView ?? view.Find(v => v is TextView) as TextView;
			if (tv != null) { tv.Text = mObjects[position]?.ToString(); }
			return view;
		}
	}

	public partial class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int resource) : base(context, resource) { }
		public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, 0, objects?.ToList()) { }
		public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, 0, objects) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects?.ToList()) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, objects) { }
		public new T GetItem(int position) => (T)mObjects[position];
		public int GetPosition(T item) => mObjects.IndexOf(item);
		public void Add(T item) { mObjects.Add(item); NotifyDataSetChanged(); }
		public void AddAll(ICollection<T> collection) { mObjects.AddRange(collection.Cast<object>()); NotifyDataSetChanged(); }
		public void Insert(T item, int index) { mObjects.Insert(index, item); NotifyDataSetChanged(); }
		public void Remove(T item) { mObjects.Remove(item); NotifyDataSetChanged(); }
	}

	public abstract partial class AdapterView : ViewGroup, AdapterViewMarker
	{
		public const int InvalidPosition = -1;
		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		internal IAdapter RawAdapter;
		internal readonly Dictionary<View, int> mRowPositions = new();
		bool mRefreshPosted;
		IOnItemClickListener mItemClickListener;
		IOnItemSelectedListener mItemSelectedListener;
		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public event EventHandler<NothingSelectedEventArgs> NothingSelected;
		public View EmptyView { get; set; }
		public virtual int SelectedItemPosition { get; protected set; } = InvalidPosition;
		public long SelectedItemId => SelectedItemPosition >= 0 && RawAdapter != null ? RawAdapter.GetItemId(SelectedItemPosition) : long.MinValue;
		public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && RawAdapter != null && SelectedItemPosition < RawAdapter.Count ? RawAdapter.GetItem(SelectedItemPosition) : null;
		public View SelectedView => mRowPositions.FirstOrDefault(kv => kv.Value == SelectedItemPosition).Key;
		public int Count => RawAdapter?.Count ?? 0;
		/// <summary>
		/// This stub always reports 0 because rows never scroll. Android reports the first row
		/// actually on screen.
		/// </summary>
		public int FirstVisiblePosition => 0;
		public int LastVisiblePosition => Math.Max(0, ChildCount - 1);
		public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter == null || position < 0 || position >= RawAdapter.Count ? null : RawAdapter.GetItem(position);
		public long GetItemIdAtPosition(int position) => RawAdapter == null || position < 0 || position >= RawAdapter.Count ? long.MinValue : RawAdapter.GetItemId(position);
		public int GetPositionForView(View view) { for (var v = view; v != null; v = v.Parent as View) { if (mRowPositions.TryGetValue(v, out var p)) { return p; } } return InvalidPosition; }
		public virtual void SetSelection(int position) => SelectItem(position);
		public void SetOnItemClickListener(IOnItemClickListener listener) => mItemClickListener = listener;
		public void SetOnItemSelectedListener(IOnItemSelectedListener listener) => mItemSelectedListener = listener;

		internal void SetRawAdapter(IAdapter adapter)
		{
			// Only BaseAdapter subclasses raise Changed, so another IAdapter never refreshes the
			// rows after a data change. Android instead registers a DataSetObserver with any
			// adapter.
			if (RawAdapter is BaseAdapter old) { old.Changed -= PostRefresh; }
			RawAdapter = adapter;
			if (adapter is BaseAdapter b) { b.Changed += PostRefresh; }
			Refresh();
		}

		void PostRefresh()
		{
			if (mRefreshPosted) { return; }
			mRefreshPosted = true;
			HostCore.Post(() => { mRefreshPosted = false; Refresh(); }, 0);
		}

		/// <summary>
		/// This stub builds every row up front, capped at 500, and passes a null convertView.
		/// Android creates only the rows that fit on screen and recycles them as the list scrolls.
		/// </summary>
		internal virtual IEnumerable<int> VisiblePositions() => Enumerable.Range(0, Math.Min(RawAdapter?.Count ?? 0, 500));
		internal virtual int RowOffset => 0;

		internal virtual void Refresh()
		{
			foreach (var v in mRowPositions.Keys.ToList()) { RemoveView(v); }
			mRowPositions.Clear();
			if (RawAdapter != null)
			{
				foreach (var i in VisiblePositions().ToList())
				{
					View row = null;
					try { row = RawAdapter.GetView(i, null, this); }
					catch (Exception e) { HostCore.Errors.Add(e); Console.Error.WriteLine("[android] GetView(" + i + "): " + e); }
					if (row == null) { continue; }
					mRowPositions[row] = i + RowOffset;
					AddView(row, RowOffset + mRowPositions.Count - 1 + InsertBase);
				}
			}
			if (EmptyView != null) { EmptyView.Visibility = (RawAdapter?.Count ?? 0) == 0 ? ViewStates.Visible : ViewStates.Gone; }
		}

		internal virtual int InsertBase => 0;

		public bool PerformItemClick(View view, int position, long id)
		{
			bool handled = false;
			if (mItemClickListener != null) { mItemClickListener.OnItemClick(this, view, position, id); handled = true; }
			if (ItemClick != null) { ItemClick(this, new ItemClickEventArgs(this, view, position, id)); handled = true; }
			return handled;
		}

		internal bool PerformItemLongClick(View view, int position, long id)
		{
			if (ItemLongClick == null) { return false; }
			var a = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick(this, a);
			return a.Handled;
		}

		internal void SelectItem(int position)
		{
			SelectedItemPosition = position;
			var view = SelectedView;
			long id = GetItemIdAtPosition(position);
			if (position < 0)
			{
				mItemSelectedListener?.OnNothingSelected(this);
				NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
				return;
			}
			mItemSelectedListener?.OnItemSelected(this, view, position, id);
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));
		}

		internal virtual void UserPick(int position)
		{
			var view = mRowPositions.FirstOrDefault(kv => kv.Value == position).Key;
			PerformItemClick(view, position, GetItemIdAtPosition(position - RowOffset));
		}

		public interface IOnItemClickListener : IJavaObject
		{
			void OnItemClick(AdapterView parent, View view, int position, long id);
		}

		public interface IOnItemSelectedListener : IJavaObject
		{
			void OnItemSelected(AdapterView parent, View view, int position, long id);
			void OnNothingSelected(AdapterView parent);
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
			public bool Handled { get; set; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class NothingSelectedEventArgs : EventArgs
		{
			public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; }
			public AdapterView Parent { get; }
		}
	}

	public abstract partial class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public virtual T Adapter { get => RawAdapter as T; set => SetRawAdapter(value); }
	}

	public enum ScrollState
	{
		Idle = 0,
		TouchScroll = 1,
		Fling = 2,
	}

	public enum ChoiceMode
	{
		None = 0,
		Single = 1,
		Multiple = 2,
	}

	public abstract partial class AbsListView : AdapterView<IListAdapter>
	{
		protected AbsListView(Context context) : base(context) { }
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public event EventHandler<ScrollEventArgs> Scroll;
		public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
		IOnScrollListener mScrollListener;
		readonly HashSet<int> mChecked = new();
		public ChoiceMode ChoiceMode { get; set; }
		public Drawable Selector { get; set; }
		/// <summary>
		/// Ignored in this stub, so Selector keeps its value. Android loads the drawable and uses
		/// it as the selector.
		/// </summary>
		public void SetSelector(int resID) { }
		public bool FastScrollEnabled { get; set; }
		public bool SmoothScrollbarEnabled { get; set; }
		public bool StackFromBottom { get; set; }
		public Android.Graphics.Color CacheColorHint { get; set; }
		public int CheckedItemPosition => mChecked.Count == 1 ? mChecked.First() : InvalidPosition;
		public int CheckedItemCount => mChecked.Count;
		/// <summary>
		/// Android ignores this call when ChoiceMode is None. This stub records the position in
		/// every mode and clears the earlier one only in Single mode.
		/// </summary>
		public void SetItemChecked(int position, bool value) { if (ChoiceMode == ChoiceMode.Single) { mChecked.Clear(); } if (value) { mChecked.Add(position); } else { mChecked.Remove(position); } }
		public bool IsItemChecked(int position) => mChecked.Contains(position);
		public void ClearChoices() => mChecked.Clear();
		public void SetOnScrollListener(IOnScrollListener l) => mScrollListener = l;
		/// <summary>
		/// Nothing moves in this stub: the scroll callbacks fire at once with Idle. Android
		/// animates the list and reports the states as it scrolls.
		/// </summary>
		public void SmoothScrollToPosition(int position) => RaiseScroll();
		public void SmoothScrollToPositionFromTop(int position, int offset) => RaiseScroll();
		public void SetSelectionFromTop(int position, int y) { }
		public void InvalidateViews() => Refresh();
		internal void RaiseScroll()
		{
			mScrollListener?.OnScroll(this, FirstVisiblePosition, ChildCount, Count);
			Scroll?.Invoke(this, new ScrollEventArgs(this, FirstVisiblePosition, ChildCount, Count));
			mScrollListener?.OnScrollStateChanged(this, ScrollState.Idle);
			ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Idle));
		}

		public interface IOnScrollListener : IJavaObject
		{
			void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
			void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState);
		}

		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount) { View = view; FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount; }
			public AbsListView View { get; }
			public int FirstVisibleItem { get; }
			public int VisibleItemCount { get; }
			public int TotalItemCount { get; }
		}

		public class ScrollStateChangedEventArgs : EventArgs
		{
			public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
			public AbsListView View { get; }
			public ScrollState ScrollState { get; }
		}

		public new partial class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int w, int h) : base(w, h) { }
		}
	}

	public partial class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		readonly List<View> mHeaders = new();
		readonly List<View> mFooters = new();
		public Drawable Divider { get; set; }
		public int DividerHeight { get; set; }
		public bool ItemsCanFocus { get; set; }
		public bool HeaderDividersEnabled { get; set; }
		public bool FooterDividersEnabled { get; set; }
		public int HeaderViewsCount => mHeaders.Count;
		public int FooterViewsCount => mFooters.Count;
		public void AddHeaderView(View v) { mHeaders.Add(v); AddView(v, mHeaders.Count - 1); }
		/// <summary>
		/// In this stub the data and isSelectable arguments are dropped. A header added here can
		/// still be tapped through UserPick.
		/// </summary>
		public void AddHeaderView(View v, Java.Lang.Object data, bool isSelectable) => AddHeaderView(v);
		public void AddFooterView(View v) { mFooters.Add(v); AddView(v); }
		public void AddFooterView(View v, Java.Lang.Object data, bool isSelectable) => AddFooterView(v);
		public bool RemoveHeaderView(View v) { RemoveView(v); return mHeaders.Remove(v); }
		public bool RemoveFooterView(View v) { RemoveView(v); return mFooters.Remove(v); }
		internal override int RowOffset => mHeaders.Count;
		internal override int InsertBase => 0;
		public override void SetSelection(int position) => SelectedItemPosition = position;
		public override IListAdapter Adapter { get => base.Adapter; set => base.Adapter = value; }
		internal override void UserPick(int position)
		{
			var view = mRowPositions.FirstOrDefault(kv => kv.Value == position).Key ?? GetChildAt(position);
			// A header or footer that takes its own clicks (a button) consumes the tap, as on Android.
			if ((mHeaders.Contains(view) || mFooters.Contains(view)) && view.HasOnClickListeners) { view.PerformClick(); return; }
			PerformItemClick(view, position, GetItemIdAtPosition(position - RowOffset));
		}
	}

	public partial class GridView : AbsListView
	{
		public GridView(Context context) : base(context) { }
		public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public GridView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected GridView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public int NumColumns { get; set; } = 1;
		public int ColumnWidth { get; set; }
		public int HorizontalSpacing { get; set; }
		public int VerticalSpacing { get; set; }
		public StretchMode StretchMode { get; set; }
		public GravityFlags Gravity { get; set; }
		public void SetNumColumns(int numColumns) => NumColumns = numColumns;
		public void SetColumnWidth(int columnWidth) => ColumnWidth = columnWidth;
	}

	public enum StretchMode
	{
		NoStretch = 0,
		StretchSpacing = 1,
		StretchColumnWidth = 2,
		StretchSpacingUniform = 3,
	}

	public abstract partial class AbsSpinner : AdapterView<ISpinnerAdapter>
	{
		protected AbsSpinner(Context context) : base(context) { }
		protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public override ISpinnerAdapter Adapter
		{
			get => base.Adapter;
			set
			{
				SelectedItemPosition = value != null && value.Count > 0 ? 0 : InvalidPosition;
				base.Adapter = value;
				if (SelectedItemPosition >= 0) { HostCore.Post(() => { if (RawAdapter == value) { SelectItem(SelectedItemPosition); } }, 0); }
			}
		}

		internal override IEnumerable<int> VisiblePositions() => SelectedItemPosition >= 0 && SelectedItemPosition < (RawAdapter?.Count ?? 0) ? new[] { SelectedItemPosition } : Enumerable.Empty<int>();

		public override void SetSelection(int position)
		{
			if (position == SelectedItemPosition) { return; }
			SelectedItemPosition = position;
			Refresh();
			SelectItem(position);
		}

		public void SetSelection(int position, bool animate) => SetSelection(position);
		internal override void UserPick(int position) => SetSelection(position);
	}

	public partial class Spinner : AbsSpinner
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public string Prompt { get; set; }
		public int DropDownWidth { get; set; }
		public int DropDownVerticalOffset { get; set; }
		/// <summary>
		/// Both popup background setters are ignored in this stub. Android applies the background
		/// to the drop-down popup.
		/// </summary>
		public void SetPopupBackgroundResource(int resId) { }
		public void SetPopupBackgroundDrawable(Drawable background) { }
		public GravityFlags Gravity { get; set; }
	}
}
