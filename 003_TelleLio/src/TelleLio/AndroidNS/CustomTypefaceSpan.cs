using Android.Graphics;
using Android.Text;
using Android.Text.Style;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// Draws the spanned text in the given typeface (the theme's fonts).
	/// </summary>
	public class CustomTypefaceSpan : MetricAffectingSpan
	{
		readonly Typeface mTypeface;

		public CustomTypefaceSpan(Typeface pTypeface)
		{
			mTypeface = pTypeface;
		}

		public override void UpdateDrawState(TextPaint ds)
		{
			ds.SetTypeface(mTypeface);
		}

		public override void UpdateMeasureState(TextPaint paint)
		{
			paint.SetTypeface(mTypeface);
		}
	}
}
