/*
 * Builds and applies the app's colour and font theme. GetThemeById reads the embedded Theme.xml
 * from the SharedCore assembly into a ThemeSetting, which callers reach through BookItApp.Theme.
 * The other static methods either read that setting or take colours directly, and push them onto
 * toolbars and their children, header and tab bars, tab dots, and whole view trees for fonts. The
 * colour helpers return new Color values derived from the one given. Several methods walk child
 * views and decide by runtime type which colour, tint or font each view receives.
 */
using System;
using System.Reflection;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using TelleLio.AndroidNS.Helpers;

using Google.Android.Material;

using SharedCore;
using static SharedCore.ResourceLoader;
using SharedCore.Helpers;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Tabs;
using Java.Net;
using Android.Graphics.Drawables;
using Android.Transitions;

namespace TelleLio.AndroidNS.Helpers
{
    public class ThemeHelper
    {
        /// <summary>
        /// A plain holder of theme values. GetThemeById fills every colour, font and size, but
        /// leaves IsStatusBarDefault and ThemeId at their defaults.
        /// </summary>
        public class ThemeSetting
        {
            public int WindowBackground;
            public bool HasLoginBackgroundImage;
            public bool HasMenuBackgroundImage;
            public Color MenuBackgroundColor;
            public int LoginBackground;
            public Color LoginBackgroundColor;

            public Color TitleColor;
            public Color PrimaryColor;
            /// <summary>
            /// A light grey default that stays in place until GetThemeById overwrites it from
            /// Theme.xml.
            /// </summary>
            public Color PrimaryTextColor = new Color(225, 225, 225);
            public Color ActionColor;
            public Color ActionTextColor = new Color(225, 225, 225);
            public Color LoginTextColor;
            public Color LoginButtonColor;
            public Color LoginButtonTextColor;
            public Color RegisterButtonColor;
            public Color RegisterButtonTextColor;

            public Color NavBarColor;
            public Color NavBarTextColor;
            public Color TabBarColor;
            public Color TabBarTextColor;
            public bool IsStatusBarDefault;


            public Android.Graphics.Typeface TitleFont;
            public Android.Graphics.Typeface SubtitleFont;
            public Android.Graphics.Typeface TextFont;

            public float TitleFontSize;
            public float SubtitleFontSize;
            public float TextFontSize;

            public Android.Graphics.Color BGDefault;
            public Android.Graphics.Color BGInfo;
            public Android.Graphics.Color BGWarning;
            public Android.Graphics.Color BGError;
            public Android.Graphics.Color BGSuccess;
            public Android.Graphics.Color BGPending;

            public Android.Graphics.Color iOSLinkColor;
            public int ThemeId;
        }

        /// <summary>
        /// Scales only the alpha channel and keeps RGB. The product is rounded to nearest with ties
        /// to even: alpha 255 with pAlpha 0.5 gives 127.5, which rounds to 128.
        /// </summary>
        public static Android.Graphics.Color GetColorWithAlpha(Android.Graphics.Color pColor, float pAlpha)
        {
            var color = Color.Argb((int)Math.Round(Color.GetAlphaComponent(pColor) * pAlpha),
                                      Color.GetRedComponent(pColor),
                                      Color.GetGreenComponent(pColor),
                                      Color.GetBlueComponent(pColor));
            return color;
        }


        /// <summary>
        /// Inverts each colour channel and keeps alpha; for example R 200, G 30, B 0 becomes R 55,
        /// G 225, B 255.
        /// </summary>
        public static Color GetReverseColor(Android.Graphics.Color pColor)
        {
            byte r = pColor.R;
            byte g = pColor.G;
            byte b = pColor.B;
            byte a = pColor.A;
            Color color = new Color(255 - r, 255 - g, 255 - b, a);
            return color;
        }

