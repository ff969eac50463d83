// Stand-in of android.widget Toast, pickers, TabHost, VideoView and other small widgets (stubs/Android).
using Android.Content;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public partial class Toast : Java.Lang.Object
	{
		public Toast(Context context) { Context = context; }
		internal Context Context { get; }
		public View View { get; set; }
		public ToastLength Duration { get; set; }
		internal string Text => (View?.FindViewById<TextView>(Android.Resource.Id.Message) ?? View?.Find(v => v is TextView) as TextView)?.Text;

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			var layout = new LinearLayout(context);
			layout.AddView(new TextView(context) { Id = Android.Resource.Id.Message, Text = text });
			return new Toast(context) { View = layout, Duration = duration };
		}

		public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => MakeText(context, text?.ToString(), duration);
		public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.Resources.GetString(resId), duration);
		/// <summary>
		/// If the view has no TextView with the message id, the text silently stays as it was.
		/// Android instead throws when the toast was not made by makeText.
		/// </summary>
		public void SetText(string s) { var tv = View?.FindViewById<TextView>(Android.Resource.Id.Message); if (tv != null) { tv.Text = s; } }
		public void SetText(int resId) => SetText(Context.Resources.GetString(resId));
		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
		/// <summary>
		/// Nothing is shown on screen. The current text, or an empty string when none is found, is
		/// appended to HostCore.Toasts under a lock, whereas Android displays the toast.
		/// </summary>
		public void Show() { lock (HostCore.Toasts) { HostCore.Toasts.Add(Text ?? ""); } }
		public void Cancel() { }
	}

	public partial class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context) { }
		public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int Year { get; private set; } = DateTime.Now.Year;
		public int Month { get; private set; } = DateTime.Now.Month - 1;
		public int DayOfMonth { get; private set; } = DateTime.Now.Day;
		public long MinDate { get; set; }
		public long MaxDate { get; set; }
		public bool CalendarViewShown { get; set; }
		public bool SpinnersShown { get; set; }
		public event EventHandler<DateChangedEventArgs> DateChanged;
		public void UpdateDate(int year, int month, int dayOfMonth) { Year = year; Month = month; DayOfMonth = dayOfMonth; DateChanged?.Invoke(this, new DateChangedEventArgs(year, month, dayOfMonth)); }
		/// <summary>
		/// The listener argument is ignored, so it is never called back. Android keeps it and calls
		/// it on later date changes.
		/// </summary>
		public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener) { Year = year; Month = monthOfYear; DayOfMonth = dayOfMonth; }
		public DateTime DateTime => new DateTime(Year, Month + 1, DayOfMonth);

		public interface IOnDateChangedListener : IJavaObject
		{
			void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth);
		}

		public class DateChangedEventArgs : EventArgs
		{
			public DateChangedEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
			public int Year { get; }
			public int MonthOfYear { get; }
			public int DayOfMonth { get; }
		}
	}

	public partial class TimePicker : FrameLayout
	{
		public TimePicker(Context context) : base(context) { }
		public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int Hour { get; set; } = DateTime.Now.Hour;
		public int Minute { get; set; } = DateTime.Now.Minute;
		public Java.Lang.Integer CurrentHour { get => new Java.Lang.Integer(Hour); set => Hour = value.IntValue(); }
		public Java.Lang.Integer CurrentMinute { get => new Java.Lang.Integer(Minute); set => Minute = value.IntValue(); }
		public void SetIs24HourView(Java.Lang.Boolean is24HourView) { }
		public event EventHandler<TimeChangedEventArgs> TimeChanged;
		internal void Set(int h, int m) { Hour = h; Minute = m; TimeChanged?.Invoke(this, new TimeChangedEventArgs(h, m)); }

		public class TimeChangedEventArgs : EventArgs
		{
			public TimeChangedEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
			public int HourOfDay { get; }
			public int Minute { get; }
		}
	}

	public partial class CalendarView : FrameLayout
	{
		public CalendarView(Context context) : base(context) { }
		public CalendarView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		long mDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
		public long Date { get => mDate; set { mDate = value; var d = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime; DateChange?.Invoke(this, new DateChangeEventArgs(this, d.Year, d.Month - 1, d.Day)); } }
		public long MinDate { get; set; }
		public long MaxDate { get; set; }
		public event EventHandler<DateChangeEventArgs> DateChange;

		public class DateChangeEventArgs : EventArgs
		{
			public DateChangeEventArgs(CalendarView view, int year, int month, int dayOfMonth) { View = view; Year = year; Month = month; DayOfMonth = dayOfMonth; }
			public CalendarView View { get; }
			public int Year { get; }
			public int Month { get; }
			public int DayOfMonth { get; }
		}
	}

	public partial class NumberPicker : LinearLayout
	{
		public NumberPicker(Context context) : base(context) { }
		public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
		int mValue;
		public int MinValue { get; set; }
		public int MaxValue { get; set; }
		public bool WrapSelectorWheel { get; set; }
		public string[] GetDisplayedValues() => mDisplayed;
		string[] mDisplayed;
		public void SetDisplayedValues(string[] displayedValues) => mDisplayed = displayedValues;
		public event EventHandler<ValueChangeEventArgs> ValueChanged;
		/// <summary>
		/// The value is not clamped to MinValue or MaxValue, and ValueChanged fires on every change
		/// made here. Android clamps or wraps the value and does not call the change listener for a
		/// programmatic setValue.
		/// </summary>
		public int Value { get => mValue; set { var old = mValue; mValue = value; if (old != value) { ValueChanged?.Invoke(this, new ValueChangeEventArgs(this, old, value)); } } }

		public class ValueChangeEventArgs : EventArgs
		{
			public ValueChangeEventArgs(NumberPicker picker, int oldVal, int newVal) { Picker = picker; OldVal = oldVal; NewVal = newVal; }
			public NumberPicker Picker { get; }
			public int OldVal { get; }
			public int NewVal { get; }
		}
	}

	public partial class TabHost : FrameLayout
	{
		public TabHost(Context context) : base(context) { }
		public TabHost(Context context, IAttributeSet attrs) : base(context, attrs) { }
		readonly List<TabSpec> mTabs = new();
		int mCurrent = -1;
		public TabWidget TabWidget { get; private set; }
		public FrameLayout TabContentView { get; private set; }
		public event EventHandler<TabChangeEventArgs> TabChanged;
		public int CurrentTab { get => mCurrent; set => SetCurrentTab(value); }
		public string CurrentTabTag => mCurrent >= 0 ? mTabs[mCurrent].Tag : null;
		public View CurrentView => mCurrent >= 0 ? FindViewById(mTabs[mCurrent].ContentId) : null;
		public TabSpec NewTabSpec(string tag) => new TabSpec(this, tag);

		/// <summary>
		/// If no TabWidget is found, one is created and inserted as the first child, and
		/// TabContentView may stay null. Android throws a RuntimeException when either the tabs
		/// widget or the tab content frame is missing.
		/// </summary>
		public void Setup()
		{
			TabWidget = FindViewById<TabWidget>(Android.Resource.Id.Tabs) ?? Find(v => v is TabWidget) as TabWidget;
			if (TabWidget == null) { TabWidget = new TabWidget(Context) { Id = Android.Resource.Id.Tabs }; AddView(TabWidget, 0); }
			TabContentView = FindViewById<FrameLayout>(Android.Resource.Id.Tabcontent);
		}

		public void AddTab(TabSpec tabSpec)
		{
			mTabs.Add(tabSpec);
			var indicator = new LinearLayout(Context);
			indicator.AddView(new TextView(Context) { Id = Android.Resource.Id.Title, Text = tabSpec.Indicator });
			int index = mTabs.Count - 1;
			indicator.Click += (s, e) => SetCurrentTab(index);
			TabWidget?.AddView(indicator);
			var content = FindViewById(tabSpec.ContentId);
			if (content != null) { content.Visibility = ViewStates.Gone; }
			if (mCurrent < 0) { SetCurrentTab(0); }
		}

		public void SetCurrentTab(int index)
		{
			if (index < 0 || index >= mTabs.Count || index == mCurrent) { return; }
			if (mCurrent >= 0) { var old = FindViewById(mTabs[mCurrent].ContentId); if (old != null) { old.Visibility = ViewStates.Gone; } }
			mCurrent = index;
			var now = FindViewById(mTabs[index].ContentId);
			if (now != null) { now.Visibility = ViewStates.Visible; }
			TabChanged?.Invoke(this, new TabChangeEventArgs(mTabs[index].Tag));
		}

		public void SetCurrentTabByTag(string tag) => SetCurrentTab(mTabs.FindIndex(t => t.Tag == tag));
		public void ClearAllTabs() { mTabs.Clear(); TabWidget?.RemoveAllViews(); mCurrent = -1; }

		public class TabSpec : Java.Lang.Object
		{
			readonly TabHost mHost;
			internal TabSpec(TabHost host, string tag) { mHost = host; Tag = tag; }
			public string Tag { get; }
			internal string Indicator;
			internal int ContentId;
			public TabSpec SetIndicator(string label) { Indicator = label; return this; }
			public TabSpec SetIndicator(string label, Android.Graphics.Drawables.Drawable icon) => SetIndicator(label);
			/// <summary>
			/// Only a TextView's text is kept, or the tag for any other view, and a new label is
			/// later built from it. Android uses the given view itself as the indicator.
			/// </summary>
			public TabSpec SetIndicator(View view) { Indicator = (view as TextView)?.Text ?? Tag; return this; }
			public TabSpec SetContent(int viewId) { ContentId = viewId; return this; }
		}

		public class TabChangeEventArgs : EventArgs
		{
			public TabChangeEventArgs(string tabId) { TabId = tabId; }
			public string TabId { get; }
		}
	}

	public partial class TabWidget : LinearLayout
	{
		public TabWidget(Context context) : base(context) { }
		public TabWidget(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int TabCount => ChildCount;
		public View GetChildTabViewAt(int index) => GetChildAt(index);
		public bool StripEnabled { get; set; }
	}

	public partial class VideoView : SurfaceView
	{
		public VideoView(Context context) : base(context) { }
		public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public event EventHandler Prepared;
		public event EventHandler Completion;
		public bool IsPlaying { get; private set; }
		/// <summary>
		/// This is fixed at 0 in this stub, as is CurrentPosition, because nothing is played.
		/// Android reports the media's real length.
		/// </summary>
		public int Duration => 0;
		public int CurrentPosition => 0;
		public string VideoPath { get; private set; }
		/// <summary>
		/// Prepared is posted through HostCore without opening anything, even for a null path.
		/// Android raises it only once the media is actually prepared.
		/// </summary>
		public void SetVideoPath(string path) { VideoPath = path; HostCore.Post(() => Prepared?.Invoke(this, EventArgs.Empty), 0); }
		public void SetVideoURI(Android.Net.Uri uri) => SetVideoPath(uri?.ToString());
		public void SetMediaController(MediaController controller) { }
		public void Start() => IsPlaying = true;
		public void Pause() => IsPlaying = false;
		/// <summary>
		/// Completion is raised here on stop. Android raises it only when playback reaches the end
		/// of the media.
		/// </summary>
		public void StopPlayback() { IsPlaying = false; Completion?.Invoke(this, EventArgs.Empty); }
		public void SeekTo(int msec) { }
		public bool CanPause() => true;
	}

	public partial class MediaController : FrameLayout
	{
		public MediaController(Context context) : base(context) { }
		public MediaController(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public void SetAnchorView(View view) { }
		public void SetMediaPlayer(Java.Lang.Object player) { }
		public void Show() { }
		public void Show(int timeout) { }
		public void Hide() { }
	}

	public partial class SearchView : LinearLayout
	{
		public SearchView(Context context) : base(context) { }
		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		string mQuery = "";
		public string Query => mQuery;
		public string QueryHint { get; set; }
		public bool Iconified { get; set; }
		public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
		public void SetQuery(string query, bool submit)
		{
			mQuery = query ?? "";
			QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, mQuery));
			if (submit) { QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, mQuery)); }
		}

		public class QueryTextChangeEventArgs : EventArgs
		{
			public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
			public bool Handled { get; set; }
			public string NewText { get; }
		}

		public class QueryTextSubmitEventArgs : EventArgs
		{
			public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
			public bool Handled { get; set; }
			public string Query { get; }
		}
	}
}

