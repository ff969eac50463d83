// Stand-in of android.content.res (stubs/Android): Resources over the host's resource table, Configuration, ColorStateList, AssetManager, TypedArray.
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Util;

namespace Android.Content.Res
{
	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
	}

	public partial class Resources : Java.Lang.Object
	{
		public static Resources System { get; } = new Resources();
		DisplayMetrics mMetrics;

		/// <summary>
		/// These are fixed values, while Android reports the real display's size and density.
		/// </summary>
		public DisplayMetrics DisplayMetrics => mMetrics ??= new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 2.625f, ScaledDensity = 2.625f };
		public Configuration Configuration { get; } = new Configuration();
		public string GetString(int id) => ResourceTable.String(id);
		public string GetString(int id, params Java.Lang.Object[] formatArgs) => JavaFormat.Format(GetString(id), formatArgs);
		public Java.Lang.ICharSequence GetText(int id) => new Java.Lang.String(GetString(id));
		public string[] GetStringArray(int id) => GetString(id).Split('\n');
		public Color GetColor(int id) => new Color(ResourceTable.Color(id));
		/// <summary>
		/// The theme is ignored here, whereas Android resolves theme attributes through it.
		/// </summary>
		public Color GetColor(int id, Theme theme) => GetColor(id);
		public ColorStateList GetColorStateList(int id) => ColorStateList.ValueOf(GetColor(id));
		public ColorStateList GetColorStateList(int id, Theme theme) => GetColorStateList(id);
		public Drawable GetDrawable(int id) => GetDrawable(id, null);
		public Drawable GetDrawable(int id, Theme theme) => ResourceTable.Lookup(id).Kind == "color" ? new ColorDrawable(GetColor(id)) : IsShape(id) ? new GradientDrawable() : new ColorDrawable(Color.Transparent);
		static bool IsShape(int id) => ResourceTable.Lookup(id) is ("drawable", string n) && global::System.IO.File.Exists(n = global::System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", n + ".xml")) && global::System.IO.File.ReadAllText(n).Contains("<shape");
		public float GetDimension(int id) => ResourceTable.Dimension(id, DisplayMetrics.Density);
		public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));
		public int GetDimensionPixelOffset(int id) => (int)GetDimension(id);
		/// <summary>
		/// Text that does not parse gives 0 here, while Android throws NotFoundException for an id
		/// that is not an integer.
		/// </summary>
		public int GetInteger(int id) => int.TryParse(GetString(id), out var i) ? i : 0;
		public bool GetBoolean(int id) => GetString(id) == "true";
		public string GetResourceEntryName(int id) => ResourceTable.Name(id);
		public string GetResourceName(int id) => HostCore.PackageName + ":" + ResourceTable.Lookup(id).Kind + "/" + ResourceTable.Name(id);
		public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.Id(defType, name);
		public Stream OpenRawResource(int id) => File.OpenRead(global::System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "raw", ResourceTable.Name(id) ?? ""));

		public class Theme : Java.Lang.Object
		{
			/// <summary>
			/// Empty body: unlike Android, the style is not applied.
			/// </summary>
			public void ApplyStyle(int resId, bool force) { }
			/// <summary>
			/// Always false here, whereas Android resolves the attribute from the theme.
			/// </summary>
			public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs) => false;
		}
	}

	public class Configuration : Java.Lang.Object
	{
		public int ScreenWidthDp { get; set; } = 411;
		public int ScreenHeightDp { get; set; } = 731;
		public Orientation Orientation { get; set; } = Orientation.Portrait;
		public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
		public float FontScale { get; set; } = 1;
		public int DensityDpi { get; set; } = 420;
		public void SetLocale(Java.Util.Locale locale) => Locale = locale;
	}

	public class ColorStateList : Java.Lang.Object
	{
		/// <summary>
		/// Only the first color is kept and the states are dropped.
		/// </summary>
		public ColorStateList(int[][] states, int[] colors) { DefaultColor = colors.Length > 0 ? colors[0] : 0; }
		public int DefaultColor { get; }
		public static ColorStateList ValueOf(Color color) => new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
		/// <summary>
		/// This ignores the state set and the default, always returning the first color. Android
		/// instead returns the color whose state spec matches.
		/// </summary>
		public int GetColorForState(int[] stateSet, int defaultColor) => DefaultColor;
		public override string ToString() => "#" + DefaultColor.ToString("X8");
	}

	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new();
		public Stream Open(string fileName) => File.OpenRead(global::System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
		public string[] List(string path) { var d = global::System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", path); return Directory.Exists(d) ? Directory.GetFileSystemEntries(d).Select(global::System.IO.Path.GetFileName).ToArray() : new string[0]; }
	}

	public class TypedArray : Java.Lang.Object
	{
		public TypedArray(IAttributeSet set) { }
		/// <summary>
		/// Each getter returns null or its default value, while Android reads the attribute values
		/// resolved for the view.
		/// </summary>
		public string GetString(int index) => null;
		public int GetInt(int index, int defValue) => defValue;
		public int GetInteger(int index, int defValue) => defValue;
		public bool GetBoolean(int index, bool defValue) => defValue;
		public float GetFloat(int index, float defValue) => defValue;
		public Color GetColor(int index, int defValue) => new Color(defValue);
		public float GetDimension(int index, float defValue) => defValue;
		public int GetDimensionPixelSize(int index, int defValue) => defValue;
		public int GetResourceId(int index, int defValue) => defValue;
		public Drawable GetDrawable(int index) => null;
		public bool HasValue(int index) => false;
		public void Recycle() { }
	}
}

namespace Android.Host
{
	internal static class JavaFormat
	{
		internal static string Format(string format, object[] args)
		{
			if (format == null || args == null || args.Length == 0) { return format; }
			int next = 0;
			return System.Text.RegularExpressions.Regex.Replace(format, @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([a-zA-Z%])", m =>
			{
				if (m.Groups[2].Value == "%") { return "%"; }
				if (m.Groups[2].Value == "n") { return "\n"; }
				int i = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
				return i < args.Length ? Convert.ToString(args[i] is Java.Lang.IValue v ? v.Value : args[i], global::System.Globalization.CultureInfo.CurrentCulture) : m.Value;
			});
		}
	}
}
