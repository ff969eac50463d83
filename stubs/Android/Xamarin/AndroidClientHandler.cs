// Stand-in of Xamarin.Android.Net.AndroidClientHandler (stubs/Android): .NET's own HttpClientHandler does the HTTP.
namespace Xamarin.Android.Net
{
	public class AndroidClientHandler : System.Net.Http.HttpClientHandler
	{
	}
}
