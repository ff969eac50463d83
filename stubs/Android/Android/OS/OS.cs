// Stand-in of android.os (stubs/Android): Bundle, Handler/Looper on the host's UI thread, Build, Environment, Parcelable bits.
using Android.Host;
using Android.Runtime;

namespace Android.OS
{
	public sealed partial class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> mMap = new();
		public Bundle() { }
		public Bundle(Bundle b) { if (b != null) { PutAll(b); } }
		public int Size() => mMap.Count;
		public bool IsEmpty => mMap.Count == 0;
		public ICollection<string> KeySet() => mMap.Keys.ToList();
		public bool ContainsKey(string key) => key != null && mMap.ContainsKey(key);
		public void Remove(string key) => mMap.Remove(key);
		public void Clear() => mMap.Clear();
		public void PutAll(Bundle bundle) { foreach (var kv in bundle.mMap) { mMap[kv.Key] = kv.Value; } }
		internal void Put(string key, object value) => mMap[key] = value;
		public Java.Lang.Object Get(string key) => Java.Lang.Object.ToJava(mMap.GetValueOrDefault(key));
		T Value<T>(string key, T defaultValue) => key != null && mMap.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
		public void PutString(string key, string value) => Put(key, value);
		public void PutInt(string key, int value) => Put(key, value);
		public void PutLong(string key, long value) => Put(key, value);
		public void PutBoolean(string key, bool value) => Put(key, value);
		public void PutDouble(string key, double value) => Put(key, value);
		public void PutFloat(string key, float value) => Put(key, value);
		public void PutStringArray(string key, string[] value) => Put(key, value);
		public void PutStringArrayList(string key, IList<string> value) => Put(key, value);
		public void PutIntArray(string key, int[] value) => Put(key, value);
		public void PutLongArray(string key, long[] value) => Put(key, value);
		public void PutByteArray(string key, byte[] value) => Put(key, value);
		public void PutBundle(string key, Bundle value) => Put(key, value);
		public void PutParcelable(string key, IParcelable value) => Put(key, value);
		public void PutSerializable(string key, Java.Lang.Object value) => Put(key, value);
		/// <summary>
		/// Android returns null for a value that is not a String; here any stored value is turned
		/// into text, so PutInt of 5 then GetString gives "5".
		/// </summary>
		public string GetString(string key) => mMap.GetValueOrDefault(key ?? "") switch { null => null, string s => s, var o => Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture) };
		public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;
		public int GetInt(string key) => GetInt(key, 0);
		public int GetInt(string key, int defaultValue) => Value(key, defaultValue);
		public long GetLong(string key) => GetLong(key, 0);
		/// <summary>
		/// Android gives the default for a value stored with PutInt; here an int is widened, so
		/// PutInt of 7 then GetLong gives 7.
		/// </summary>
		public long GetLong(string key, long defaultValue) => key != null && mMap.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt64(v) : defaultValue;
		public bool GetBoolean(string key) => GetBoolean(key, false);
		public bool GetBoolean(string key, bool defaultValue) => Value(key, defaultValue);
		public double GetDouble(string key) => GetDouble(key, 0);
		public double GetDouble(string key, double defaultValue) => Value(key, defaultValue);
		public float GetFloat(string key) => GetFloat(key, 0);
		public float GetFloat(string key, float defaultValue) => Value(key, defaultValue);
		public string[] GetStringArray(string key) => Value<string[]>(key, null);
		public IList<string> GetStringArrayList(string key) => Value<IList<string>>(key, null);
		public int[] GetIntArray(string key) => Value<int[]>(key, null);
		public long[] GetLongArray(string key) => Value<long[]>(key, null);
		public byte[] GetByteArray(string key) => Value<byte[]>(key, null);
		public Bundle GetBundle(string key) => Value<Bundle>(key, null);
		public Java.Lang.Object GetParcelable(string key) => Value<object>(key, null) as Java.Lang.Object;
		public Java.Lang.Object GetSerializable(string key) => Value<object>(key, null) as Java.Lang.Object;
	}

	public interface IParcelable : IJavaObject
	{
		int DescribeContents();
		void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags);
	}

	[Flags]
	public enum ParcelableWriteFlags
	{
		None = 0,
		ReturnValue = 1,
	}

	public sealed class Parcel : Java.Lang.Object
	{
	}

	public interface IBinder : IJavaObject
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}

	public sealed class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new Looper();
		public static Looper MyLooper() => HostCore.IsUiThread ? MainLooper : null;
		/// <summary>
		/// Does nothing, so off the host UI thread MyLooper still returns null after Prepare, where
		/// Android would give the thread its own looper.
		/// </summary>
		public static void Prepare() { }
		public Java.Lang.Thread Thread => null;
	}

	public partial class Handler : Java.Lang.Object
	{
		public Handler() { }
		/// <summary>
		/// The looper is ignored: every Handler posts to the host UI thread through HostCore.Post,
		/// and its Looper always answers MainLooper.
		/// </summary>
		public Handler(Looper looper) { }
		public Handler(Action<Message> handler) { mHandler = handler; }
		public Handler(Looper looper, Action<Message> handler) { mHandler = handler; }
		readonly Action<Message> mHandler;
		public Looper Looper => Looper.MainLooper;
		public bool Post(Action action) { HostCore.Post(action, 0); return true; }
		public bool Post(Java.Lang.IRunnable r) => Post(r.Run);
		public bool PostDelayed(Action action, long delayMillis) { HostCore.Post(action, delayMillis); return true; }
		public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) => PostDelayed(r.Run, delayMillis);
		/// <summary>
		/// Empty, unlike Android: a posted action or message is not withdrawn and still runs.
		/// </summary>
		public void RemoveCallbacks(Action action) { }
		public void RemoveCallbacks(Java.Lang.IRunnable r) { }
		public void RemoveCallbacksAndMessages(Java.Lang.Object token) { }
		public virtual void HandleMessage(Message msg) => mHandler?.Invoke(msg);
		public bool SendMessage(Message msg) { HostCore.Post(() => HandleMessage(msg), 0); return true; }
		public bool SendEmptyMessage(int what) => SendMessage(new Message { What = what });
		public Message ObtainMessage(int what) => new Message { What = what };
	}

	public sealed class Message : Java.Lang.Object
	{
		public int What { get; set; }
		public int Arg1 { get; set; }
		public int Arg2 { get; set; }
		public Java.Lang.Object Obj { get; set; }
		public Bundle Data { get; set; }
	}

	public enum BuildVersionCodes
	{
		Base = 1,
		IceCreamSandwich = 14,
		JellyBean = 16,
		JellyBeanMr1 = 17,
		JellyBeanMr2 = 18,
		Kitkat = 19,
		Lollipop = 21,
		LollipopMr1 = 22,
		M = 23,
		N = 24,
		NMr1 = 25,
		O = 26,
		OMr1 = 27,
		P = 28,
		Q = 29,
		R = 30,
		S = 31,
		SV2 = 32,
		Tiramisu = 33,
		UpsideDownCake = 34,
	}

	public static class Build
	{
		public static string Model { get; } = "Stand-in";
		public static string Manufacturer { get; } = "dotnet";
		public static string Brand { get; } = "dotnet";
		public static string Device { get; } = "standin";
		public static string Product { get; } = "standin";
		public static string Serial { get; } = "unknown";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
			public static string Release { get; } = "13";
			public static string Sdk => ((int)SdkInt).ToString();
		}
	}

	public static class Environment
	{
		public const string DirectoryPictures = "Pictures";
		public const string DirectoryDownloads = "Download";
		public const string DirectoryDcim = "DCIM";
		public const string DirectoryDocuments = "Documents";
		public static string ExternalStorageState => MediaMounted;
		public const string MediaMounted = "mounted";
		public static Java.IO.File ExternalStorageDirectory => Android.Content.Context.Dir("sdcard");
		public static Java.IO.File DataDirectory => Android.Content.Context.Dir("");
		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Android.Content.Context.Dir("sdcard/" + type);
	}

	public class AsyncTask : Java.Lang.Object
	{
		public enum Status
		{
			Pending = 0,
			Running = 1,
			Finished = 2,
		}
	}

	public static class Process
	{
		public static int MyPid() => System.Environment.ProcessId;
		/// <summary>
		/// Does nothing; Android would kill the process.
		/// </summary>
		public static void KillProcess(int pid) { }
	}

	public sealed class Vibrator : Java.Lang.Object
	{
		public void Vibrate(long milliseconds) { }
	}
}
