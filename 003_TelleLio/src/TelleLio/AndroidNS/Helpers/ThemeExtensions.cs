/*
 * Extension-method forms of three ThemeHelper calls. Each passes its receiver and arguments to
 * ThemeHelper unchanged, so all behaviour lives there.
 */
using Android.Content;
using Android.Views;
using Google.Android.Material.Tabs;

namespace TelleLio.AndroidNS.Helpers
{
	/// ThemeHelper's calls in the extension form that some views use.
	public static class ThemeExtensions
	{
		/// <summary>
		/// The receiver becomes ThemeHelper's first argument, so a view group or tab layout can
		/// make the call directly.
		/// </summary>
		public static void SetCustomFont(this ViewGroup pView, Context pContext) => ThemeHelper.SetCustomFont(pView, pContext);
		public static void SetDotControlDrawable(this TabLayout pTabs, Context pContext) => ThemeHelper.SetDotControlDrawable(pTabs, pContext);
		public static Android.Graphics.Color GetColorWithAlpha(this Android.Graphics.Color pColor, float pAlpha) => ThemeHelper.GetColorWithAlpha(pColor, pAlpha);
	}
}
