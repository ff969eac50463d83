// Stand-in of Android's android.view.animation (stubs/Android): nothing runs over time; when the host ends an animation it applies the last frame at once.
namespace Android.Views.Animations
{
	public class Transformation : Java.Lang.Object
	{
	}

	public abstract class Animation : Java.Lang.Object
	{
		public virtual long Duration { get; set; }
		protected virtual void ApplyTransformation(float interpolatedTime, Transformation t) { }
		public virtual bool WillChangeBounds() => true;

		internal void RaiseEnd() => ApplyTransformation(1f, new Transformation());
	}
}
