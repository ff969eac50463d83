// Stand-in of Java's java.net (stubs/Android): only the namespace is imported by the app.
namespace Java.Net
{
	public sealed class URLEncoder : Java.Lang.Object
	{
	}
}
