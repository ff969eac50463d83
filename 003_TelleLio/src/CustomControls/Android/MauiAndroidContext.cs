using Microsoft.Maui;

namespace CustomControls.Android
{
	/// <summary>
	/// The Context that MAUI's Android build gives a MauiContext and a handler, here taken from the
	/// Activity that BookItApp.GetMauiApp registers as a service.
	/// </summary>
	public static class MauiAndroidContext
	{
		extension(IMauiContext pMauiContext)
		{
			public global::Android.Content.Context Context => pMauiContext?.Services.GetService(typeof(global::Android.App.Activity)) as global::Android.Content.Context;
		}

		extension(IElementHandler pHandler)
		{
			public global::Android.Content.Context Context => pHandler.MauiContext.Context;
		}
	}
}
