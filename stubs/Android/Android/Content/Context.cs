// Stand-in of android.content.Context/ContextWrapper (stubs/Android): app services backed by the in-process host.
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0,
		WorldReadable = 1,
		WorldWriteable = 2,
		Append = 32768,
		MultiProcess = 4,
	}

	[Flags]
	public enum Bind
	{
		None = 0,
		AutoCreate = 1,
	}

	public abstract partial class Context : Java.Lang.Object
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string InputMethodService = "input_method";
		public const string NotificationService = "notification";
		public const string TelephonyService = "phone";
		public const string LocationService = "location";
		public const string ConnectivityService = "connectivity";
		public const string ClipboardService = "clipboard";
		public const string ActivityService = "activity";
		public const string WindowService = "window";
		public const string AlarmService = "alarm";
		public const string VibratorService = "vibrator";
		public const string AudioService = "audio";
		public const string DownloadService = "download";
		public const string WifiService = "wifi";

		protected Context() { }
		protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual Context ApplicationContext => Android.App.Application.Context;
		public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;
		public virtual string PackageName => HostCore.PackageName;
		public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;
		public virtual ContentResolver ContentResolver => ContentResolver.Instance;
		public virtual Android.Content.Res.AssetManager Assets => Android.Content.Res.AssetManager.Instance;
		public virtual Android.Content.PM.ApplicationInfo ApplicationInfo => new Android.Content.PM.ApplicationInfo { PackageName = PackageName };
		public virtual Looper MainLooper => Looper.MainLooper;
		public virtual Android.Content.Res.Resources.Theme Theme => new Android.Content.Res.Resources.Theme();
		public virtual Java.IO.File FilesDir => Dir("files");
		public virtual Java.IO.File CacheDir => Dir("cache");
		public virtual Java.IO.File ExternalCacheDir => Dir("external/cache");

		internal static Java.IO.File Dir(string pName)
		{
			var path = System.IO.Path.Combine(HostCore.DataDir, pName);
			System.IO.Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		public virtual Java.IO.File GetExternalFilesDir(string type) => Dir(type == null ? "external/files" : "external/files/" + type);
		public virtual Java.IO.File GetDir(string name, FileCreationMode mode) => Dir("app_" + name);
		public virtual System.IO.Stream OpenFileOutput(string name, FileCreationMode mode) => new System.IO.FileStream(System.IO.Path.Combine(FilesDir.AbsolutePath, name), mode == FileCreationMode.Append ? System.IO.FileMode.Append : System.IO.FileMode.Create);
		public virtual System.IO.Stream OpenFileInput(string name) => System.IO.File.OpenRead(System.IO.Path.Combine(FilesDir.AbsolutePath, name));

		public string GetString(int resId) => Resources.GetString(resId);
		public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
		public Java.Lang.ICharSequence GetText(int resId) => new Java.Lang.String(Resources.GetString(resId));
		public Android.Graphics.Color GetColor(int id) => Resources.GetColor(id, null);
		public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id, null);
		public Android.Content.Res.ColorStateList GetColorStateList(int id) => Resources.GetColorStateList(id, null);

		public virtual Java.Lang.Object GetSystemService(string name) => HostCore.GetSystemService(this, name);
		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

		public virtual void StartActivity(Intent intent) => HostCore.StartActivity(this, intent, -1, null);
		/// <summary>
		/// The options bundle is ignored here, whereas Android applies the launch options it
		/// carries.
		/// </summary>
		public virtual void StartActivity(Intent intent, Bundle options) => StartActivity(intent);
		public virtual ComponentName StartService(Intent service) => HostCore.StartService(this, service);
		/// <summary>
		/// This only starts the service as StartService does, while Android also expects the
		/// service to call StartForeground soon after.
		/// </summary>
		public virtual ComponentName StartForegroundService(Intent service) => StartService(service);
		public virtual bool StopService(Intent service) => HostCore.StopService(service);
		public virtual void SendBroadcast(Intent intent) => HostCore.SendBroadcast(intent, false);
		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => HostCore.RegisterReceiver(this, receiver, filter, false);
		/// <summary>
		/// The flags argument is ignored here, unlike Android, which uses it to set whether the
		/// receiver is exported.
		/// </summary>
		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ActivityFlags flags) => RegisterReceiver(receiver, filter);
		public virtual void UnregisterReceiver(BroadcastReceiver receiver) => HostCore.UnregisterReceiver(receiver, false);
		/// <summary>
		/// Every permission check returns Granted, unlike Android, which returns Denied for any
		/// permission the app has not been granted.
		/// </summary>
		public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) => Android.Content.PM.Permission.Granted;
		public virtual Android.Content.PM.Permission CheckCallingOrSelfPermission(string permission) => Android.Content.PM.Permission.Granted;
		public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags) { }
		public virtual void RevokeUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags) { }
		/// <summary>
		/// The attrs argument is ignored. The returned TypedArray yields only the defaults passed
		/// to its getters, whereas Android resolves the values from the attribute set and theme.
		/// </summary>
		public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => new Android.Content.Res.TypedArray(set);
		public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new Android.Content.Res.TypedArray(set);
		public Android.Content.Res.TypedArray ObtainStyledAttributes(int[] attrs) => new Android.Content.Res.TypedArray(null);
	}

	public partial class ContextWrapper : Context
	{
		public ContextWrapper(Context @base) { BaseContext = @base; }
		protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		public Context BaseContext { get; private set; }
		protected virtual void AttachBaseContext(Context @base) { BaseContext = @base; }
	}
}

namespace Android.Views
{
	public partial class ContextThemeWrapper : Android.Content.ContextWrapper
	{
		public ContextThemeWrapper() : base(null) { }
		/// <summary>
		/// The themeResId is dropped, unlike Android, which applies that theme to the wrapper.
		/// </summary>
		public ContextThemeWrapper(Android.Content.Context @base, int themeResId) : base(@base) { }
		protected ContextThemeWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		/// <summary>
		/// Empty body: unlike Android, setting a theme here has no effect.
		/// </summary>
		public virtual void SetTheme(int resid) { }
	}
}
