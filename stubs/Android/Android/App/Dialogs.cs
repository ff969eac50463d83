// Stand-in of android.app dialogs (stubs/Android): shown dialogs are listed by the host and printed with the screen; buttons get ids button1/2/3.
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public partial class Dialog : Java.Lang.Object, IDialogInterface
	{
		public Dialog(Context context) : this(context, 0) { }
		/// <summary>
		/// The theme id is ignored here; Android applies the theme to the dialog's window.
		/// </summary>
		public Dialog(Context context, int themeResId)
		{
			Context = context;
			OwnerActivity = context as Activity;
			Decor = new LinearLayout(context) { Orientation = Android.Widget.Orientation.Vertical };
			Window = new Window(context);
		}

		internal readonly LinearLayout Decor;
		bool mCreated;
		IDialogInterfaceOnCancelListener mCancelListener;
		IDialogInterfaceOnDismissListener mDismissListener;
		public Context Context { get; }
		public Activity OwnerActivity { get; set; }
		public Window Window { get; }
		public bool IsShowing { get; private set; }
		internal string TitleText { get; set; }
		internal bool IsCancelable { get; private set; } = true;
		public event EventHandler CancelEvent;
		public event EventHandler DismissEvent;
		public event EventHandler ShowEvent;
		public LayoutInflater LayoutInflater => LayoutInflater.From(Context);
		public View CurrentFocus => HostCore.FocusedView;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnStop() { }
		public virtual void OnBackPressed() { if (IsCancelable) { Cancel(); } }
		internal virtual void BuildContent() { }

		public virtual void SetContentView(int layoutResID) { Decor.RemoveAllViews(); LayoutInflater.Inflate(layoutResID, Decor, true); }
		public virtual void SetContentView(View view) { Decor.RemoveAllViews(); Decor.AddView(view); }
		public virtual void SetContentView(View view, ViewGroup.LayoutParams @params) { Decor.RemoveAllViews(); Decor.AddView(view, @params); }
		public T FindViewById<T>(int id) where T : View => Decor.FindViewById<T>(id);
		public View FindViewById(int id) => Decor.FindViewById(id);
		public virtual void SetTitle(string title) => TitleText = title;
		public virtual void SetTitle(int titleId) => TitleText = Context.GetString(titleId);
		public void SetCancelable(bool flag) => IsCancelable = flag;
		/// <summary>
		/// Does nothing in this stub, so a touch outside never cancels the dialog; Android cancels
		/// on such a touch when this is set to true.
		/// </summary>
		public void SetCanceledOnTouchOutside(bool cancel) { }
		/// <summary>
		/// Always returns true and ignores the feature, unlike Android, which can reject a feature
		/// and throws once content has been added.
		/// </summary>
		public bool RequestWindowFeature(int featureId) => true;
		public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => mCancelListener = listener;
		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => mDismissListener = listener;

		public virtual void Show()
		{
			HostCore.RunOnUi(() =>
			{
				if (IsShowing) { return; }
				if (!mCreated) { mCreated = true; OnCreate(null); BuildContent(); }
				IsShowing = true;
				lock (HostCore.Dialogs) { HostCore.Dialogs.Add(this); }
				OnStart();
				ShowEvent?.Invoke(this, EventArgs.Empty);
			});
		}

		public virtual void Dismiss()
		{
			HostCore.RunOnUi(() =>
			{
				if (!IsShowing) { return; }
				IsShowing = false;
				lock (HostCore.Dialogs) { HostCore.Dialogs.Remove(this); }
				OnStop();
				mDismissListener?.OnDismiss(this);
				DismissEvent?.Invoke(this, EventArgs.Empty);
			});
		}

		public virtual void Cancel()
		{
			HostCore.RunOnUi(() =>
			{
				mCancelListener?.OnCancel(this);
				CancelEvent?.Invoke(this, EventArgs.Empty);
				Dismiss();
			});
		}

		/// <summary>
		/// Here hiding is a full dismiss: it calls OnStop and the dismiss listener and removes the
		/// dialog from the host's list. Android's Hide only hides the window, so a later Show makes
		/// it visible again without those calls.
		/// </summary>
		public void Hide() => Dismiss();
	}

	public partial class AlertDialog : Dialog
	{
		protected AlertDialog(Context context) : base(context) { }
		protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }
		internal string MessageText;
		internal View CustomView;
		readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> mButtons = new();
		readonly Dictionary<int, Button> mButtonViews = new();
		internal (string[] Items, EventHandler<DialogClickEventArgs> Handler) ItemsList;

		public void SetMessage(string message) { MessageText = message; if (IsShowing) { BuildContent(); } }
		public void SetMessage(Java.Lang.ICharSequence message) => SetMessage(message?.ToString());
		public override void SetTitle(string title) { base.SetTitle(title); if (IsShowing) { BuildContent(); } }
		public void SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());
		public void SetView(View view) => CustomView = view;
		/// <summary>
		/// Icons are ignored by this stub and by the Builder; Android shows them in the title area.
		/// </summary>
		public void SetIcon(int iconId) { }
		public void SetIcon(Android.Graphics.Drawables.Drawable icon) { }
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, text, handler);
		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Negative, text, handler);
		public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Neutral, text, handler);
		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) { mButtons[whichButton] = (text, handler); if (IsShowing) { BuildContent(); } }
		public void SetButton(int whichButton, Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => SetButton(whichButton, text?.ToString(), handler);
		/// <summary>
		/// When the button was not built, this gives a new Button that is not part of the dialog,
		/// where Android can give null.
		/// </summary>
		public Button GetButton(int whichButton) => mButtonViews.GetValueOrDefault(whichButton) ?? new Button(Context);
		public ListView ListView { get; private set; }

		internal override void BuildContent()
		{
			if (CustomView == null && MessageText == null && mButtons.Count == 0 && ItemsList.Items == null && TitleText == null) { return; }
			Decor.RemoveAllViews();
			if (TitleText != null) { Decor.AddView(new TextView(Context) { Id = Android.Resource.Id.Title, Text = TitleText }); }
			if (MessageText != null) { Decor.AddView(new TextView(Context) { Id = Android.Resource.Id.Message, Text = MessageText }); }
			if (ItemsList.Items != null)
			{
				ListView = new ListView(Context) { Id = Android.Resource.Id.List };
				ListView.Adapter = new ArrayAdapter<string>(Context, 0, ItemsList.Items);
				var h = ItemsList.Handler;
				ListView.ItemClick += (s, e) => { h?.Invoke(this, new DialogClickEventArgs(e.Position)); Dismiss(); };
				Decor.AddView(ListView);
			}
			if (CustomView != null && CustomView.Parent != Decor) { Decor.AddView(CustomView); }
			mButtonViews.Clear();
			foreach (var which in new[] { (int)DialogButtonType.Positive, (int)DialogButtonType.Negative, (int)DialogButtonType.Neutral })
			{
				if (!mButtons.TryGetValue(which, out var b)) { continue; }
				var button = new Button(Context) { Id = which == -1 ? Android.Resource.Id.Button1 : which == -2 ? Android.Resource.Id.Button2 : Android.Resource.Id.Button3, Text = b.Text };
				button.Click += (s, e) => { b.Handler?.Invoke(this, new DialogClickEventArgs(which)); Dismiss(); };
				mButtonViews[which] = button;
				Decor.AddView(button);
			}
		}

		public override void Show() { base.Show(); HostCore.RunOnUi(BuildContent); }

		public partial class Builder : Java.Lang.Object
		{
			readonly Context mContext;
			string mTitle, mMessage;
			View mView;
			bool mCancelable = true;
			readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> mButtons = new();
			(string[] Items, EventHandler<DialogClickEventArgs> Handler) mItems;
			EventHandler mCancel, mDismiss;

			public Builder(Context context) { mContext = context; }
			/// <summary>
			/// The theme id is ignored, unlike Android, which builds the dialog with that theme.
			/// </summary>
			public Builder(Context context, int themeResId) { mContext = context; }
			public Context Context => mContext;
			public Builder SetTitle(string title) { mTitle = title; return this; }
			public Builder SetTitle(int titleId) { mTitle = mContext.GetString(titleId); return this; }
			public Builder SetTitle(Java.Lang.ICharSequence title) { mTitle = title?.ToString(); return this; }
			public Builder SetMessage(string message) { mMessage = message; return this; }
			public Builder SetMessage(int messageId) { mMessage = mContext.GetString(messageId); return this; }
			public Builder SetMessage(Java.Lang.ICharSequence message) { mMessage = message?.ToString(); return this; }
			public Builder SetView(View view) { mView = view; return this; }
			public Builder SetView(int layoutResId) { mView = LayoutInflater.From(mContext).Inflate(layoutResId, null); return this; }
			public Builder SetIcon(int iconId) => this;
			public Builder SetIcon(Android.Graphics.Drawables.Drawable icon) => this;
			public Builder SetCancelable(bool cancelable) { mCancelable = cancelable; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { mButtons.Add((-1, text, handler)); return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(mContext.GetString(textId), handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { mButtons.Add((-2, text, handler)); return this; }
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(mContext.GetString(textId), handler);
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { mButtons.Add((-3, text, handler)); return this; }
			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(mContext.GetString(textId), handler);
			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { mItems = (items, handler); return this; }
			public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { mCancel = (s, e) => listener.OnCancel((IDialogInterface)s); return this; }
			public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { mDismiss = (s, e) => listener.OnDismiss((IDialogInterface)s); return this; }

			public AlertDialog Create()
			{
				var d = new AlertDialog(mContext) { MessageText = mMessage, CustomView = mView, ItemsList = mItems };
				d.TitleText = mTitle;
				d.SetCancelable(mCancelable);
				foreach (var b in mButtons) { d.SetButton(b.Which, b.Text, b.Handler); }
				if (mCancel != null) { d.CancelEvent += mCancel; }
				if (mDismiss != null) { d.DismissEvent += mDismiss; }
				return d;
			}

			public AlertDialog Show()
			{
				var d = Create();
				d.Show();
				return d;
			}
		}
	}

	public enum ProgressDialogStyle
	{
		Spinner = 0,
		Horizontal = 1,
	}

	public partial class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
		public ProgressDialog(Context context, int theme) : base(context, theme) { }
		readonly ProgressBar mBar = new(null);
		public int Progress { get => mBar.Progress; set => mBar.Progress = value; }
		public int Max { get => mBar.Max; set => mBar.Max = value; }
		public bool Indeterminate { get => mBar.Indeterminate; set => mBar.Indeterminate = value; }
		/// <summary>
		/// The style is ignored here; Android draws a horizontal bar with numbers for Horizontal
		/// and a spinner otherwise.
		/// </summary>
		public void SetProgressStyle(ProgressDialogStyle style) { }
		public void SetProgress(int value) => Progress = value;
		public void SetMax(int max) => Max = max;
		public void IncrementProgressBy(int diff) => Progress += diff;
		public void SetIndeterminate(bool indeterminate) => Indeterminate = indeterminate;
		public static ProgressDialog Show(Context context, string title, string message) => Show(context, title, message, true);
		/// <summary>
		/// The indeterminate argument is ignored, so the bar keeps its own setting; Android applies
		/// it to the dialog.
		/// </summary>
		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
		{
			var d = new ProgressDialog(context);
			d.SetTitle(title);
			d.SetMessage(message);
			d.Show();
			return d;
		}

		internal override void BuildContent()
		{
			base.BuildContent();
			if (mBar.Parent == null) { mBar.Context = Context; mBar.Id = Android.Resource.Id.Progress; Decor.AddView(mBar); }
		}
	}

	public partial class DatePickerDialog : AlertDialog
	{
		readonly IOnDateSetListener mListener;
		readonly EventHandler<DateSetEventArgs> mHandler;
		public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
		{
			mListener = listener;
			DatePicker = new DatePicker(context) { Id = Android.Resource.Id.DatePicker };
			DatePicker.UpdateDate(year, month, dayOfMonth);
			SetView(DatePicker);
			// "OK" and "Cancel" are fixed English labels here, where Android uses its localized
			// button texts.
			SetButton((int)DialogButtonType.Positive, "OK", (s, e) => Deliver());
			SetButton((int)DialogButtonType.Negative, "Cancel", (s, e) => Cancel());
		}

		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : this(context, (IOnDateSetListener)null, year, monthOfYear, dayOfMonth) { mHandler = callBack; }
		public DatePicker DatePicker { get; }
		public void UpdateDate(int year, int month, int dayOfMonth) => DatePicker.UpdateDate(year, month, dayOfMonth);

		void Deliver()
		{
			mListener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth);
			mHandler?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
		}

		public interface IOnDateSetListener : Android.Runtime.IJavaObject
		{
			void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
			public int Year { get; }
			public int MonthOfYear { get; }
			public int DayOfMonth { get; }
			public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
		}
	}

	public partial class TimePickerDialog : AlertDialog
	{
		readonly IOnTimeSetListener mListener;
		readonly EventHandler<TimeSetEventArgs> mHandler;
		readonly TimePicker mPicker;
		/// <summary>
		/// is24HourView is ignored by this stub; Android uses it to choose between a 24-hour and a
		/// 12-hour clock.
		/// </summary>
		public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
		{
			mListener = listener;
			mPicker = new TimePicker(context) { Id = Android.Resource.Id.TimePicker };
			mPicker.Set(hourOfDay, minute);
			SetView(mPicker);
			SetButton((int)DialogButtonType.Positive, "OK", (s, e) => Deliver());
			SetButton((int)DialogButtonType.Negative, "Cancel", (s, e) => Cancel());
		}

		public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : this(context, (IOnTimeSetListener)null, hourOfDay, minute, is24HourView) { mHandler = callBack; }
		public void UpdateTime(int hourOfDay, int minuteOfHour) => mPicker.Set(hourOfDay, minuteOfHour);

		void Deliver()
		{
			mListener?.OnTimeSet(mPicker, mPicker.Hour, mPicker.Minute);
			mHandler?.Invoke(this, new TimeSetEventArgs(mPicker.Hour, mPicker.Minute));
		}

		public interface IOnTimeSetListener : Android.Runtime.IJavaObject
		{
			void OnTimeSet(TimePicker view, int hourOfDay, int minute);
		}

		public class TimeSetEventArgs : EventArgs
		{
			public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
			public int HourOfDay { get; }
			public int Minute { get; }
		}
	}
}

namespace Android.Content
{
	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
		Neutral = -3,
	}
}
