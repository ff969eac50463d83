// Stand-in of android.content.pm (stubs/Android): package info of the running app; every permission is granted.
namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
		User = 2,
		Behind = 3,
		Sensor = 4,
		Nosensor = 5,
		SensorLandscape = 6,
		SensorPortrait = 7,
		FullSensor = 10,
		Locked = 14,
	}

	[Flags]
	public enum ConfigChanges
	{
		Mcc = 1,
		Mnc = 2,
		Locale = 4,
		Touchscreen = 8,
		Keyboard = 16,
		KeyboardHidden = 32,
		Navigation = 64,
		Orientation = 128,
		ScreenLayout = 256,
		UiMode = 512,
		ScreenSize = 1024,
		SmallestScreenSize = 2048,
		Density = 4096,
		LayoutDirection = 8192,
		FontScale = 1073741824,
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
		MetaData = 128,
		MatchDefaultOnly = 65536,
	}

	public class PackageItemInfo : Java.Lang.Object
	{
		public string Name { get; set; }
		public string PackageName { get; set; }
	}

	public class ApplicationInfo : PackageItemInfo
	{
		public string DataDir => Android.Host.HostCore.DataDir;
		public Android.OS.Bundle MetaData { get; set; } = new Android.OS.Bundle();
	}

	public class ActivityInfo : PackageItemInfo
	{
	}

	public class ResolveInfo : Java.Lang.Object
	{
		public ActivityInfo ActivityInfo { get; set; }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
		public long LongVersionCode { get; set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new();
		public const string FeatureCamera = "android.hardware.camera";
		public const string FeatureCameraAny = "android.hardware.camera.any";
		public const string FeatureTelephony = "android.hardware.telephony";
		public static string VersionName { get; set; } = "1.0";
		public static int VersionCode { get; set; } = 1;
		/// <summary>
		/// Any package name gets an answer here, while Android throws NameNotFoundException for a
		/// package that is not installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { PackageName = packageName, VersionName = VersionName, VersionCode = VersionCode, LongVersionCode = VersionCode };
		public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);
		/// <summary>
		/// Always empty, unlike Android, which lists the activities that can handle the intent.
		/// </summary>
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();
		/// <summary>
		/// Every feature is reported as present, whereas Android reports only those the device has.
		/// </summary>
		public bool HasSystemFeature(string name) => true;
		/// <summary>
		/// Always null, unlike Android, which returns the package's launcher intent when it has
		/// one.
		/// </summary>
		public Intent GetLaunchIntentForPackage(string packageName) => null;
		public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) => new ApplicationInfo { PackageName = packageName };
	}
}
