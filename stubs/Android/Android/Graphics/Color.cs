// Stand-in of Android's Android.Graphics.Color (stubs/Android): an ARGB value with Xamarin's statics, parsing and int conversion.
namespace Android.Graphics
{
	public struct Color : IEquatable<Color>
	{
		readonly int mArgb;

		public Color(int argb) { mArgb = argb; }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { mArgb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff); }
		public Color(byte r, byte g, byte b) : this((int)r, g, b, 255) { }
		public Color(byte r, byte g, byte b, byte a) : this((int)r, g, b, a) { }

		public byte A => (byte)(mArgb >> 24);
		public byte R => (byte)(mArgb >> 16);
		public byte G => (byte)(mArgb >> 8);
		public byte B => (byte)mArgb;
		public int ToArgb() => mArgb;

		public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
		public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
		public static int GetAlphaComponent(int color) => (color >> 24) & 0xff;
		public static int GetRedComponent(int color) => (color >> 16) & 0xff;
		public static int GetGreenComponent(int color) => (color >> 8) & 0xff;
		public static int GetBlueComponent(int color) => color & 0xff;

		// Accepts #RRGGBB, #AARRGGBB and the names Android knows; anything else throws as Android does.
		public static Color ParseColor(string colorString)
		{
			if (!string.IsNullOrEmpty(colorString) && colorString[0] == '#')
			{
				var hex = colorString.Substring(1);
				// NumberStyles.HexNumber lets leading and trailing spaces through, so "#  FFFF" is
				// taken as 0xFF00FFFF here, where Android throws.
				if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out uint v))
				{
					return new Color((int)(hex.Length == 6 ? v | 0xff000000 : v));
				}
			}
			else if (colorString != null && sNames.TryGetValue(colorString.ToLowerInvariant(), out uint named))
			{
				return new Color((int)named);
			}
			throw new ArgumentException("Unknown color");
		}

		/// <summary>
		/// Android's parseColor also knows aqua, fuchsia, grey, darkgrey, lightgrey, lime, maroon,
		/// navy, olive, purple, silver and teal; those names throw here.
		/// </summary>
		static readonly Dictionary<string, uint> sNames = new()
		{
			["black"] = 0xFF000000, ["darkgray"] = 0xFF444444, ["gray"] = 0xFF888888, ["lightgray"] = 0xFFCCCCCC,
			["white"] = 0xFFFFFFFF, ["red"] = 0xFFFF0000, ["green"] = 0xFF00FF00, ["blue"] = 0xFF0000FF,
			["yellow"] = 0xFFFFFF00, ["cyan"] = 0xFF00FFFF, ["magenta"] = 0xFFFF00FF, ["transparent"] = 0,
		};

		public static Color Transparent => new Color(0);
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color Blue => new Color(unchecked((int)0xFF0000FF));
		public static Color Green => new Color(unchecked((int)0xFF008000));
		public static Color Gray => new Color(unchecked((int)0xFF808080));
		public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
		public static Color DarkGray => new Color(unchecked((int)0xFFA9A9A9));

		public static implicit operator int(Color c) => c.mArgb;
		public static bool operator ==(Color a, Color b) => a.mArgb == b.mArgb;
		public static bool operator !=(Color a, Color b) => a.mArgb != b.mArgb;
		public bool Equals(Color other) => mArgb == other.mArgb;
		public override bool Equals(object obj) => obj is Color c && c.mArgb == mArgb;
		public override int GetHashCode() => mArgb;
		public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";
	}
}
