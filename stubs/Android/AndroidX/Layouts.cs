// Stand-in of the remaining androidx/material layout namespaces the app imports (stubs/Android): plain view groups.
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.ConstraintLayout.Widget
{
	public partial class ConstraintLayout : ViewGroup
	{
		/// <summary>
		/// Only the two constructors exist here; unlike the real ConstraintLayout, this stub adds
		/// no constraint-based positioning of its own.
		/// </summary>
		public ConstraintLayout(Context context) : base(context) { }
		public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}

namespace AndroidX.CoordinatorLayout.Widget
{
	public partial class CoordinatorLayout : ViewGroup
	{
		public CoordinatorLayout(Context context) : base(context) { }
		public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}

namespace Google.Android.Material.AppBar
{
	public partial class AppBarLayout : LinearLayout
	{
		public AppBarLayout(Context context) : base(context) { }
		public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}

namespace Google.Android.Material.BottomNavigation
{
	public partial class BottomNavigationView : FrameLayout
	{
		public BottomNavigationView(Context context) : base(context) { }
		public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}

namespace AndroidX.Core.View
{
	public static partial class ViewCompat
	{
	}
}

namespace AndroidX.Core.Content.Resources
{
	public static partial class ResourcesCompat
	{
		public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => res.GetDrawable(id, theme);
	}
}

namespace AndroidX.Core.Content.Res
{
	public static partial class TypedArrayUtils
	{
	}
}

namespace AndroidX.Core.View.InputMethod
{
	public static partial class EditorInfoCompat
	{
	}
}

namespace AndroidX.Collection
{
	public partial class ArrayMap : Java.Lang.Object
	{
	}
}

namespace Android.Service.Voice
{
	public partial class VoiceInteractionService : Android.App.Service
	{
	}
}

namespace AndroidX.AppCompat.App
{
	public partial class AlertDialog : AppCompatDialog
	{
		protected AlertDialog(Context context) : base(context) { }
	}
}
