// Stand-in of androidx.fragment.app and androidx.appcompat.app (stubs/Android): support fragments, FragmentActivity, AppCompatActivity, action bar.
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Activity
{
	public partial class ComponentActivity : Android.App.Activity
	{
		public ComponentActivity() { }
		protected ComponentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}

namespace AndroidX.Fragment.App
{
	public partial class FragmentActivity : AndroidX.Activity.ComponentActivity
	{
		public FragmentActivity() { }
		protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		FragmentManager mSupport;
		public FragmentManager SupportFragmentManager => mSupport ??= new FragmentManager(FragmentHost.For(this));
	}

	public partial class Fragment : FragmentBase
	{
		public Fragment() { }
		protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public FragmentActivity Activity => HostActivity as FragmentActivity;
		public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment not attached to an activity.");
		public Context RequireContext() => Context ?? throw new Java.Lang.IllegalStateException("Fragment not attached to a context.");
		public View RequireView() => View ?? throw new Java.Lang.IllegalStateException("Fragment did not return a View.");
		public FragmentManager FragmentManager => Manager == null ? null : new FragmentManager(Manager);
		public FragmentManager ParentFragmentManager => FragmentManager;
		public FragmentManager ChildFragmentManager => new FragmentManager(ChildCore ??= new FragmentManagerCore(HostActivity, this));
		public Fragment ParentFragment => Manager?.Parent as Fragment;
		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
		public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
		internal override void DeliverResult(int requestCode, Result resultCode, Intent data) { OnActivityResult(requestCode, (int)resultCode, data); OnActivityResult(requestCode, resultCode, data); }
	}

	public partial class FragmentManager : FragmentManagerOf<Fragment>
	{
		public const int PopBackStackInclusive = 1;
		internal FragmentManager(FragmentManagerCore core) : base(core) { }
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(Core);
		public bool PopBackStackImmediate(string name, int flags) => PopImmediate(name, flags);
		public bool IsDestroyed => Core.Activity?.IsDestroyed == true;
	}

	public partial class FragmentTransaction : FragmentTransactionOf<FragmentTransaction, Fragment>
	{
		internal FragmentTransaction(FragmentManagerCore manager) : base(manager) { }
		public FragmentTransaction SetTransition(int transit) => this;
		public FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;
	}

	public partial class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
	{
		public const int StyleNormal = 0;
		public const int StyleNoTitle = 1;
		public DialogFragment() { }
		protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public Dialog Dialog { get; private set; }
		public bool Cancelable { get; set; } = true;
		public bool ShowsDialog { get; set; } = true;
		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
		public virtual void OnCancel(IDialogInterface dialog) { }
		public virtual void OnDismiss(IDialogInterface dialog) { if (IsAdded) { DialogFragmentCore.Remove(this); } }
		public virtual void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();
		public int Show(FragmentTransaction transaction, string tag) => transaction.Add(this, tag).Commit();
		public virtual void Dismiss() => Dialog?.Dismiss();
		public virtual void DismissAllowingStateLoss() => Dismiss();
		public void SetStyle(int style, int theme) { }
		/// <summary>
		/// This returns Dialog even when it is null. AndroidX throws IllegalStateException when
		/// there is no dialog.
		/// </summary>
		public Dialog RequireDialog() => Dialog;
		internal override View CreateViewFor(ViewGroup container) { Dialog = DialogFragmentCore.Create(this, () => OnCreateDialog(null), Cancelable); return base.CreateViewFor(container); }
		internal override void AfterViewCreated() => DialogFragmentCore.SetContent(Dialog, View);
		internal override void AfterStart() => Dialog?.Show();
		internal override void BeforeRemove() => DialogFragmentCore.Hide(Dialog);
	}

	public abstract partial class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
	{
		public const int BehaviorSetUserVisibleHint = 0;
		public const int BehaviorResumeOnlyCurrentFragment = 1;
		readonly FragmentManager mManager;
		protected FragmentStatePagerAdapter(FragmentManager fm) { mManager = fm; }
		/// <summary>
		/// The behavior argument is discarded in this stub.
		/// </summary>
		protected FragmentStatePagerAdapter(FragmentManager fm, int behavior) { mManager = fm; }
		public abstract Fragment GetItem(int position);

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var f = GetItem(position);
			if (!mManager.Core.Added.Contains(f)) { mManager.Core.Attach(f, container.Id, null); }
			return f;
		}

		/// <summary>
		/// This only detaches the fragment. The real FragmentStatePagerAdapter removes it and keeps
		/// its saved state.
		/// </summary>
		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => mManager.Core.Detach((Fragment)@object, false);
		public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
	}

	public abstract partial class FragmentPagerAdapter : FragmentStatePagerAdapter
	{
		protected FragmentPagerAdapter(FragmentManager fm) : base(fm) { }
		protected FragmentPagerAdapter(FragmentManager fm, int behavior) : base(fm, behavior) { }
		public virtual long GetItemId(int position) => position;
	}
}

