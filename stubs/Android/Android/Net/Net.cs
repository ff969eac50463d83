// Stand-in of Android's android.net (stubs/Android): Uri parsing as Android does it, and ConnectivityManager answering from the machine's network interfaces.
#pragma warning disable CA2255
namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string mText;
		Uri(string text)
		{
			mText = text;
			var s = text;
			int hash = s.IndexOf('#');
			if (hash >= 0) { s = s.Substring(0, hash); }
			int colon = s.IndexOf(':');
			int firstSep = s.IndexOfAny(new[] { '/', '?' });
			if (colon > 0 && (firstSep < 0 || colon < firstSep)) { Scheme = s.Substring(0, colon); s = s.Substring(colon + 1); }
			if (Scheme != null && !s.StartsWith("/")) { return; }
			if (s.StartsWith("//")) { int end = s.IndexOf('/', 2); s = end < 0 ? "" : s.Substring(end); }
			int q = s.IndexOf('?');
			if (q >= 0) { s = s.Substring(0, q); }
			Path = System.Uri.UnescapeDataString(s);
		}

		/// <summary>
		/// A null string throws ArgumentNullException here, where Android's parse throws a
		/// NullPointerException.
		/// </summary>
		public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString)));

		public Uri NormalizeScheme() => Scheme == null ? this : new Uri(Scheme.ToLowerInvariant() + mText.Substring(Scheme.Length));
		public string Scheme { get; }
		public string Path { get; }
		public string LastPathSegment => Path?.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
		public override string ToString() => mText;
		public int DescribeContents() => 0;
		/// <summary>
		/// Writes nothing, unlike Android, which writes the URI into the parcel.
		/// </summary>
		public void WriteToParcel(Android.OS.Parcel dest, Android.OS.ParcelableWriteFlags flags) { }
		public override bool Equals(object obj) => obj is Uri u && u.mText == mText;
		public override int GetHashCode() => mText.GetHashCode();
	}

	public class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo() { }
		/// <summary>
		/// Fixed true; unlike Android, the state is never read again after the manager hands this
		/// out.
		/// </summary>
		public bool IsConnected => true;
		public bool IsConnectedOrConnecting => true;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register() => Android.Host.HostCore.ExtraServices[Android.Content.Context.ConnectivityService] = c => new ConnectivityManager();

		internal ConnectivityManager() { }
		public static ConnectivityManager FromContext(Android.Content.Context context) => (ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService);

		// Null when the machine has no network interface up, as Android answers without a network.
		public NetworkInfo ActiveNetworkInfo => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? new NetworkInfo() : null;
	}
}
