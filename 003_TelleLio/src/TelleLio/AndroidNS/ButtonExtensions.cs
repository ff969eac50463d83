/*
 * Toggles a button between enabled (full opacity, clickable) and disabled (half opacity, not
 * clickable) by setting Alpha, Clickable and Enabled together.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TelleLio.AndroidNS
{
    public static class ButtonExtensions
    {
        public static void EnableButton(this Button pBtn)
        {
            pBtn.Alpha = 1f;
            pBtn.Clickable = true;
            pBtn.Enabled = true;
        }

        public static void DisableButton(this Button pBtn)
        {
            pBtn.Alpha = 0.5f;
            pBtn.Clickable = false;
            pBtn.Enabled = false;
        }
    }
}