namespace AndroidX.AppCompat.App
{
	public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
		public AppCompatActivity() { }
		protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public ActionBar SupportActionBar { get; private set; }
		public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(toolbar, this);
		/// <summary>
		/// This falls back to OnBackPressed and always reports true. AndroidX navigates to the
		/// parent activity and returns false when there is none.
		/// </summary>
		public virtual bool OnSupportNavigateUp() { OnBackPressed(); return true; }
		/// <summary>
		/// This is empty, so the options menu is never rebuilt here.
		/// </summary>
		public void SupportInvalidateOptionsMenu() { }
		internal void NavigateUp() => OnSupportNavigateUp();
	}

	public partial class ActionBar : Java.Lang.Object
	{
		readonly AndroidX.AppCompat.Widget.Toolbar mToolbar;
		readonly AppCompatActivity mActivity;
		internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar, AppCompatActivity activity)
		{
			mToolbar = toolbar;
			mActivity = activity;
			if (toolbar.Title == null && activity.Title != null) { toolbar.Title = activity.Title; }
		}

		public string Title { get => mToolbar.Title; set => mToolbar.Title = value; }
		public string Subtitle { get => mToolbar.Subtitle; set => mToolbar.Subtitle = value; }
		public float Elevation { get; set; }
		public View CustomView { get; private set; }
		public bool IsShowing => mToolbar.Visibility == ViewStates.Visible;
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => mToolbar.SetUp(showHomeAsUp ? mActivity : null);
		public void SetHomeButtonEnabled(bool enabled) { }
		public void SetDisplayShowTitleEnabled(bool showTitle) { }
		public void SetDisplayShowHomeEnabled(bool showHome) { }
		public void SetDisplayShowCustomEnabled(bool enabled) { }
		public void SetDisplayUseLogoEnabled(bool useLogo) { }
		public void SetHomeAsUpIndicator(int resId) { }
		public void SetHomeAsUpIndicator(Android.Graphics.Drawables.Drawable indicator) { }
		public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
		public void SetCustomView(View view) { CustomView = view; mToolbar.AddView(view); }
		public void SetCustomView(View view, Android.App.ActionBar.LayoutParams layoutParams) { CustomView = view; mToolbar.AddView(view, layoutParams); }
		public void SetCustomView(int resId) => SetCustomView(LayoutInflater.From(mActivity).Inflate(resId, null));
		public void Hide() => mToolbar.Visibility = ViewStates.Gone;
		public void Show() => mToolbar.Visibility = ViewStates.Visible;
	}

	public partial class AppCompatDialog : Dialog
	{
		public AppCompatDialog(Context context) : base(context) { }
		public AppCompatDialog(Context context, int theme) : base(context, theme) { }
	}

	public partial class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
	{
		readonly AndroidX.DrawerLayout.Widget.DrawerLayout mDrawer;
		public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes) { mDrawer = drawerLayout; }
		/// <summary>
		/// The toolbar argument is ignored, so no navigation click handler is attached to it,
		/// unlike AndroidX.
		/// </summary>
		public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) { mDrawer = drawerLayout; }
		public bool DrawerIndicatorEnabled { get; set; } = true;
		public void SyncState() { }
		/// <summary>
		/// DrawerIndicatorEnabled is not checked, so the Home item toggles the drawer even when the
		/// indicator is off. AndroidX requires the indicator to be enabled.
		/// </summary>
		public bool OnOptionsItemSelected(IMenuItem item) { if (item?.ItemId == Android.Resource.Id.Home) { mDrawer.Toggle(); return true; } return false; }
		public virtual void OnDrawerClosed(View drawerView) { }
		public virtual void OnDrawerOpened(View drawerView) { }
		public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
		public virtual void OnDrawerStateChanged(int newState) { }
	}
}
