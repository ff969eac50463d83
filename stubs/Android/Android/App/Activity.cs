// Stand-in of android.app.Activity/Application (stubs/Android): lifecycle driven by the in-process host's activity stack.
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1,
	}

	public partial class Application : ContextWrapper
	{
		public Application() : base(null) { }
		protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public static Context Context { get; internal set; }
		public virtual void OnCreate() { }
		public virtual void OnTerminate() { }
		public virtual void OnLowMemory() { }
		public override Context ApplicationContext => this;
	}

	public partial class Activity : ContextThemeWrapper
	{
		public Activity() { mDecor = new WindowRoot(this); Window = new Window(this); }
		protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { mDecor = new WindowRoot(this); Window = new Window(this); }

		internal readonly WindowRoot mDecor;
		internal int RequestCode = -1;
		internal object Caller;
		internal Result ResultCodeValue = Result.Canceled;
		internal Intent ResultDataValue;
		internal bool IsResumedState;
		FragmentManager mFragmentManager;

		public virtual Intent Intent { get; set; }
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed { get; private set; }
		public virtual Window Window { get; }
		public virtual IWindowManager WindowManager => WindowManagerImpl.Instance;
		public virtual View CurrentFocus => HostCore.FocusedView != null && HostCore.FocusedView.RootView == mDecor ? HostCore.FocusedView : null;
		public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
		public MenuInflater MenuInflater => new MenuInflater();
		public FragmentManager FragmentManager => mFragmentManager ??= new FragmentManager(this);
		public ActionBar ActionBar { get; } = new ActionBar();
		public Application Application => Application.Context as Application;
		public string Title { get => TitleFormatted?.ToString(); set => TitleFormatted = value == null ? null : new Java.Lang.String(value); }
		public Java.Lang.ICharSequence TitleFormatted { get; set; }
		public ScreenOrientation RequestedOrientation { get; set; }
		public override Context ApplicationContext => Application.Context;
		public Activity Parent => null;
		public ComponentName ComponentName => new ComponentName(this, GetType());

		internal void Prepare(Intent intent, int requestCode, object caller)
		{
			Intent = intent;
			RequestCode = requestCode;
			Caller = caller;
			AttachBaseContext(Application.Context);
			Title = GetType().GetCustomAttributes(typeof(ActivityAttribute), true).OfType<ActivityAttribute>().FirstOrDefault()?.Label;
		}

		internal WindowRoot Decor => mDecor;
		/// <summary>
		/// Always passes a null bundle, so no saved state ever reaches OnCreate here, unlike
		/// Android after an activity is recreated.
		/// </summary>
		internal void DoCreate() { OnCreate(null); OnPostCreate(null); }
		internal void DoStart() => OnStart();
		internal void DoRestart() => OnRestart();
		internal void DoResume() { IsResumedState = true; OnResume(); OnPostResume(); FragmentHost.Resume(this, true); }
		internal void DoPause() { if (!IsResumedState) { return; } IsResumedState = false; FragmentHost.Resume(this, false); OnPause(); }
		internal void DoStop() => OnStop();
		internal void DoDestroy() { IsFinishing = true; IsDestroyed = true; OnDestroy(); }
		internal void DoNewIntent(Intent intent) => OnNewIntent(intent);
		internal void DoActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnPostCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPostResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
		public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back) { OnBackPressed(); return true; }
			return false;
		}
		public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual bool DispatchTouchEvent(MotionEvent ev) => mDecor.DispatchTouchEvent(ev);
		public virtual void OnWindowFocusChanged(bool hasFocus) { }
		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
		public virtual void OnAttachedToWindow() { }
		public virtual void OnUserInteraction() { }

		public virtual void OnBackPressed()
		{
			if (FragmentHost.PopAny(this)) { return; }
			Finish();
		}

		public virtual void SetContentView(int layoutResID)
		{
			mDecor.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, mDecor, true);
		}

		public virtual void SetContentView(View view)
		{
			mDecor.RemoveAllViews();
			mDecor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
		{
			mDecor.RemoveAllViews();
			mDecor.AddView(view, @params);
		}

		public void AddContentView(View view, ViewGroup.LayoutParams @params) => mDecor.AddView(view, @params);
		public T FindViewById<T>(int id) where T : View => mDecor.FindViewById<T>(id);
		public View FindViewById(int id) => mDecor.FindViewById(id);

		public void RunOnUiThread(Action action) => HostCore.RunOnUi(action);
		public void RunOnUiThread(Java.Lang.IRunnable action) => HostCore.RunOnUi(action.Run);

		public virtual void Finish()
		{
			if (IsFinishing) { return; }
			IsFinishing = true;
			HostCore.Finish(this);
		}

		public void FinishAffinity()
		{
			// Finishes every activity on the host stack; Android finishes only this activity and
			// those below it with the same affinity.
			foreach (var a in HostCore.Stack.ToList()) { a.Finish(); }
		}

		public void FinishAndRemoveTask() => FinishAffinity();
		/// <summary>
		/// Does nothing in this stub; Android destroys and recreates the activity.
		/// </summary>
		public void Recreate() { }
		public virtual void StartActivityForResult(Intent intent, int requestCode) => HostCore.StartActivity(this, intent, requestCode, this);
		public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options) => StartActivityForResult(intent, requestCode);
		public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);
		public void SetResult([GeneratedEnum] Result resultCode) { ResultCodeValue = resultCode; }
		public void SetResult([GeneratedEnum] Result resultCode, Intent data) { ResultCodeValue = resultCode; ResultDataValue = data; }
		public virtual void OverridePendingTransition(int enterAnim, int exitAnim) { }
		/// <summary>
		/// Reports every requested permission as granted through a callback posted to the host;
		/// Android asks the user and can return denials.
		/// </summary>
		public void RequestPermissions(string[] permissions, int requestCode) => HostCore.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()), 0);
		/// <summary>
		/// Always false in this stub; Android answers per permission after the user has denied it.
		/// </summary>
		public bool ShouldShowRequestPermissionRationale(string permission) => false;
		public bool RequestWindowFeature(WindowFeatures featureId) => true;
		public void SetTitle(int titleId) => Title = GetString(titleId);
		/// <summary>
		/// Returns true without moving anything, unlike Android, which sends the task to the
		/// background.
		/// </summary>
		public bool MoveTaskToBack(bool nonRoot) => true;
		/// <summary>
		/// Ignored in this stub; Android shows the managed dialog for the id.
		/// </summary>
		public void ShowDialog(int id) { }
	}

	public class ActionBar : Java.Lang.Object
	{
		public string Title { get; set; }
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
		public void SetDisplayShowTitleEnabled(bool showTitle) { }
		public void SetDisplayShowCustomEnabled(bool showCustom) { }
		public void SetHomeButtonEnabled(bool enabled) { }
		public void Hide() { }
		public void Show() { }
		public View CustomView { get; set; }
		public void SetCustomView(View view) => CustomView = view;
		public void SetCustomView(View view, LayoutParams layoutParams) => CustomView = view;

		public class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, int gravity) : base(width, height) { Gravity = gravity; }
			public int Gravity { get; set; }
		}
	}
}
