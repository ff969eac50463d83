// Stand-in of Android's android.text (stubs/Android): spannable text that keeps its spans, the watcher/filter interfaces, input types and span styles.
using Java.Lang;

namespace Android.Text
{
	[System.Flags]
	public enum SpanTypes
	{
		InclusiveExclusive = 0x11,
		InclusiveInclusive = 0x12,
		ExclusiveExclusive = 0x21,
		ExclusiveInclusive = 0x22,
	}

	[System.Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		NumberFlagSigned = 0x1000,
		NumberFlagDecimal = 0x2000,
		TextVariationEmailAddress = 0x20,
		TextVariationLongMessage = 0x50,
		TextVariationPassword = 0x80,
		TextVariationVisiblePassword = 0x90,
		TextFlagCapWords = 0x2000,
		TextFlagMultiLine = 0x20000,
	}

	public interface INoCopySpan : Android.Runtime.IJavaObject
	{
	}

	public interface ISpanned : ICharSequence
	{
	}

	public interface ISpannable : ISpanned
	{
		void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
	}

	public interface IEditable : ISpannable
	{
		IEditable Append(ICharSequence text);
		void Clear();
	}

	public interface ITextWatcher : INoCopySpan
	{
		void AfterTextChanged(IEditable s);
		void BeforeTextChanged(ICharSequence s, int start, int count, int after);
		void OnTextChanged(ICharSequence s, int start, int before, int count);
	}

	public interface IInputFilter : Android.Runtime.IJavaObject
	{
		ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
	}

	public class TextUtils : Java.Lang.Object
	{
		public enum TruncateAt { Start, Middle, End, Marquee }
	}

	public class TextChangedEventArgs : System.EventArgs
	{
		public TextChangedEventArgs(System.Collections.Generic.IEnumerable<char> text, int start, int beforeCount, int afterCount) { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
		public System.Collections.Generic.IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : System.EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
		public IEditable Editable { get; }
	}

	// Text with spans; the spans are kept in the order set and move with the text when appended.
	public class SpannableStringInternal : Java.Lang.Object, ISpannable
	{
		protected readonly System.Text.StringBuilder mText;
		protected readonly System.Collections.Generic.List<(Java.Lang.Object what, int start, int end, SpanTypes flags)> mSpans = new();

		protected SpannableStringInternal(string text) { mText = new System.Text.StringBuilder(text ?? ""); }

		public int Length() => mText.Length;
		public char CharAt(int index) => mText[index];
		/// <summary>
		/// Gives a plain Java.Lang.String without spans, whereas Android's subSequence of spanned
		/// text keeps the spans that fall inside the range.
		/// </summary>
		public ICharSequence SubSequenceFormatted(int start, int end) => new Java.Lang.String(mText.ToString(start, end - start));
		public System.Collections.Generic.IEnumerator<char> GetEnumerator() => mText.ToString().GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
		public override string ToString() => mText.ToString();

		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			if (start < 0 || end > mText.Length || start > end) { throw new System.IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {mText.Length}"); }
			mSpans.RemoveAll(s => ReferenceEquals(s.what, what));
			mSpans.Add((what, start, end, flags));
		}

		internal System.Collections.Generic.List<(Java.Lang.Object what, int start, int end, SpanTypes flags)> Spans => mSpans;
	}

	public class SpannableString : SpannableStringInternal
	{
		public SpannableString(string source) : base(source) { }
		public SpannableString(ICharSequence source) : base(source?.ToString())
		{
			if (source is SpannableStringInternal s) { mSpans.AddRange(s.Spans); }
		}
	}

	public class SpannableStringBuilder : SpannableStringInternal, IEditable
	{
		public SpannableStringBuilder() : base("") { }
		public SpannableStringBuilder(string text) : base(text) { }
		public SpannableStringBuilder(ICharSequence text) : base("") { Append(text); }

		public IEditable Append(ICharSequence text)
		{
			int at = mText.Length;
			mText.Append(text?.ToString());
			if (text is SpannableStringInternal s) { mSpans.AddRange(s.Spans.Select(x => (x.what, x.start + at, x.end + at, x.flags))); }
			return this;
		}

		/// <summary>
		/// Plain appended text never extends an existing span here; on Android a span that ends at
		/// the old length and has an inclusive end, such as InclusiveInclusive, grows to cover the
		/// new characters.
		/// </summary>
		public SpannableStringBuilder Append(string text) { mText.Append(text); return this; }
		public SpannableStringBuilder Append(char text) { mText.Append(text); return this; }
		public void Clear() { mText.Clear(); mSpans.Clear(); }
	}
}

namespace Android.Text
{
	public class TextPaint : Android.Graphics.Paint
	{
	}
}

namespace Android.Text.Style
{
	public abstract class CharacterStyle : Java.Lang.Object
	{
	}

	public class ForegroundColorSpan : CharacterStyle
	{
		public ForegroundColorSpan(Android.Graphics.Color color) { ForegroundColor = color; }
		public int ForegroundColor { get; }
	}

	public class StyleSpan : CharacterStyle
	{
		public StyleSpan(Android.Graphics.TypefaceStyle style) { Style = style; }
		public Android.Graphics.TypefaceStyle Style { get; }
	}

	public class UnderlineSpan : CharacterStyle
	{
	}

	public abstract class MetricAffectingSpan : CharacterStyle
	{
		public abstract void UpdateMeasureState(TextPaint textPaint);
		public abstract void UpdateDrawState(TextPaint tp);
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod : Android.Runtime.IJavaObject
	{
	}

	public interface ITransformationMethod : Android.Runtime.IJavaObject
	{
	}
}
