// Stand-in of android.widget text views (stubs/Android): TextView, EditText, Button, compound buttons; setters raise the change events.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
	public partial class TextView : View
	{
		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr) { }
		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		ICharSequence mText = new Java.Lang.String("");
		readonly List<ITextWatcher> mWatchers = new();

		public virtual string Text { get => mText?.ToString() ?? ""; set => SetText(value == null ? null : new Java.Lang.String(value)); }
		public ICharSequence TextFormatted { get => mText; set => SetText(value); }
		public string Hint { get => HintFormatted?.ToString(); set => HintFormatted = value == null ? null : new Java.Lang.String(value); }
		public ICharSequence HintFormatted { get; set; }
		public string Error { get; set; }
		public float TextSize { get; set; } = 14;
		Typeface mTypeface;
		public Typeface Typeface { get => mTypeface ?? Typeface.Default; set => mTypeface = value; }
		public GravityFlags Gravity { get; set; }
		public InputTypes InputType { get; set; }
		public ImeAction ImeOptions { get; set; }
		public int MaxLines { get; set; }
		public int MinLines { get; set; }
		/// <summary>
		/// Counts only newline-separated pieces, so wrapped lines are not counted. Android counts
		/// the laid-out lines and returns 0 before layout.
		/// </summary>
		public int LineCount => Text.Split('\n').Length;
		public TextUtils.TruncateAt Ellipsize { get; set; }
		public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
		public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
		public bool LinksClickable { get; set; }
		public PaintFlags PaintFlags { get; set; }
		public Paint Paint { get; } = new Paint();
		public int CompoundDrawablePadding { get; set; }
		public Color CurrentTextColor => new Color(TextColors?.DefaultColor ?? unchecked((int)0xFF000000));
		public ColorStateList TextColors { get; private set; }
		public ColorStateList HintTextColors { get; private set; }
		public int SelectionStart { get; internal set; }
		public int SelectionEnd { get; internal set; }
		public bool AllCaps { get; private set; }
		public IEditable EditableText => mText as IEditable ?? new SpannableStringBuilder(mText);
		Drawable[] mCompound = new Drawable[4];

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;
		IOnEditorActionListener mEditorListener;

		public void SetText(ICharSequence text, BufferType type) => SetText(text);
		public void SetText(string text, BufferType type) => Text = text;
		public void SetText(char[] text, int start, int len) => Text = new string(text, start, len);
		public void SetText(int resid) => Text = Resources.GetString(resid);

		public void SetText(ICharSequence text)
		{
			var old = mText?.ToString() ?? "";
			var now = text?.ToString() ?? "";
			var seq = text ?? new Java.Lang.String("");
			if (mFilters != null && mFilters.Length > 0)
			{
				foreach (var f in mFilters)
				{
					var r = f.FilterFormatted(seq, 0, seq.Length(), new SpannableString(""), 0, 0);
					if (r != null) { seq = r; }
				}
				now = seq.ToString();
			}
			foreach (var w in mWatchers.ToList()) { w.BeforeTextChanged(mText, 0, old.Length, now.Length); }
			BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, now.Length));
			mText = this is EditText && !(seq is IEditable) ? new SpannableStringBuilder(seq) : seq;
			SelectionStart = SelectionEnd = now.Length;
			foreach (var w in mWatchers.ToList()) { w.OnTextChanged(mText, 0, old.Length, now.Length); }
			TextChanged?.Invoke(this, new TextChangedEventArgs(now, 0, old.Length, now.Length));
			var editable = EditableText;
			foreach (var w in mWatchers.ToList()) { w.AfterTextChanged(editable); }
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
		}

		public void Append(string text) => Text = Text + text;
		public void Append(ICharSequence text) => Text = Text + text;
		public void AddTextChangedListener(ITextWatcher watcher) => mWatchers.Add(watcher);
		public void RemoveTextChangedListener(ITextWatcher watcher) => mWatchers.Remove(watcher);
		public void SetTextColor(Color color) => TextColors = ColorStateList.ValueOf(color);
		public void SetTextColor(ColorStateList colors) => TextColors = colors;
		public void SetHintTextColor(Color color) => HintTextColors = ColorStateList.ValueOf(color);
		public void SetHintTextColor(ColorStateList colors) => HintTextColors = colors;
		/// <summary>
		/// The unit is ignored and the size is stored as given. Android converts it to pixels, so
		/// TextSize there reads back in pixels.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
		/// <summary>
		/// Both overloads are ignored in this stub. Android applies the style's text size, color
		/// and typeface.
		/// </summary>
		public void SetTextAppearance(int resId) { }
		public void SetTextAppearance(Context context, int resId) { }
		public void SetTypeface(Typeface tf) => Typeface = tf;
		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
		public void SetLines(int lines) => MaxLines = MinLines = lines;
		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetMinLines(int minLines) => MinLines = minLines;
		public void SetSingleLine() => MaxLines = 1;
		public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : 0;
		public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
		/// <summary>
		/// Ignored here, along with horizontal scrolling, max width and ems. Android changes layout
		/// with each of them.
		/// </summary>
		public void SetLineSpacing(float add, float mult) { }
		public void SetHorizontallyScrolling(bool whether) { }
		public void SetMaxWidth(int maxPixels) { }
		public void SetMaxEms(int maxEms) { }
		public void SetEms(int ems) { }
		public void SetRawInputType(InputTypes type) => InputType = type;
		public void SetImeActionLabel(ICharSequence label, ImeAction actionId) { }
		bool mSelectAllOnFocus;
		public void SetSelectAllOnFocus(bool selectAllOnFocus) => mSelectAllOnFocus = selectAllOnFocus;

		/// A field set to select all on focus selects its text as it gains focus, before the focus listeners run.
		internal override void OnFocusChanged(bool hasFocus)
		{
			if (hasFocus && mSelectAllOnFocus) { SelectionStart = 0; SelectionEnd = Text.Length; }
			base.OnFocusChanged(hasFocus);
		}
		public void SetError(string error, Drawable icon) => Error = error;
		public void SetCursorVisible(bool visible) { }
		public void SetTextIsSelectable(bool selectable) { }
		public void SetAutoSizeTextTypeWithDefaults(int autoSizeTextType) { }
		public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) => mCompound = new[] { left, top, right, bottom };
		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) => mCompound = new[] { left, top, right, bottom };
		/// <summary>
		/// The int overloads are ignored here and leave the stored drawables unchanged. Android
		/// loads each resource id, treating 0 as none.
		/// </summary>
		public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }
		public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) => mCompound = new[] { start, top, end, bottom };
		public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) { }
		public Drawable[] GetCompoundDrawables() => mCompound.ToArray();
		public Drawable[] GetCompoundDrawablesRelative() => mCompound.ToArray();
		IInputFilter[] mFilters;
		public void SetFilters(IInputFilter[] filters) => mFilters = filters;
		public IInputFilter[] GetFilters() => mFilters ?? new IInputFilter[0];
		public void SetOnEditorActionListener(IOnEditorActionListener l) => mEditorListener = l;

		public bool OnEditorAction(ImeAction actionCode)
		{
			if (mEditorListener != null && mEditorListener.OnEditorAction(this, actionCode, null)) { return true; }
			if (EditorAction == null) { return false; }
			var a = new EditorActionEventArgs(true, actionCode, null);
			EditorAction(this, a);
			return a.Handled;
		}

		public enum BufferType
		{
			Normal = 0,
			Spannable = 1,
			Editable = 2,
		}

		public interface IOnEditorActionListener : IJavaObject
		{
			bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e);
		}

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
			public bool Handled { get; set; }
			public ImeAction ActionId { get; }
			public KeyEvent Event { get; }
		}
	}

	public partial class EditText : TextView
	{
		public EditText(Context context) : this(context, null) { }
		public EditText(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Focusable = true; }
		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public void SetSelection(int index) => SetSelection(index, index);
		/// <summary>
		/// No range check is done here. Android throws when start or stop lies outside the text.
		/// </summary>
		public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
		public void SelectAll() => SetSelection(0, Text.Length);
	}

	public partial class Button : TextView
	{
		public Button(Context context) : this(context, null) { }
		public Button(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr) { Clickable = true; }
		protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
	}

	public interface ICheckable : IJavaObject
	{
		bool Checked { get; set; }
		void Toggle();
	}

	public abstract partial class CompoundButton : Button, ICheckable
	{
		protected CompoundButton(Context context) : base(context) { }
		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		bool mChecked;
		IOnCheckedChangeListener mListener;
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public ColorStateList ButtonTintList { get; set; }
		public virtual bool Checked
		{
			get => mChecked;
			set
			{
				if (mChecked == value) { return; }
				mChecked = value;
				mListener?.OnCheckedChanged(this, value);
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
				(Parent as RadioGroup)?.ChildChecked(this);
			}
		}

		public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => mListener = listener;
		public void SetButtonDrawable(Drawable drawable) { }
		public void SetButtonDrawable(int resId) { }
		public virtual void Toggle() => Checked = !Checked;
		internal override bool OnClickInternal() { Toggle(); return true; }

		public interface IOnCheckedChangeListener : IJavaObject
		{
			void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public partial class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public partial class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public override void Toggle() { if (!Checked) { Checked = true; } }
	}
}
