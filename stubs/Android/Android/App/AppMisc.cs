// Stand-in of android.app attributes, services, notifications and pending intents (stubs/Android): notifications are recorded by the host.
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public string RoundIcon { get; set; }
		public string Name { get; set; }
		public bool Exported { get; set; }
		public bool NoHistory { get; set; }
		public bool Enabled { get; set; } = true;
		public ScreenOrientation ScreenOrientation { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public string ParentActivity { get; set; }
		public bool HardwareAccelerated { get; set; }
		public bool AlwaysRetainTaskState { get; set; }
		public bool ClearTaskOnLaunch { get; set; }
		public bool ExcludeFromRecents { get; set; }
		public string TaskAffinity { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
	public sealed class ApplicationAttribute : Attribute
	{
		public bool SupportsRtl { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool AllowBackup { get; set; }
		public bool Debuggable { get; set; }
		public bool LargeHeap { get; set; }
		public bool UsesCleartextTraffic { get; set; }
		public string Name { get; set; }
		public string NetworkSecurityConfig { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name { get; set; }
		public bool Exported { get; set; }
		public bool Enabled { get; set; } = true;
		public string Permission { get; set; }
		public string Process { get; set; }
		public string Label { get; set; }
		public bool DirectBootAware { get; set; }
		public ForegroundService ForegroundServiceType { get; set; }
	}

	[Flags]
	public enum ForegroundService
	{
		TypeNone = 0,
		TypeDataSync = 1,
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string DataMimeType { get; set; }
		public string DataPathPrefix { get; set; }
		public string[] DataSchemes { get; set; }
		public int Priority { get; set; }
		public bool AutoVerify { get; set; }
		public string Label { get; set; }
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true)]
	public sealed class UsesPermissionAttribute : Attribute
	{
		public UsesPermissionAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3,
	}

	public enum StartCommandResult
	{
		NotSticky = 2,
		Sticky = 1,
		RedeliverIntent = 3,
		StickyCompatibility = 0,
	}

	[Flags]
	public enum StartCommandFlags
	{
		None = 0,
		Redelivery = 1,
		Retry = 2,
	}

	public abstract partial class Service : ContextWrapper
	{
		protected Service() : base(null) { AttachBaseContext(Application.Context); }
		protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { AttachBaseContext(Application.Context); }
		public override Context ApplicationContext => Application.Context;
		public virtual void OnCreate() { }
		public virtual void OnDestroy() { }
		public virtual IBinder OnBind(Intent intent) => null;
		public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public virtual void OnStart(Intent intent, int startId) { }
		internal virtual void DoStartCommand(Intent intent) => OnStartCommand(intent, StartCommandFlags.None, 1);
		public void StopSelf() => HostCore.StopService(new Intent(this, GetType()));
		/// <summary>
		/// Ignores startId and stops at once; Android stops only if startId is the most recent
		/// start.
		/// </summary>
		public void StopSelf(int startId) => StopSelf();
		public void StartForeground(int id, Notification notification) => NotificationManager.Instance.Notify(id, notification);
		/// <summary>
		/// Does nothing, so the notification stays even when removeNotification is true; Android
		/// removes it in that case.
		/// </summary>
		public void StopForeground(bool removeNotification) { }
	}

	public abstract partial class IntentService : Service
	{
		protected IntentService() { }
		protected IntentService(string name) { }
		protected abstract void OnHandleIntent(Intent intent);
		/// <summary>
		/// Each start runs OnHandleIntent on its own thread-pool task, so starts can overlap,
		/// unlike Android's IntentService, which handles intents one at a time on a single worker
		/// thread.
		/// </summary>
		internal override void DoStartCommand(Intent intent)
		{
			OnStartCommand(intent, StartCommandFlags.None, 1);
			Task.Run(() =>
			{
				try { OnHandleIntent(intent); }
				catch (Exception e) { HostCore.Errors.Add(e); Console.Error.WriteLine("[android-service] " + e); }
				HostCore.Post(() => { if (HostCore.Services.Remove(GetType())) { OnDestroy(); } }, 0);
			});
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 1073741824,
		NoCreate = 536870912,
		CancelCurrent = 268435456,
		UpdateCurrent = 134217728,
		Immutable = 67108864,
		Mutable = 33554432,
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		PendingIntent(Context context, Intent intent, char kind) { Context = context; Intent = intent; Kind = kind; }
		internal Context Context { get; }
		internal Intent Intent { get; }
		internal char Kind { get; }
		/// <summary>
		/// Request code and flags are ignored and each call makes a new object, unlike Android,
		/// which reuses a matching pending intent and applies flags such as UpdateCurrent.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent(context, intent, 'a');
		public static PendingIntent GetService(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent(context, intent, 's');
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent(context, intent, 'b');

		public void Send()
		{
			var ctx = Application.Context;
			switch (Kind)
			{
				case 'a': ctx.StartActivity(Intent); break;
				case 's': ctx.StartService(Intent); break;
				default: ctx.SendBroadcast(Intent); break;
			}
		}
	}

	public enum NotificationImportance
	{
		Unspecified = -1000,
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
		Max = 5,
	}

	public enum NotificationPriority
	{
		Default = 0,
		Low = -1,
		Min = -2,
		High = 1,
		Max = 2,
	}

	[Flags]
	public enum NotificationDefaults
	{
		All = -1,
		Sound = 1,
		Vibrate = 2,
		Lights = 4,
	}

	public partial class Notification : Java.Lang.Object
	{
		public string ChannelId { get; internal set; }
		public string Title { get; internal set; }
		public string Text { get; internal set; }
		public string BigText { get; internal set; }
		public PendingIntent ContentIntent { get; set; }
		public PendingIntent DeleteIntent { get; set; }
		public int Number { get; set; }
		public bool AutoCancel { get; internal set; }
		internal readonly List<Action> ActionsList = new();
		public override string ToString() => Title + ": " + (BigText ?? Text);

		public abstract class Style : Java.Lang.Object
		{
			internal string Text;
		}

		public class BigTextStyle : Style
		{
			public BigTextStyle BigText(string cs) { Text = cs; return this; }
			public BigTextStyle SetBigContentTitle(string title) => this;
			public BigTextStyle SetSummaryText(string cs) => this;
		}

		public class Action : Java.Lang.Object
		{
			public Action(int icon, string title, PendingIntent intent) { Title = title; ActionIntent = intent; }
			public string Title { get; }
			public PendingIntent ActionIntent { get; }
		}

		public class Builder : Java.Lang.Object
		{
			readonly Notification mN = new();
			public Builder(Context context) { }
			public Builder(Context context, string channelId) { mN.ChannelId = channelId; }
			public Builder SetAutoCancel(bool autoCancel) { mN.AutoCancel = autoCancel; return this; }
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
			public Builder SetContentTitle(string title) { mN.Title = title; return this; }
			public Builder SetContentText(string text) { mN.Text = text; return this; }
			public Builder SetContentIntent(PendingIntent intent) { mN.ContentIntent = intent; return this; }
			public Builder SetDeleteIntent(PendingIntent intent) { mN.DeleteIntent = intent; return this; }
			public Builder SetStyle(Style style) { mN.BigText = style?.Text; return this; }
			public Builder SetNumber(int number) { mN.Number = number; return this; }
			public Builder SetPriority(int pri) => this;
			public Builder SetDefaults(int defaults) => this;
			public Builder SetChannelId(string channelId) { mN.ChannelId = channelId; return this; }
			public Builder SetOngoing(bool ongoing) => this;
			public Builder SetVisibility(NotificationVisibility visibility) => this;
			public Builder AddAction(Action action) { mN.ActionsList.Add(action); return this; }
			public Notification Build() => mN;
		}
	}

	public enum NotificationVisibility
	{
		Private = 0,
		Public = 1,
		Secret = -1,
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, [GeneratedEnum] NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
		public void EnableLights(bool lights) { }
		public void EnableVibration(bool vibration) { }
		public void SetShowBadge(bool showBadge) { }
		public void SetVibrationPattern(long[] pattern) { }
		public int LightColor { get; set; }
		public NotificationVisibility LockscreenVisibility { get; set; }
	}

	public sealed class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new();
		internal readonly List<(int Id, Notification Notification)> Posted = new();
		internal readonly Dictionary<string, NotificationChannel> Channels = new();
		public void Notify(int id, Notification notification) { lock (Posted) { Posted.RemoveAll(p => p.Id == id); Posted.Add((id, notification)); } }
		/// <summary>
		/// The tag is ignored, so a tagged notification replaces any other with the same id;
		/// Android keys notifications by tag and id together.
		/// </summary>
		public void Notify(string tag, int id, Notification notification) => Notify(id, notification);
		public void Cancel(int id) { lock (Posted) { Posted.RemoveAll(p => p.Id == id); } }
		public void CancelAll() { lock (Posted) { Posted.Clear(); } }
		/// <summary>
		/// Replaces an existing channel with the same id outright; Android keeps most of an
		/// existing channel's settings and updates only a few, such as its name and description.
		/// </summary>
		public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
		public NotificationChannel GetNotificationChannel(string channelId) => Channels.GetValueOrDefault(channelId);
		/// <summary>
		/// Always true in this stub; Android reflects the user's notification setting.
		/// </summary>
		public bool AreNotificationsEnabled() => true;
	}

	public enum Importance
	{
		Foreground = 100,
		ForegroundService = 125,
		Visible = 200,
		Service = 300,
		Cached = 400,
		Gone = 1000,
	}

	public sealed class ActivityManager : Java.Lang.Object
	{
		internal static readonly ActivityManager Instance = new();
		/// <summary>
		/// Reports Foreground if any activity is resumed and Cached otherwise; Android reports
		/// other levels too, such as Visible or Service.
		/// </summary>
		public static void GetMyMemoryState(RunningAppProcessInfo outState) => outState.Importance = HostCore.Stack.Any(a => a.IsResumedState) ? Importance.Foreground : Importance.Cached;

		public class RunningAppProcessInfo : Java.Lang.Object
		{
			public Importance Importance { get; set; }
			public string ProcessName { get; set; }
		}
	}
}
