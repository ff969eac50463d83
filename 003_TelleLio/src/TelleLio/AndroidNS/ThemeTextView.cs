/*
 * Text view that takes its font and size from the app-wide theme in BookItApp.Theme. New instances
 * start with the plain text font and the text size converted from dp to pixels. Setting Type
 * restyles the view for that label kind through UpdateTheme, which uses the theme stored at
 * construction.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using TelleLio.AndroidNS;
using TelleLio.AndroidNS.Helpers;

namespace TelleLio.AndroidNS
{
    public class ThemeTextView : TextView
    {
        /// <summary>
        /// Each set reapplies the styling, even when the value is unchanged.
        /// </summary>
        public LabelType Type
        {
            get => mLabelType;
            set
            {
                mLabelType = value;
                UpdateTheme();
            }
        }

        /// <summary>
        /// Sizes are passed in pixels after conversion, so the theme sizes are treated as dp
        /// values.
        /// </summary>
        public ThemeTextView(Context context) : base(context)
        {
            mTheme = BookItApp.Theme;
            this.SetTypeface(mTheme.TextFont, TypefaceStyle.Normal);
            mLabelType = LabelType.Text;
            this.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(mTheme.TextFontSize, Context));
        }

        public ThemeTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mTheme = BookItApp.Theme;
            this.SetTypeface(mTheme.TextFont, TypefaceStyle.Normal);
            mLabelType = LabelType.Text;
            this.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(mTheme.TextFontSize, Context));
        }

        #region --Utilities--

        #region --Update Appearance--
        /// <summary>
        /// Picks font and size by label type; with a null theme the view is left as it is.
        /// </summary>
        void UpdateTheme()
        {
            if (mTheme != null)
            {
                switch (mLabelType)
                {
                    case LabelType.Title:
                        // This TextSize assignment is replaced by the pixel SetTextSize call
                        // below, which is the size that stays; the same holds in the other cases
                        // that set both.
                        this.TextSize = mTheme.TitleFontSize;
                        SetTypeface(mTheme.TitleFont, TypefaceStyle.Normal);
                        this.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(mTheme.TitleFontSize, Context));
                        break;
                    case LabelType.Subtitle:
                        this.TextSize = mTheme.SubtitleFontSize;
                        this.SetTypeface(mTheme.SubtitleFont, TypefaceStyle.Normal);
                        this.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(mTheme.SubtitleFontSize, Context));
                        break;
                    case LabelType.Text:
                        this.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(mTheme.TextFontSize, Context));
                        this.SetTypeface(mTheme.TextFont, TypefaceStyle.Normal);
                        break;
                    // TitleText and SubtitleText both use the subtitle font at the normal text
                    // size.
                    case LabelType.TitleText:
                        this.SetTypeface(mTheme.SubtitleFont, TypefaceStyle.Normal);
                        this.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(mTheme.TextFontSize, Context));
                        break;
                    case LabelType.SubtitleText:
                        this.TextSize = mTheme.TextFontSize;
                        this.SetTypeface(mTheme.SubtitleFont, TypefaceStyle.Normal);
                        this.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(mTheme.TextFontSize, Context));
                        break;
                    // Only this case sets a colour, and no other case resets it, so switching away
                    // from PrimaryText keeps the primary colour.
                    case LabelType.PrimaryText:
                        this.SetTextColor(mTheme.PrimaryColor);
                        this.SetTypeface(mTheme.TextFont, TypefaceStyle.Normal);
                        this.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(mTheme.TextFontSize, Context));
                        break;
                    default:
                        this.TextSize = mTheme.TextFontSize;
                        this.SetTypeface(mTheme.TextFont, TypefaceStyle.Normal);
                        this.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(mTheme.TextFontSize, Context));
                        break;
                }
            }
        }
        #endregion

        #endregion

        #region --Attributtes--
        LabelType mLabelType = LabelType.Text;
        /// <summary>
        /// Theme read at construction; later Type changes reuse it rather than reading
        /// BookItApp.Theme again.
        /// </summary>
        Helpers.ThemeHelper.ThemeSetting mTheme;
        #endregion

    }
}
