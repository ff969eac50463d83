/*
 * Reads a whole file bundled in the app's assets into a string, closing the asset stream when
 * done.
 */
using Android.Content;
using System.IO;
using System.Net.Mail;
using Android.Widget;

namespace TelleLio.AndroidNS.Helpers
{
  public class AssetHelper
    {
        public static string ReadFile(string fileName, Context ctx)
        {
            using (var sr = new StreamReader(ctx.Assets.Open(fileName)))
            {
                return sr.ReadToEnd();
            }
        }

    }
}
