// Stand-in of androidx.core and androidx.localbroadcastmanager (stubs/Android): compat helpers, compat notifications, file provider, in-process local broadcasts.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id, null);
		public static int GetColor(Context context, int id) => context.Resources.GetColor(id, null).ToArgb();
		public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id) => context.Resources.GetColorStateList(id, null);
		public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
		public static void StartForegroundService(Context context, Intent intent) => context.StartService(intent);
		/// <summary>
		/// Only one directory is returned. Android returns one entry per storage volume.
		/// </summary>
		public static Java.IO.File[] GetExternalFilesDirs(Context context, string type) => new[] { context.GetExternalFilesDir(type) };
	}

	public class FileProvider : ContentProvider
	{
		/// <summary>
		/// This builds a plain file URI and ignores the authority, while the real FileProvider
		/// returns a content URI under that authority.
		/// </summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.Parse("file://" + file.AbsolutePath);
	}

	public abstract class ContentProvider : Java.Lang.Object
	{
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
		/// <summary>
		/// This is always false here, whatever the permission's history.
		/// </summary>
		public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => false;
		public static void FinishAffinity(Android.App.Activity activity) => activity.FinishAffinity();
	}

	public static class NotificationManagerCompat
	{
	}

	public partial class NotificationCompat
	{
		public const int PriorityMax = 2;
		public const int PriorityHigh = 1;
		public const int PriorityDefault = 0;
		public const int DefaultAll = -1;

		public abstract class Style : Java.Lang.Object
		{
			internal string Text;
		}

		public class BigTextStyle : Style
		{
			public BigTextStyle BigText(string cs) { Text = cs; return this; }
			public BigTextStyle SetBigContentTitle(string title) => this;
		}

		public class Builder : Java.Lang.Object
		{
			readonly Notification.Builder mB;
			string mBig;
			public Builder(Context context) { mB = new Notification.Builder(context); }
			public Builder(Context context, string channelId) { mB = new Notification.Builder(context, channelId); }
			public Builder SetAutoCancel(bool autoCancel) { mB.SetAutoCancel(autoCancel); return this; }
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
			public Builder SetContentTitle(string title) { mB.SetContentTitle(title); return this; }
			public Builder SetContentText(string text) { mB.SetContentText(text); return this; }
			public Builder SetContentIntent(PendingIntent intent) { mB.SetContentIntent(intent); return this; }
			public Builder SetDeleteIntent(PendingIntent intent) { mB.SetDeleteIntent(intent); return this; }
			public Builder SetStyle(Style style) { mBig = style?.Text; return this; }
			public Builder SetNumber(int number) { mB.SetNumber(number); return this; }
			public Builder SetPriority(int pri) => this;
			public Builder SetDefaults(int defaults) => this;
			public Builder SetChannelId(string channelId) { mB.SetChannelId(channelId); return this; }
			public Builder SetOngoing(bool ongoing) => this;
			public Notification Build() { var n = mB.Build(); if (mBig != null) { n.BigText = mBig; } return n; }
		}
	}
}

namespace AndroidX.LocalBroadcastManager.Content
{
	public sealed class LocalBroadcastManager : Java.Lang.Object
	{
		static readonly LocalBroadcastManager sInstance = new();
		public static LocalBroadcastManager GetInstance(Context context) => sInstance;
		public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => HostCore.RegisterReceiver(null, receiver, filter, true);
		public void UnregisterReceiver(BroadcastReceiver receiver) => HostCore.UnregisterReceiver(receiver, true);
		/// <summary>
		/// This returns true even when no receiver matches. The real method returns false in that
		/// case.
		/// </summary>
		public bool SendBroadcast(Intent intent) { HostCore.SendBroadcast(intent, true); return true; }
		public void SendBroadcastSync(Intent intent) => HostCore.SendBroadcast(intent, true);
	}
}