        /// <summary>
        /// Keeps RGB and replaces alpha with a fixed 175 whatever the input's alpha, so a colour
        /// that was more transparent comes back more opaque.
        /// </summary>
        public static Android.Graphics.Color GetColorTransparent(Android.Graphics.Color pColor)
        {
            byte r = pColor.R;
            byte g = pColor.G;
            byte b = pColor.B;
            byte a = pColor.A;
            Color color = new Color(r, g, b, (byte)175);
            return color;
        }
        /// <summary>
        /// Recurses through the view tree. Text views get the theme's text size and a font chosen
        /// by their current style: bold ones get SubtitleFont, others TextFont. Any child that is
        /// not a text view but is a ViewGroup is walked in turn; ctx is only passed down.
        /// </summary>
        public static void SetCustomFont(ViewGroup vg, Context ctx)
        {
            ThemeSetting theme = BookItApp.Theme;
            Android.Graphics.Typeface font = theme.TextFont;
            Android.Graphics.Typeface FontBold = theme.SubtitleFont;
            int childCount = vg.ChildCount;
            for (int i = 0; i < childCount; i++)
            {
                View child = vg.GetChildAt(i);
                if (child is TextView || (child is Button && !(child is LoadingButton)) || child is EditText)
                {
                    TextView text = (TextView)child;
                    // A null Typeface has no style, so it compares unequal to Bold and gets
                    // TextFont.
                    text.Typeface = text.Typeface?.Style == Android.Graphics.TypefaceStyle.Bold ? FontBold : font;
                    text.TextSize = theme.TextFontSize;

                    // EditText fields then override that choice with SubtitleFont, whatever their
                    // style, and get black hint text.
                    if (child is EditText)
                    {
                        ((child as EditText)).SetHintTextColor(Color.Black);

                        (child as EditText).Typeface = FontBold;
                        continue;
                    }
                }
                else if (child is ViewGroup)
                {
                    SetCustomFont((ViewGroup)child, ctx);
                }
            }
        }


        /// <summary>
        /// The fixed status colours are set first; every other value comes from Theme.xml. A
        /// missing key throws KeyNotFoundException and a malformed colour string makes ParseColor
        /// throw, so the file must supply each key read below.
        /// </summary>
        public static ThemeSetting GetThemeById(Context ctx)
        {
            ThemeSetting result = new ThemeHelper.ThemeSetting();


            result.BGDefault = Color.ParseColor("#424242");
            result.BGInfo = Color.ParseColor("#424242");
            result.BGWarning = Color.ParseColor("#FACC2E");
            result.BGError = Color.ParseColor("#F26051");
            result.BGSuccess = Color.ParseColor("#20DA9B");
            result.BGPending = Color.ParseColor("#c7c7cc");

            result.iOSLinkColor = Color.ParseColor("#007AFF");

            var themeSettings = SharedStaticHelper.XmlToDictionary(GetEmbeddedResourceString(Assembly.GetAssembly(typeof(SharedCore.ResourceLoader)), "Theme.xml"));

            result.TitleColor = Color.ParseColor(themeSettings["TitleColor"]);
            result.PrimaryColor = Color.ParseColor(themeSettings["PrimaryColor"]);
            result.PrimaryTextColor = Color.ParseColor(themeSettings["PrimaryTextColor"]);
            result.ActionColor = Color.ParseColor(themeSettings["ActionColor"]);
            result.ActionTextColor = Color.ParseColor(themeSettings["ActionTextColor"]);
            result.NavBarColor = Color.ParseColor(themeSettings["NavBarColor"]);
            result.NavBarTextColor = Color.ParseColor(themeSettings["NavBarTextColor"]);
            result.TabBarColor = Color.ParseColor(themeSettings["TabBarColor"]);
            result.TabBarTextColor = Color.ParseColor(themeSettings["TabBarTextColor"]);
            // TryParse leaves false when the value is not a boolean.
            Boolean.TryParse(themeSettings["IsBGImage"], out result.HasMenuBackgroundImage);
            Boolean.TryParse(themeSettings["IsLoginBGImage"], out result.HasLoginBackgroundImage);

            bool.TryParse(themeSettings["IsBarStyleDefault"], out bool isStausBarDefa);

            result.MenuBackgroundColor = Color.ParseColor(themeSettings["BackgroundColors"]);
            // Both backgrounds resolve the same drawable name in this package; GetIdentifier
            // returns 0 when no such drawable exists.
            result.WindowBackground = ctx.Resources.GetIdentifier("theme1", "drawable", ctx.PackageName);
            result.LoginBackground = ctx.Resources.GetIdentifier("theme1", "drawable", ctx.PackageName);

            result.LoginBackgroundColor = Color.ParseColor(themeSettings["LoginBackgroundColors"]);
            result.LoginTextColor = Color.ParseColor(themeSettings["LoginTextColor"]);

            result.LoginButtonColor = Color.ParseColor(themeSettings["LoginButtonColor"]);
            result.LoginButtonTextColor = Color.ParseColor(themeSettings["LoginButtonTextColor"]);

            result.RegisterButtonColor = Color.ParseColor(themeSettings["RegisterButtonColor"]);
            result.RegisterButtonTextColor = Color.ParseColor(themeSettings["RegisterButtonTextColor"]);

            // Fonts load from assets/fonts/<name>.ttf, with the name taken from Theme.xml.
            result.TitleFont = Typeface.CreateFromAsset(ctx.Assets, "fonts/" + themeSettings["TitleFontName"] + ".ttf");
            result.SubtitleFont = Typeface.CreateFromAsset(ctx.Assets, "fonts/" + themeSettings["SubtitleFontName"] + ".ttf");
            result.TextFont = Typeface.CreateFromAsset(ctx.Assets, "fonts/" + themeSettings["TextFontName"] + ".ttf");

            // An unparsable size leaves 0, which the adjustment below then makes negative.
            Single.TryParse(themeSettings["TitleFontSize"], out result.TitleFontSize);
            Single.TryParse(themeSettings["SubtitleFontSize"], out result.SubtitleFontSize);
            Single.TryParse(themeSettings["TextFontSize"], out result.TextFontSize);


            // Sizes are reduced from the configured values; for example TitleFontSize 20 becomes
            // 19 and TextFontSize 16 becomes 14.
            result.TitleFontSize -= 1;
            result.SubtitleFontSize -= 1;
            result.TextFontSize -= 2;

            return result;
        }


