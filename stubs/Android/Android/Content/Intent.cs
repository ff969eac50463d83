// Stand-in of android.content.Intent, Bundle-backed extras, ComponentName and IntentFilter (stubs/Android).
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 1073741824,
		SingleTop = 536870912,
		NewTask = 268435456,
		MultipleTask = 134217728,
		ClearTop = 67108864,
		ForwardResult = 33554432,
		PreviousIsTop = 16777216,
		ExcludeFromRecents = 8388608,
		BroughtToFront = 4194304,
		ResetTaskIfNeeded = 2097152,
		LaunchedFromHistory = 1048576,
		ClearWhenTaskReset = 524288,
		NewDocument = 524288,
		NoUserAction = 262144,
		ReorderToFront = 131072,
		NoAnimation = 65536,
		ClearTask = 32768,
		TaskOnHome = 16384,
		GrantReadUriPermission = 1,
		GrantWriteUriPermission = 2,
		IncludeStoppedPackages = 32,
	}

	public partial class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionCall = "android.intent.action.CALL";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryDefault = "android.intent.category.DEFAULT";

		Bundle mExtras;

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
		public Intent(Intent o)
		{
			Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; Component = o.Component; Package = o.Package;
			if (o.mExtras != null) { mExtras = new Bundle(o.mExtras); }
			Categories = new List<string>(o.Categories);
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string DataString => Data?.ToString();
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public ComponentName Component { get; set; }
		public string Package { get; set; }
		public ICollection<string> Categories { get; private set; } = new List<string>();
		public ClipData ClipData { get; set; }
		public Bundle Extras => mExtras == null ? null : new Bundle(mExtras);
		Bundle E => mExtras ??= new Bundle();

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetDataAndNormalize(Android.Net.Uri data) => SetData(data.NormalizeScheme());
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetFlags([GeneratedEnum] ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags([GeneratedEnum] ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetPackage(string packageName) { Package = packageName; return this; }
		public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }
		public Intent SetComponent(ComponentName component) { Component = component; return this; }
		/// <summary>
		/// Categories is a list here, so adding the same category twice keeps both, while Android
		/// stores categories in a set.
		/// </summary>
		public Intent AddCategory(string category) { Categories.Add(category); return this; }
		// The device's camera app takes the capture actions (answered by AndroidHost.AnswerPick).
		public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm) => Component ?? (Action == Android.Provider.MediaStore.ActionImageCapture || Action == Android.Provider.MediaStore.ActionVideoCapture ? new ComponentName("camera", Action) : null);
		public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
		public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title) => CreateChooser(target, title?.ToString());

		public Intent PutExtra(string name, string value) { E.PutString(name, value); return this; }
		public Intent PutExtra(string name, int value) { E.PutInt(name, value); return this; }
		public Intent PutExtra(string name, long value) { E.PutLong(name, value); return this; }
		public Intent PutExtra(string name, bool value) { E.PutBoolean(name, value); return this; }
		public Intent PutExtra(string name, double value) { E.PutDouble(name, value); return this; }
		public Intent PutExtra(string name, float value) { E.PutFloat(name, value); return this; }
		public Intent PutExtra(string name, string[] value) { E.PutStringArray(name, value); return this; }
		public Intent PutExtra(string name, int[] value) { E.PutIntArray(name, value); return this; }
		public Intent PutExtra(string name, long[] value) { E.PutLongArray(name, value); return this; }
		public Intent PutExtra(string name, byte[] value) { E.PutByteArray(name, value); return this; }
		public Intent PutExtra(string name, Bundle value) { E.PutBundle(name, value); return this; }
		public Intent PutExtra(string name, IParcelable value) { E.PutParcelable(name, value); return this; }
		public Intent PutExtras(Bundle extras) { E.PutAll(extras); return this; }
		public Intent PutExtras(Intent src) { if (src.mExtras != null) { E.PutAll(src.mExtras); } return this; }
		public Intent PutStringArrayListExtra(string name, IList<string> value) { E.PutStringArrayList(name, value); return this; }
		public void RemoveExtra(string name) => mExtras?.Remove(name);
		public bool HasExtra(string name) => mExtras?.ContainsKey(name) == true;

		public string GetStringExtra(string name) => mExtras?.GetString(name);
		public int GetIntExtra(string name, int defaultValue) => mExtras == null ? defaultValue : mExtras.GetInt(name, defaultValue);
		public long GetLongExtra(string name, long defaultValue) => mExtras == null ? defaultValue : mExtras.GetLong(name, defaultValue);
		public bool GetBooleanExtra(string name, bool defaultValue) => mExtras == null ? defaultValue : mExtras.GetBoolean(name, defaultValue);
		public double GetDoubleExtra(string name, double defaultValue) => mExtras == null ? defaultValue : mExtras.GetDouble(name, defaultValue);
		public float GetFloatExtra(string name, float defaultValue) => mExtras == null ? defaultValue : mExtras.GetFloat(name, defaultValue);
		public string[] GetStringArrayExtra(string name) => mExtras?.GetStringArray(name);
		public IList<string> GetStringArrayListExtra(string name) => mExtras?.GetStringArrayList(name);
		public int[] GetIntArrayExtra(string name) => mExtras?.GetIntArray(name);
		public long[] GetLongArrayExtra(string name) => mExtras?.GetLongArray(name);
		public byte[] GetByteArrayExtra(string name) => mExtras?.GetByteArray(name);
		public Bundle GetBundleExtra(string name) => mExtras?.GetBundle(name);
		public Java.Lang.Object GetParcelableExtra(string name) => mExtras?.GetParcelable(name) as Java.Lang.Object;

		public int DescribeContents() => 0;
		/// <summary>
		/// Empty body: nothing is written to the parcel, whereas Android writes the action, data,
		/// flags, component, categories and extras.
		/// </summary>
		public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) { }

		public override string ToString() => "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") + (Component != null ? "cmp=" + Component.ClassName + " " : "") + "}";
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(Context pkg, Type cls) { PackageName = pkg?.PackageName ?? Android.Host.HostCore.PackageName; ManagedType = cls; ClassName = cls.FullName; }
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		public ComponentName(Context pkg, string cls) : this(pkg?.PackageName, cls) { }
		internal Type ManagedType { get; }
		public string PackageName { get; }
		public string ClassName { get; }
		/// <summary>
		/// This returns the full class name, while Android shortens it to a leading dot plus the
		/// class name when the class sits inside the package.
		/// </summary>
		public string ShortClassName => ClassName;
		public string FlattenToString() => PackageName + "/" + ClassName;
	}

	public class IntentFilter : Java.Lang.Object
	{
		readonly List<string> mActions = new();
		public IntentFilter() { }
		public IntentFilter(string action) { mActions.Add(action); }
		/// <summary>
		/// The dataType argument is ignored, unlike Android, which adds it as a data type and
		/// throws for a malformed MIME type.
		/// </summary>
		public IntentFilter(string action, string dataType) { mActions.Add(action); }
		public void AddAction(string action) => mActions.Add(action);
		/// <summary>
		/// Empty body: categories are not recorded, unlike Android.
		/// </summary>
		public void AddCategory(string category) { }
		/// <summary>
		/// Empty body: data schemes are not recorded, unlike Android.
		/// </summary>
		public void AddDataScheme(string scheme) { }
		public int Priority { get; set; }
		public bool HasAction(string action) => mActions.Contains(action);
		public int CountActions() => mActions.Count;
		public string GetAction(int index) => mActions[index];
		/// <summary>
		/// Only the intent's action is compared, and a null action never matches. Android's filter
		/// matching also checks categories, data and type.
		/// </summary>
		internal bool Matches(Intent intent) => intent.Action != null && mActions.Contains(intent.Action);
	}

	public class ClipData : Java.Lang.Object
	{
		readonly List<Item> mItems = new();
		/// <summary>
		/// The mimeTypes argument is ignored, whereas Android keeps the MIME types in the clip's
		/// description.
		/// </summary>
		public ClipData(string label, string[] mimeTypes, Item item) { Label = label; mItems.Add(item); }
		public string Label { get; }
		public int ItemCount => mItems.Count;
		public Item GetItemAt(int index) => mItems[index];
		public void AddItem(Item item) => mItems.Add(item);
		public static ClipData NewPlainText(string label, string text) => new ClipData(label, new[] { "text/plain" }, new Item(text));
		public static ClipData NewRawUri(string label, Android.Net.Uri uri) => new ClipData(label, new[] { "text/uri-list" }, new Item(uri));

		public class Item : Java.Lang.Object
		{
			public Item(string text) { Text = text; }
			public Item(Android.Net.Uri uri) { Uri = uri; }
			public string Text { get; }
			public Android.Net.Uri Uri { get; }
		}
	}

	public sealed class ClipboardManager : Java.Lang.Object
	{
		internal static readonly ClipboardManager Instance = new();
		public ClipData PrimaryClip { get; set; }
		public bool HasPrimaryClip => PrimaryClip != null;
		public string Text { get => PrimaryClip?.GetItemAt(0).Text; set => PrimaryClip = ClipData.NewPlainText("", value); }
	}
}
