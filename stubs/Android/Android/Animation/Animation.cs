// Stand-in of Android's android.animation (stubs/Android): only the namespace is imported by the app.
namespace Android.Animation
{
	public abstract class Animator : Java.Lang.Object
	{
	}
}
