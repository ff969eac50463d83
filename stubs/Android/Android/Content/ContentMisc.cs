// Stand-in of android.content receivers, preferences (persisted to a file), content resolver and dialog interface (stubs/Android).
using Android.Host;
using Android.Runtime;

namespace Android.Content
{
	public abstract partial class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver() { }
		protected BroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public abstract void OnReceive(Context context, Intent intent);
		/// <summary>
		/// Does nothing here; Android stops an ordered broadcast from reaching later receivers.
		/// </summary>
		public void AbortBroadcast() { }
		public PendingResult GoAsync() => new PendingResult();
		public sealed class PendingResult : Java.Lang.Object
		{
			/// <summary>
			/// Empty here; Android's Finish completes the broadcast that GoAsync kept open.
			/// </summary>
			public void Finish() { }
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Name { get; set; }
		public bool Exported { get; set; }
		public bool Enabled { get; set; } = true;
		public string Label { get; set; }
		public string Permission { get; set; }
		public bool DirectBootAware { get; set; }
	}

	public interface ISharedPreferences : IJavaObject
	{
		bool Contains(string key);
		ISharedPreferencesEditor Edit();
		IDictionary<string, object> All { get; }
		bool GetBoolean(string key, bool defValue);
		float GetFloat(string key, float defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		string GetString(string key, string defValue);
		ICollection<string> GetStringSet(string key, ICollection<string> defValues);
	}

	public interface ISharedPreferencesEditor : IJavaObject
	{
		void Apply();
		ISharedPreferencesEditor Clear();
		bool Commit();
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
		ISharedPreferencesEditor Remove(string key);
	}

	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> sAll = new();
		readonly string mPath;
		readonly Dictionary<string, object> mMap = new();

		SharedPreferences(string path)
		{
			mPath = path;
			if (!File.Exists(path)) { return; }
			foreach (var e in System.Xml.Linq.XDocument.Load(path).Root.Elements())
			{
				var name = (string)e.Attribute("name");
				var v = (string)e.Attribute("value") ?? e.Value;
				mMap[name] = e.Name.LocalName switch
				{
					"boolean" => bool.Parse(v),
					"int" => int.Parse(v),
					"long" => long.Parse(v),
					"float" => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture),
					"set" => e.Elements().Select(x => x.Value).ToList(),
					_ => v,
				};
			}
		}

		internal static SharedPreferences Get(string name)
		{
			lock (sAll)
			{
				var dir = Path.Combine(HostCore.DataDir, "shared_prefs");
				var path = Path.Combine(dir, name + ".xml");
				if (!sAll.TryGetValue(path, out var p))
				{
					Directory.CreateDirectory(dir);
					sAll[path] = p = new SharedPreferences(path);
				}
				return p;
			}
		}

		internal static void Reset() { lock (sAll) { sAll.Clear(); } }

		/// <summary>
		/// A stored value of another type gives the default here, where Android throws a
		/// ClassCastException.
		/// </summary>
		T V<T>(string key, T def) { lock (mMap) { return key != null && mMap.TryGetValue(key, out var v) && v is T t ? t : def; } }
		public bool Contains(string key) { lock (mMap) { return mMap.ContainsKey(key); } }
		public IDictionary<string, object> All { get { lock (mMap) { return new Dictionary<string, object>(mMap); } } }
		public bool GetBoolean(string key, bool defValue) => V(key, defValue);
		public float GetFloat(string key, float defValue) => V(key, defValue);
		public int GetInt(string key, int defValue) => V(key, defValue);
		public long GetLong(string key, long defValue) => V(key, defValue);
		public string GetString(string key, string defValue) => V(key, defValue);
		public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => V<ICollection<string>>(key, null) ?? defValues;
		public ISharedPreferencesEditor Edit() => new Editor(this);

		void Save()
		{
			System.Xml.Linq.XElement root;
			lock (mMap)
			{
				root = new System.Xml.Linq.XElement("map", mMap.Select(kv => kv.Value switch
				{
					bool b => new System.Xml.Linq.XElement("boolean", new System.Xml.Linq.XAttribute("name", kv.Key), new System.Xml.Linq.XAttribute("value", b ? "true" : "false")),
					int i => new System.Xml.Linq.XElement("int", new System.Xml.Linq.XAttribute("name", kv.Key), new System.Xml.Linq.XAttribute("value", i)),
					long l => new System.Xml.Linq.XElement("long", new System.Xml.Linq.XAttribute("name", kv.Key), new System.Xml.Linq.XAttribute("value", l)),
					float f => new System.Xml.Linq.XElement("float", new System.Xml.Linq.XAttribute("name", kv.Key), new System.Xml.Linq.XAttribute("value", f.ToString(System.Globalization.CultureInfo.InvariantCulture))),
					ICollection<string> s => new System.Xml.Linq.XElement("set", new System.Xml.Linq.XAttribute("name", kv.Key), s.Select(x => new System.Xml.Linq.XElement("string", x))),
					var o => new System.Xml.Linq.XElement("string", new System.Xml.Linq.XAttribute("name", kv.Key), o?.ToString()),
				}));
			}
			lock (this) { root.Save(mPath); }
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences mPrefs;
			readonly Dictionary<string, object> mChanges = new();
			readonly HashSet<string> mRemoved = new();
			bool mClear;
			public Editor(SharedPreferences prefs) { mPrefs = prefs; }
			ISharedPreferencesEditor Put(string key, object value) { mChanges[key] = value; mRemoved.Remove(key); return this; }
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutString(string key, string value) => value == null ? Remove(key) : Put(key, value);
			public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values?.ToList());
			public ISharedPreferencesEditor Remove(string key) { mChanges.Remove(key); mRemoved.Add(key); return this; }
			public ISharedPreferencesEditor Clear() { mClear = true; return this; }
			/// <summary>
			/// Apply writes the file at once on the calling thread, while Android updates memory
			/// and writes to disk in the background.
			/// </summary>
			public void Apply() => Commit();
			public bool Commit()
			{
				lock (mPrefs.mMap)
				{
					if (mClear) { mPrefs.mMap.Clear(); }
					foreach (var k in mRemoved) { mPrefs.mMap.Remove(k); }
					foreach (var kv in mChanges) { mPrefs.mMap[kv.Key] = kv.Value; }
				}
				mPrefs.Save();
				// Always returns true; a failed write throws from Save instead of giving false as
				// Android does.
				return true;
			}
		}
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new();
		static string LocalPath(Android.Net.Uri uri)
		{
			var s = uri?.ToString() ?? "";
			return s.StartsWith("file://") ? new System.Uri(s).LocalPath : uri?.Path;
		}
		public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(LocalPath(uri));
		public Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(LocalPath(uri));
		/// <summary>
		/// Query and GetType give null for every uri, and persistable permissions are not kept;
		/// Android asks the provider.
		/// </summary>
		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
		public string GetType(Android.Net.Uri uri) => null;
		public void TakePersistableUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags) { }
	}

	public interface IDialogInterface : IJavaObject
	{
		void Cancel();
		void Dismiss();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}

	public interface IDialogInterfaceOnClickListener : IJavaObject
	{
		void OnClick(IDialogInterface dialog, int which);
	}

	public interface IDialogInterfaceOnCancelListener : IJavaObject
	{
		void OnCancel(IDialogInterface dialog);
	}

	public interface IDialogInterfaceOnDismissListener : IJavaObject
	{
		void OnDismiss(IDialogInterface dialog);
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) => Android.Content.SharedPreferences.Get(Android.Host.HostCore.PackageName + "_preferences");
	}
}
