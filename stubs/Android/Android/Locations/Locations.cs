// Stand-in of Android's android.location (stubs/Android): a LocationManager that knows only the fixes a test gives it through the test-provider calls; none by default.
#pragma warning disable CA2255
namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		public Location(string provider) { Provider = provider; }
		public string Provider { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";
		static readonly Dictionary<string, Location> sFixes = new();

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register() => Android.Host.HostCore.ExtraServices[Android.Content.Context.LocationService] = c => new LocationManager();

		internal LocationManager() { }

		public IList<string> GetProviders(bool enabledOnly) { lock (sFixes) { return sFixes.Keys.ToList(); } }
		public Location GetLastKnownLocation(string provider) { lock (sFixes) { return sFixes.GetValueOrDefault(provider); } }

		// As Android's mock locations: the fix a test gives becomes the provider's last known location.
		public void SetTestProviderLocation(string provider, Location loc) { lock (sFixes) { sFixes[provider] = loc; } }
		public void RemoveTestProvider(string provider) { lock (sFixes) { sFixes.Remove(provider); } }
	}
}
