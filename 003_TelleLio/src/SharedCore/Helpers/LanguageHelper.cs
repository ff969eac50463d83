/*
 * Maps the device locale to a Canadian culture code and looks up Android string resources by name
 * through an Activity.
 */
using System;
using System.Text;
using Android.Content.Res;
using Android.Widget;
using SQLite;
using Android.App;
using TelleLio.AndroidNS;
using Google.Android.Material.Snackbar;
using static Android.Renderscripts.ScriptGroup;
using Android.Content;

namespace SharedCore.Helpers
{
    public class LanguageHelper
    {

        public static string GetDeviceLanguage()
        {
            string deviceCultureInfo = "en-CA";

            // Only the language part is checked, so "fr" gives "fr-CA" and any other language,
            // such as "de", keeps the "en-CA" default.
            string Culture = Java.Util.Locale.Default.Language;
            if (Culture.Equals("en"))
                deviceCultureInfo = "en-CA";
            if (Culture.Equals("fr"))
                deviceCultureInfo = "fr-CA";

            return deviceCultureInfo;
        }

        public static string GetStringShared(string code, object context)
        {
          
            string value = ""; 

            if (context!=null)
            {
                Activity activity = (Activity)context;
                // The context must be an Activity or the cast throws; a null context returns the
                // empty string. GetIdentifier returns 0 for an unknown name, and GetString then
                // throws.
                int resId = activity.Resources.GetIdentifier(code, "string", activity.PackageName);
                value = activity.Resources.GetString(resId);
            }

            return value;
        }
        



    }
}
