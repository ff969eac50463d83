// Stand-in of Android's android.util (stubs/Android): Log to stderr, Base64, TypedValue, DisplayMetrics, IAttributeSet.
namespace Android.Util
{
	public interface IAttributeSet : Android.Runtime.IJavaObject
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
		string GetAttributeValue(string namespace_, string name);
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
		Pt = 3,
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Density { get; set; }
		public float ScaledDensity { get; set; }
		public float Xdpi { get; set; }
	}

	public class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
		{
			ComplexUnitType.Dip => value * metrics.Density,
			ComplexUnitType.Sp => value * metrics.ScaledDensity,
			ComplexUnitType.Pt => value * metrics.Xdpi / 72f,
			_ => value,
		};
	}

	public static class Log
	{
		/// <summary>
		/// Writes to standard error instead of logcat and always returns 0, where Android's Log
		/// returns the number of bytes written.
		/// </summary>
		static int Write(string level, string tag, string msg) { Console.Error.WriteLine($"{level}/{tag}: {msg}"); return 0; }
		public static int Debug(string tag, string msg) => Write("D", tag, msg);
	}

	[Flags]
	public enum Base64Flags
	{
		Default = 0,
		NoPadding = 1,
		NoWrap = 2,
		Crlf = 4,
		UrlSafe = 8,
		NoClose = 16,
	}

	public static class Base64
	{
		public static byte[] Decode(string str, Base64Flags flags)
		{
			var s = new string(str.Where(c => !char.IsWhiteSpace(c)).ToArray()).Replace('-', '+').Replace('_', '/');
			return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
		}

		// DEFAULT wraps lines at 76 characters and ends with a newline, as Android does.
		public static string EncodeToString(byte[] input, Base64Flags flags)
		{
			var s = Convert.ToBase64String(input);
			if (flags.HasFlag(Base64Flags.UrlSafe)) { s = s.Replace('+', '-').Replace('/', '_'); }
			if (flags.HasFlag(Base64Flags.NoPadding)) { s = s.TrimEnd('='); }
			if (flags.HasFlag(Base64Flags.NoWrap) || s.Length == 0) { return s; }
			var nl = flags.HasFlag(Base64Flags.Crlf) ? "\r\n" : "\n";
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i += 76) { sb.Append(s, i, Math.Min(76, s.Length - i)).Append(nl); }
			return sb.ToString();
		}
	}
}
