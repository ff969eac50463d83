// Stand-in of Google Material components (stubs/Android): TabLayout, TabItem, Snackbar, TextInputLayout, bottom sheets, FAB.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Google.Android.Material.Tabs
{
	public partial class TabLayout : HorizontalScrollView
	{
		public TabLayout(Context context) : this(context, null) { }
		public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { mStrip = new LinearLayout(context); AddView(mStrip); }
		protected TabLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		readonly LinearLayout mStrip;
		readonly List<Tab> mTabs = new();
		Tab mSelected;
		ViewPager mPager;
		public event EventHandler<TabSelectedEventArgs> TabSelected;
		public event EventHandler<TabUnselectedEventArgs> TabUnselected;
		public event EventHandler<TabReselectedEventArgs> TabReselected;
		public int TabCount => mTabs.Count;
		public int SelectedTabPosition => mSelected?.Position ?? -1;
		public int TabMode { get; set; }
		public int TabGravity { get; set; }
		public Tab NewTab() => new Tab(this);
		public Tab GetTabAt(int index) => index >= 0 && index < mTabs.Count ? mTabs[index] : null;
		public void AddTab(Tab tab) => AddTab(tab, mTabs.Count == 0);
		public void AddTab(Tab tab, bool setSelected)
		{
			mTabs.Add(tab);
			mStrip.AddView(tab.View);
			if (setSelected) { SelectTab(tab); }
		}

		public void RemoveAllTabs() { mTabs.Clear(); mStrip.RemoveAllViews(); mSelected = null; }
		/// <summary>
		/// Removing the selected tab leaves it selected here, while the Material TabLayout then
		/// selects the tab before it.
		/// </summary>
		public void RemoveTabAt(int position) { var t = GetTabAt(position); if (t != null) { mTabs.Remove(t); mStrip.RemoveView(t.View); } }
		/// <summary>
		/// Indicator color and height and tab text colors are ignored here, while the Material
		/// TabLayout applies them.
		/// </summary>
		public void SetSelectedTabIndicatorColor(int color) { }
		public void SetSelectedTabIndicatorHeight(int height) { }
		public void SetTabTextColors(int normalColor, int selectedColor) { }
		public void SetTabTextColors(global::Android.Content.Res.ColorStateList textColor) { }
		public global::Android.Content.Res.ColorStateList TabTextColors { get; set; }

		public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
		{
			if (child is TabItem item) { AddTab(NewTab().SetText(item.Text)); return; }
			base.AddView(child, index, @params);
		}

		public void SetupWithViewPager(ViewPager viewPager) => SetupWithViewPager(viewPager, true);
		/// <summary>
		/// autoRefresh is ignored here, so tabs never follow later adapter changes, unlike the
		/// Material TabLayout, which rebuilds them when it is true.
		/// </summary>
		public void SetupWithViewPager(ViewPager viewPager, bool autoRefresh)
		{
			mPager = viewPager;
			RemoveAllTabs();
			if (viewPager?.Adapter == null) { return; }
			for (int i = 0; i < viewPager.Adapter.Count; i++) { AddTab(NewTab().SetText(viewPager.Adapter.GetPageTitleFormatted(i)?.ToString()), i == viewPager.CurrentItem); }
			viewPager.AddOnPageChangeListener(new TabLayoutOnPageChangeListener(this));
		}

		internal void SelectTab(Tab tab)
		{
			if (tab == mSelected)
			{
				if (tab != null) { TabReselected?.Invoke(this, new TabReselectedEventArgs(tab)); }
				return;
			}
			var old = mSelected;
			mSelected = tab;
			if (old != null) { TabUnselected?.Invoke(this, new TabUnselectedEventArgs(old)); }
			if (tab != null)
			{
				TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
				if (mPager != null && mPager.CurrentItem != tab.Position) { mPager.CurrentItem = tab.Position; }
			}
		}

		public partial class Tab : Java.Lang.Object
		{
			readonly TabLayout mParent;
			internal readonly TabView View;
			internal Tab(TabLayout parent) { mParent = parent; View = new TabView(parent.Context, this); }
			public string Text { get; private set; }
			public View CustomView { get; private set; }
			public Java.Lang.Object Tag { get; set; }
			public Drawable Icon { get; private set; }
			public int Position => mParent.mTabs.IndexOf(this);
			public bool IsSelected => mParent.mSelected == this;
			public TabLayout Parent => mParent;
			public Tab SetText(string text) { Text = text; View.Update(); return this; }
			public Tab SetText(int resId) => SetText(mParent.Context.GetString(resId));
			/// <summary>
			/// The resource icon is dropped here, while Material sets it on the tab.
			/// </summary>
			public Tab SetIcon(int resId) => this;
			public Tab SetIcon(Drawable icon) { Icon = icon; return this; }
			public Tab SetCustomView(View view) { CustomView = view; View.Update(); return this; }
			public Tab SetCustomView(int layoutResId) => SetCustomView(LayoutInflater.From(mParent.Context).Inflate(layoutResId, null));
			public Tab SetTag(Java.Lang.Object tag) { Tag = tag; return this; }
			/// <summary>
			/// The description is dropped here, while Material sets it on the tab's view.
			/// </summary>
			public Tab SetContentDescription(string contentDesc) => this;
			public void Select() => mParent.SelectTab(this);
		}

		internal sealed class TabView : LinearLayout
		{
			readonly Tab mTab;
			readonly TextView mText;
			public TabView(Context context, Tab tab) : base(context)
			{
				mTab = tab;
				mText = new TextView(context);
				AddView(mText);
				Click += (s, e) => mTab.Select();
			}

			internal void Update()
			{
				RemoveAllViews();
				if (mTab.CustomView != null) { if (mTab.CustomView.Parent is ViewGroup g) { g.RemoveView(mTab.CustomView); } AddView(mTab.CustomView); }
				else { mText.Text = mTab.Text; AddView(mText); }
			}
		}

		public class TabSelectedEventArgs : EventArgs
		{
			public TabSelectedEventArgs(Tab tab) { Tab = tab; }
			public Tab Tab { get; }
		}

		public class TabUnselectedEventArgs : EventArgs
		{
			public TabUnselectedEventArgs(Tab tab) { Tab = tab; }
			public Tab Tab { get; }
		}

		public class TabReselectedEventArgs : EventArgs
		{
			public TabReselectedEventArgs(Tab tab) { Tab = tab; }
			public Tab Tab { get; }
		}

		public class TabLayoutOnPageChangeListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
		{
			readonly TabLayout mTabLayout;
			public TabLayoutOnPageChangeListener(TabLayout tabLayout) { mTabLayout = tabLayout; }
			public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
			public virtual void OnPageScrollStateChanged(int state) { }
			public virtual void OnPageSelected(int position) => mTabLayout.GetTabAt(position)?.Select();
		}
	}

	public partial class TabItem : View
	{
		public TabItem(Context context) : base(context) { }
		public TabItem(Context context, IAttributeSet attrs) : base(context, attrs) { Text = attrs?.GetAttributeValue("http://schemas.android.com/apk/res/android", "text"); }
		public string Text { get; set; }
	}
}

