/*
 * Reads a content Uri into a byte array and derives a display file name from it.
 */
using System;
using System.IO;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Widget;

namespace TelleLio.AndroidNS.Helpers
{
	public class FileHelper
	{
		public static string GetFileNameFromUri(Android.Net.Uri uri){

			string fileName = "";

			string filePath = uri.LastPathSegment;
			// A null or empty last segment gives "", and otherwise the text after its final '/' is
			// used, so "Docs/a.pdf" gives "a.pdf".
			if (filePath != null && filePath.Length > 0)
			{
				if (filePath.Contains ("/"))
				{
					string[] split = filePath.Split('/');
					fileName = split[split.Length - 1];
				}
				else
				{
					fileName = filePath;
				}
			}
			else
			{
				fileName = "";
			}

			return fileName;
		}

		/// <summary>
		/// Returns null and shows a toast if opening or reading the stream throws.
		/// </summary>
		public static byte[] GetBytesForFileUri(Context ctx, Android.Net.Uri uri)
		{
			byte[] bytes = null;
			try
			{
				using (Stream inputStream = ctx.ContentResolver.OpenInputStream (uri))
				{
					bytes = getBytes (inputStream);
					inputStream.Close ();
				}
			}
			catch (Exception)
			{
				Toast.MakeText (ctx, "Failed to process file", ToastLength.Short).Show ();
			}

			return bytes;
		}

		/// <summary>
		/// Copies the stream in 16 KB chunks until Read returns 0.
		/// </summary>
		private static byte[] getBytes(Stream inputStream)
		{
			byte[] buffer = new byte[16*1024];
			using (MemoryStream bytes = new MemoryStream ())
			{
				int length;
				while ((length = inputStream.Read (buffer, 0, buffer.Length)) > 0)
				{
					bytes.Write (buffer, 0, length);
				}

				return bytes.ToArray ();
			}
		}
	}
}