        /// <summary>
        /// Depends on the header bar layout: its child at index 1 must be a TextView or the cast
        /// throws. Image ids not found inside headerBar or navBar are skipped by the null checks in
        /// the tint helpers. Header icons take PrimaryTextColor and tab icons take TabBarTextColor.
        /// </summary>
        public static void SetTheme(ThemeSetting theme, TextView videosBar, TextView photosBar, TextView blogsBar, RelativeLayout headerBar, LinearLayout navBar, Activity activity)
        {
            int index = 1;
            SetTextViewTextColour(theme.PrimaryTextColor, (TextView)headerBar.GetChildAt(index));
            SetImageViewTint(theme.PrimaryTextColor, headerBar.FindViewById<ImageView>(Resource.Id.headerbar_main_reverselayout_imageview));
            SetImageViewTint(theme.PrimaryTextColor, headerBar.FindViewById<ImageView>(Resource.Id.headerbar_main_notification_imageview));
            SetImageViewTint(theme.PrimaryTextColor, headerBar.FindViewById<ImageView>(Resource.Id.headerbar_main_appointment_imageview));

            SetImageViewTint(theme.TabBarTextColor, navBar.FindViewById<ImageView>(Resource.Id.navbar_main_btn_home));
            SetImageViewTint(theme.TabBarTextColor, navBar.FindViewById<ImageView>(Resource.Id.navbar_main_btn_store));
            SetImageViewTint(theme.TabBarTextColor, navBar.FindViewById<ImageView>(Resource.Id.navbar_main_btn_bag));
            SetImageViewTint(theme.TabBarTextColor, navBar.FindViewById<ImageView>(Resource.Id.navbar_main_btn_appointments));
            SetImageViewTint(theme.TabBarTextColor, navBar.FindViewById<ImageView>(Resource.Id.navbar_main_btn_more));

            navBar.SetBackgroundColor(theme.TabBarColor);
            headerBar.SetBackgroundColor(theme.PrimaryColor);

        }