namespace Google.Android.Material.Snackbar
{
	public abstract partial class BaseTransientBottomBar : Java.Lang.Object
	{
		public const int LengthIndefinite = -2;
		public const int LengthShort = -1;
		public const int LengthLong = 0;
		public int Duration { get; set; }
		public View View { get; protected set; }
		public abstract void Show();
		public abstract void Dismiss();
		public bool IsShown { get; protected set; }
	}

	public partial class Snackbar : BaseTransientBottomBar
	{
		readonly SnackbarDialog mDialog;
		/// <summary>
		/// The bar shows as a separate dialog that stays until Dismiss and never reads Duration,
		/// while Material's Snackbar appears in the view's layout and hides itself after a short or
		/// long Duration.
		/// </summary>
		Snackbar(View view, string text, int duration)
		{
			Duration = duration;
			mDialog = new SnackbarDialog(view.Context);
			mDialog.Decor.AddView(new TextView(view.Context) { Id = global::Android.Resource.Id.Message, Text = text });
			View = mDialog.Decor;
		}

		public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);
		public static Snackbar Make(View view, Java.Lang.ICharSequence text, int duration) => new Snackbar(view, text?.ToString(), duration);
		public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view, view.Context.GetString(resId), duration);

		public Snackbar SetAction(string text, Action<View> listener)
		{
			var b = new Button(View.Context) { Id = global::Android.Resource.Id.Button1, Text = text };
			b.Click += (s, e) => { listener?.Invoke(b); Dismiss(); };
			mDialog.Decor.AddView(b);
			return this;
		}

		public Snackbar SetAction(int resId, Action<View> listener) => SetAction(View.Context.GetString(resId), listener);
		/// <summary>
		/// The color is ignored here, while Material applies it to the action button.
		/// </summary>
		public Snackbar SetActionTextColor(Color color) => this;
		public Snackbar SetText(string message) { mDialog.FindViewById<TextView>(global::Android.Resource.Id.Message).Text = message; return this; }
		public override void Show() { IsShown = true; mDialog.Show(); }
		public override void Dismiss() { IsShown = false; mDialog.Dismiss(); }

		sealed class SnackbarDialog : global::Android.App.Dialog
		{
			public SnackbarDialog(Context context) : base(context) { }
		}
	}
}

