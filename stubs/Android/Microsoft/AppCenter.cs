// Stand-in of Microsoft App Center's Crashes and Analytics (stubs/Android): nothing is sent; events and errors go to stderr.
namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
		public static void TrackError(Exception exception, IDictionary<string, string> properties = null) => Console.Error.WriteLine("AppCenter error: " + exception);
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
			Console.Error.WriteLine("AppCenter event: " + name + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
	}
}