        public static void SetDotControlDrawable(TabLayout pTabs, Context pCtx)
        {

            // Mutate gives these drawables their own state, so the tint and filter below do not
            // change other uses of the same resources.
            Android.Graphics.Drawables.Drawable selected = pCtx.GetDrawable(Resource.Drawable.CircleEx).Mutate();
            Android.Graphics.Drawables.Drawable defaultDot = pCtx.GetDrawable(Resource.Drawable.Circle).Mutate();

            selected.SetColorFilter(BookItApp.Theme.PrimaryColor, PorterDuff.Mode.SrcIn);
            selected.SetTint(BookItApp.Theme.PrimaryColor);
            defaultDot.SetTint(BookItApp.Theme.BGPending);
            // Icons change only on selection events, so each tab keeps its existing icon until the
            // selection first moves. Each event also gives the tab a new blank 10 by 10 pixel
            // custom view with 2 pixels of side padding.
            pTabs.TabSelected += (s, e) =>
            {
                e.Tab.SetIcon(selected);
                Android.Widget.FrameLayout.LayoutParams locLayoutParam = new Android.Widget.FrameLayout.LayoutParams(10, 10);
                View v = new View(pCtx);
                v.LayoutParameters = locLayoutParam;
                v.SetPadding(2, 0, 2, 0);
                e.Tab.SetCustomView(v);
            };

            pTabs.TabUnselected += (s, e) =>
            {
                e.Tab.SetIcon(defaultDot);
                Android.Widget.FrameLayout.LayoutParams locLayoutParam = new Android.Widget.FrameLayout.LayoutParams(10, 10);
                View v = new View(pCtx);
                v.LayoutParameters = locLayoutParam;
                v.SetPadding(2, 0, 2, 0);
                e.Tab.SetCustomView(v);
            };
        }

        /// <summary>
        /// Sets the background on the view itself and colours its direct children. TextViews get
        /// the text colour; ImageViews with a drawable get a mutated copy tinted with SrcIn, so the
        /// shape keeps its alpha but takes the text colour. When view is a Toolbar, it gets
        /// elevation 5 and each RelativeLayout child is walked again with pIsToolBarChildren true.
        /// That nested view is not a Toolbar, so recursion stops one level down.
        /// </summary>
        public static void SetViewColors(Context ctx, Color background, Color text, ViewGroup view, bool pIsToolBarChildren = false)
        {
            view.SetBackgroundColor(background);

            for (int i = 0; i < view.ChildCount; i++)
            {
                View v = view.GetChildAt(i);
                if (v is TextView)
                {
                    ((TextView)v).SetTextColor(text);
                }
                else if (v is ImageView)
                {
                    if (((ImageView)v).Drawable != null)
                    {
                        Drawable drawable = ((ImageView)v).Drawable.Mutate();
                        drawable.SetColorFilter(new PorterDuffColorFilter(text, PorterDuff.Mode.SrcIn));
                        ((ImageView)v).SetImageDrawable(drawable);
                    }
                }
                // In toolbar-child mode, TextViews (Buttons included) also get the subtitle font
                // and size, converted from dp to pixels for the Px unit, and button labels are
                // uppercased.
                if (pIsToolBarChildren)
                {
                    TextView act = v as TextView;
                    if (act != null)
                    {
                        act.SetTextColor(text);
                        act.SetTypeface(BookItApp.Theme.SubtitleFont, TypefaceStyle.Normal);
                        act.SetTextSize(global::Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(BookItApp.Theme.SubtitleFontSize, ctx));
                        if (v is Button && act.Text != null)
                        {
                            act.Text = act.Text.ToUpper();
                        }
                    }
                }
                if (view is AndroidX.AppCompat.Widget.Toolbar)
                {
                    view.Elevation = 5;
                    if (v is RelativeLayout)
                    {
                        SetViewColors(ctx, background, text, (ViewGroup)v, true);
                    }
                }
            }
        }

        /// <summary>
        /// FindViewById returns null for an id missing from the layout, so both helpers skip null
        /// views instead of throwing.
        /// </summary>
        static void SetImageViewTint(Color pColor, ImageView imageView)
        {
            if (imageView != null)
                imageView.SetColorFilter(pColor);

        }

        static void SetTextViewTextColour(Color pColor, TextView textView)
        {
            if (textView != null)
                textView.SetTextColor(pColor);

        }
    }
}