namespace Google.Android.Material.TextField
{
	public partial class TextInputLayout : LinearLayout
	{
		public TextInputLayout(Context context) : base(context) { }
		public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public string Hint { get; set; }
		public string Error { get; set; }
		public bool ErrorEnabled { get; set; }
		public bool HintEnabled { get; set; } = true;
		public bool HintAnimationEnabled { get; set; }
		public bool PasswordVisibilityToggleEnabled { get; set; }
		public EditText EditText => Find(v => v is EditText) as EditText;
		public void SetHintTextAppearance(int resId) { }
		public void SetErrorTextAppearance(int resId) { }
		public global::Android.Content.Res.ColorStateList DefaultHintTextColor { get; set; }
		public int BoxStrokeColor { get; set; }
	}

	public partial class TextInputEditText : EditText
	{
		public TextInputEditText(Context context) : base(context) { }
		public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}

namespace Google.Android.Material.BottomSheet
{
	public partial class BottomSheetBehavior : Java.Lang.Object
	{
		public const int StateDragging = 1;
		public const int StateSettling = 2;
		public const int StateExpanded = 3;
		public const int StateCollapsed = 4;
		public const int StateHidden = 5;
		/// <summary>
		/// Each call gives a new behavior in its default state without checking the view, while
		/// Material returns the one attached to the view and throws when there is none.
		/// </summary>
		public static BottomSheetBehavior From(View view) => new BottomSheetBehavior();
		public int State { get; set; } = StateCollapsed;
		public int PeekHeight { get; set; }
		public bool Hideable { get; set; }
	}

	public partial class BottomSheetDialog : AndroidX.AppCompat.App.AppCompatDialog
	{
		public BottomSheetDialog(Context context) : base(context) { }
		public BottomSheetDialog(Context context, int theme) : base(context, theme) { }
	}
}

namespace Google.Android.Material.FloatingActionButton
{
	public partial class FloatingActionButton : ImageButton
	{
		public FloatingActionButton(Context context) : base(context) { }
		public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public void Show() => Visibility = ViewStates.Visible;
		public void Hide() => Visibility = ViewStates.Gone;
	}
}

namespace Google.Android.Material.DatePicker
{
	public partial class MaterialDatePicker : AndroidX.Fragment.App.DialogFragment
	{
	}
}

namespace Google.Android.Material.TimePicker
{
	public partial class MaterialTimePicker : AndroidX.Fragment.App.DialogFragment
	{
	}
}