namespace Android
{
	public static partial class Resource
	{
		public static class Id
		{
			public const int Home = 16908332;
			public const int Message = 16908299;
			public const int Title = 16908310;
			public const int Text1 = 16908308;
			public const int Text2 = 16908309;
			public const int Content = 16908290;
			public const int Tabs = 16908307;
			public const int Tabcontent = 16908305;
			public const int Button1 = 16908313;
			public const int Button2 = 16908314;
			public const int Button3 = 16908315;
			public const int List = 16908298;
			public const int Empty = 16908292;
			public const int Icon = 16908294;
			public const int Progress = 16908301;
			public const int DatePicker = 16909000;
			public const int TimePicker = 16909001;
		}

		public static class Layout
		{
			public const int SimpleListItem1 = 17367043;
			public const int SimpleListItem2 = 17367044;
			public const int SimpleSpinnerItem = 17367048;
			public const int SimpleSpinnerDropDownItem = 17367049;
			public const int SimpleDropDownItem1Line = 17367050;
			public const int SimpleListItemSingleChoice = 17367055;
			public const int SimpleListItemMultipleChoice = 17367056;
			public const int SimpleSpinnerMultipleChoice = 17367057;
		}

		public static class Attribute
		{
			public const int StateEnabled = 16842910;
			public const int StateChecked = 16842912;
			public const int StatePressed = 16842919;
			public const int StateSelected = 16842913;
			public const int StateFocused = 16842908;
			public const int SelectableItemBackground = 16843534;
		}

		public static class Color
		{
			public const int White = 17170443;
			public const int Black = 17170444;
			public const int Transparent = 17170445;
		}

		public static class Drawable
		{
			public const int IcDialogAlert = 17301543;
			public const int IcDialogInfo = 17301659;
		}

		public static class Style
		{
			public const int ThemeDeviceDefaultLightDialog = 16974130;
			public const int ThemeHoloLightDialog = 16973941;
		}
	}
}
