// Stand-in of Android's Bitmap and BitmapFactory (stubs/Android): no pixels; a bitmap keeps its size and the encoded image it came from, which Compress writes back (a blank PNG when it has none).
using System.IO.Compression;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		public enum Config { Alpha8, Rgb565, Argb4444, Argb8888 }

		public enum CompressFormat { Jpeg, Png, Webp }

		internal byte[] mEncoded;
		Config mConfig;

		internal Bitmap(int width, int height, Config config, byte[] encoded) { Width = width; Height = height; mConfig = config; mEncoded = encoded; }

		public int Width { get; }
		public int Height { get; }
		public bool IsRecycled { get; private set; }
		public int ByteCount => Width * Height * (mConfig == Config.Argb8888 ? 4 : mConfig == Config.Alpha8 ? 1 : 2);
		public Config GetConfig() => mConfig;
		public void Recycle() => IsRecycled = true;
		/// <summary>
		/// Unlike Android, which converts the pixels to the new config, the copy only takes the new
		/// config for ByteCount and shares this bitmap's encoded image; isMutable is ignored.
		/// </summary>
		public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Width, Height, config, mEncoded);

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0) { throw new ArgumentException("width and height must be > 0"); }
			return new Bitmap(width, height, config, null);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			if (dstWidth <= 0 || dstHeight <= 0) { throw new ArgumentException("width and height must be > 0"); }
			// The size changes but the encoded image stays the source's, unscaled, so Compress
			// writes the source's original bytes rather than a dstWidth by dstHeight image; filter
			// is ignored.
			return new Bitmap(dstWidth, dstHeight, src.mConfig, src.mEncoded);
		}

		/// <summary>
		/// Android encodes the pixels in the requested format at the given quality; here format and
		/// quality are ignored and the stored encoded bytes are written as they are, or a fully
		/// transparent PNG of this size when the bitmap has none, so a JPEG request can yield PNG
		/// bytes.
		/// </summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (IsRecycled) { throw new InvalidOperationException("Can't compress a recycled bitmap"); }
			var data = mEncoded ?? BlankPng(Width, Height);
			stream.Write(data, 0, data.Length);
			return true;
		}

		static byte[] BlankPng(int w, int h)
		{
			var raw = new byte[(w * 4 + 1) * h];
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) { zs.Write(raw); }
			var ms = new MemoryStream();
			ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var ihdr = new byte[13];
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
			ihdr[8] = 8; ihdr[9] = 6;
			Chunk(ms, "IHDR", ihdr);
			Chunk(ms, "IDAT", z.ToArray());
			Chunk(ms, "IEND", Array.Empty<byte>());
			return ms.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var buf = new byte[data.Length + 4];
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, buf, 0);
			data.CopyTo(buf, 4);
			var len = new byte[4];
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(len, data.Length);
			s.Write(len);
			s.Write(buf);
			uint crc = 0xffffffff;
			foreach (var b in buf) { crc ^= b; for (int k = 0; k < 8; k++) { crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1; } }
			System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(len, ~crc);
			s.Write(len);
		}
	}

	public class BitmapFactory : Java.Lang.Object
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
			public string OutMimeType { get; set; }
			public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

		// Reads the size from the image header (PNG, JPEG, GIF, BMP, WebP); data that is no image gives null as on Android.
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			if (data == null) { return null; }
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			var size = ReadSize(bytes, out string mime);
			if (opts != null) { opts.OutWidth = size?.w ?? -1; opts.OutHeight = size?.h ?? -1; opts.OutMimeType = mime; }
			if (size == null || opts?.InJustDecodeBounds == true) { return null; }
			int sample = Math.Max(1, opts?.InSampleSize ?? 1);
			return new Bitmap(Math.Max(1, size.Value.w / sample), Math.Max(1, size.Value.h / sample), opts?.InPreferredConfig ?? Bitmap.Config.Argb8888, bytes);
		}

		public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			if (stream == null) { return null; }
			var ms = new MemoryStream();
			stream.CopyTo(ms);
			var b = ms.ToArray();
			return DecodeByteArray(b, 0, b.Length, opts);
		}

		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (!File.Exists(pathName)) { return null; }
			var b = File.ReadAllBytes(pathName);
			return DecodeByteArray(b, 0, b.Length, opts);
		}

		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => DecodeResource(res, id, null);

		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
		{
			using var s = res.OpenRawResource(id);
			return DecodeStream(s, null, opts);
		}

		static (int w, int h)? ReadSize(byte[] b, out string mime)
		{
			mime = null;
			static int Be16(byte[] a, int i) => (a[i] << 8) | a[i + 1];
			static int Le16(byte[] a, int i) => a[i] | (a[i + 1] << 8);
			static int Be32(byte[] a, int i) => (a[i] << 24) | (a[i + 1] << 16) | (a[i + 2] << 8) | a[i + 3];
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') { mime = "image/png"; return (Be32(b, 16), Be32(b, 20)); }
			if (b.Length >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F') { mime = "image/gif"; return (Le16(b, 6), Le16(b, 8)); }
			if (b.Length >= 26 && b[0] == 'B' && b[1] == 'M') { mime = "image/bmp"; return (BitConverter.ToInt32(b, 18), Math.Abs(BitConverter.ToInt32(b, 22))); }
			if (b.Length >= 30 && b[0] == 'R' && b[1] == 'I' && b[8] == 'W' && b[9] == 'E' && b[10] == 'B' && b[11] == 'P')
			{
				mime = "image/webp";
				if (b[15] == ' ') { return (Le16(b, 26) & 0x3fff, Le16(b, 28) & 0x3fff); }
				if (b[15] == 'L') { int v = b[21] | (b[22] << 8) | (b[23] << 16) | (b[24] << 24); return ((v & 0x3fff) + 1, ((v >> 14) & 0x3fff) + 1); }
				return ((b[24] | (b[25] << 8) | (b[26] << 16)) + 1, (b[27] | (b[28] << 8) | (b[29] << 16)) + 1);
			}
			if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
			{
				mime = "image/jpeg";
				for (int i = 2; i + 9 < b.Length;)
				{
					if (b[i] != 0xFF) { i++; continue; }
					int m = b[i + 1];
					if (m == 0xFF || m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i++; continue; }
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { return (Be16(b, i + 7), Be16(b, i + 5)); }
					i += 2 + Be16(b, i + 2);
				}
			}
			mime = null;
			return null;
		}
	}
}
