// Stand-in of the fragment machinery shared by android.app and androidx fragments (stubs/Android): transactions attach fragments into their container views.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.Host
{
	public abstract class FragmentBase : Java.Lang.Object
	{
		protected FragmentBase() { }
		protected FragmentBase(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
		internal FragmentManagerCore Manager;
		internal FragmentManagerCore ChildCore;
		internal Activity HostActivity;
		internal bool Created, ViewCreated, Resumed, Started;
		internal int ContainerId;
		internal object Target;
		internal int TargetRequestCode;

		public Bundle Arguments { get; set; }
		public string Tag { get; internal set; }
		public int Id => ContainerId;
		public View View { get; internal set; }
		public bool IsAdded => Manager != null && Created;
		public bool IsVisible => IsAdded && !IsHidden && View != null && View.IsShown;
		public bool IsHidden { get; internal set; }
		public bool IsDetached { get; internal set; }
		public bool IsRemoving { get; internal set; }
		public bool IsResumed => Resumed;
		public bool RetainInstance { get; set; }
		public bool HasOptionsMenu { get; private set; }
		public bool UserVisibleHint { get; set; } = true;
		public Context Context => HostActivity;
		public Android.Content.Res.Resources Resources => (HostActivity ?? Application.Context).Resources;
		public LayoutInflater LayoutInflater => LayoutInflater.From(HostActivity);
		public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;
		public virtual void SetMenuVisibility(bool menuVisible) { }
		public string GetString(int resId) => Resources.GetString(resId);
		public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
		public void StartActivity(Intent intent) => HostCore.StartActivity(HostActivity, intent, -1, null);
		public void StartActivityForResult(Intent intent, int requestCode) => HostCore.StartActivity(HostActivity, intent, requestCode, this);
		/// <summary>
		/// Every permission is reported as granted on the UI queue, with no prompt shown, unlike
		/// Android, which asks the user and reports each real grant result.
		/// </summary>
		public void RequestPermissions(string[] permissions, int requestCode) => HostCore.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()), 0);
		/// <summary>
		/// Always false in this stub, while Android returns true after the user has denied an
		/// earlier request for the permission.
		/// </summary>
		public bool ShouldShowRequestPermissionRationale(string permission) => false;

		public virtual void OnAttach(Context context) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }
		public virtual void OnHiddenChanged(bool hidden) { }
		public virtual void OnSaveInstanceState(Bundle outState) { }
		internal abstract void DeliverResult(int requestCode, Result resultCode, Intent data);
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }
		public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

		internal virtual void AttachTo(Activity activity) => OnAttach(activity);
		internal virtual View CreateViewFor(ViewGroup container) => OnCreateView(LayoutInflater.From(HostActivity), container, null);
		internal virtual void AfterViewCreated() { }
		internal virtual void AfterStart() { }
		internal virtual void BeforeRemove() { }
	}

	internal enum OpKind { Add, Replace, Remove, Hide, Show, Detach, Attach }

	internal sealed class TransactionCore
	{
		readonly FragmentManagerCore mManager;
		internal readonly List<(OpKind Kind, FragmentBase Fragment, int ContainerId, string Tag)> Ops = new();
		internal readonly List<FragmentBase> Removed = new();
		internal string BackStackName;
		internal bool AddToBackStack;
		bool mCommitted;
		public TransactionCore(FragmentManagerCore manager) { mManager = manager; }
		public void Op(OpKind kind, FragmentBase f, int containerId = 0, string tag = null) => Ops.Add((kind, f, containerId, tag));

		public int Commit(bool now)
		{
			if (mCommitted) { throw new InvalidOperationException("commit already called"); }
			mCommitted = true;
			if (now) { HostCore.RunOnUi(() => mManager.Execute(this)); } else { HostCore.Post(() => mManager.Execute(this), 0); }
			// Always 0 in this stub, whereas Android returns the back stack entry id when the
			// transaction was added to the back stack and a negative number otherwise.
			return 0;
		}
	}

	internal sealed class FragmentManagerCore
	{
		internal readonly Activity Activity;
		internal readonly FragmentBase Parent;
		internal readonly List<FragmentBase> Added = new();
		internal readonly List<TransactionCore> BackStack = new();
		internal event Action BackStackChanged;

		public FragmentManagerCore(Activity activity, FragmentBase parent) { Activity = activity; Parent = parent; }

		View Root => Parent != null ? Parent.View : Activity?.Decor;
		internal bool HostResumed => Parent != null ? Parent.Resumed : Activity?.IsResumedState == true;

		internal void Execute(TransactionCore t)
		{
			foreach (var op in t.Ops)
			{
				switch (op.Kind)
				{
					case OpKind.Add:
						Attach(op.Fragment, op.ContainerId, op.Tag);
						break;
					case OpKind.Replace:
						foreach (var f in Added.Where(f => f.ContainerId == op.ContainerId).ToList()) { t.Removed.Add(f); Detach(f, t.AddToBackStack); }
						Attach(op.Fragment, op.ContainerId, op.Tag);
						break;
					case OpKind.Remove:
					case OpKind.Detach:
						t.Removed.Add(op.Fragment);
						Detach(op.Fragment, t.AddToBackStack || op.Kind == OpKind.Detach);
						break;
					case OpKind.Attach:
						if (!Added.Contains(op.Fragment)) { Attach(op.Fragment, op.Fragment.ContainerId, op.Fragment.Tag); }
						break;
					case OpKind.Hide:
					case OpKind.Show:
						op.Fragment.IsHidden = op.Kind == OpKind.Hide;
						if (op.Fragment.View != null) { op.Fragment.View.Visibility = op.Fragment.IsHidden ? ViewStates.Gone : ViewStates.Visible; }
						op.Fragment.OnHiddenChanged(op.Fragment.IsHidden);
						break;
				}
			}
			if (t.AddToBackStack) { BackStack.Add(t); BackStackChanged?.Invoke(); }
		}

		internal void Attach(FragmentBase f, int containerId, string tag)
		{
			f.Manager = this;
			f.HostActivity = Activity;
			f.ContainerId = containerId;
			f.Tag = tag ?? f.Tag;
			f.IsRemoving = false;
			f.IsDetached = false;
			if (!Added.Contains(f)) { Added.Add(f); }
			if (!f.Created)
			{
				f.AttachTo(Activity);
				f.Created = true;
				// The saved state passed here is always null, so a recreated fragment never gets
				// its earlier state back as it would on Android.
				f.OnCreate(null);
			}
			var container = containerId != 0 ? Root?.FindViewById(containerId) as ViewGroup : null;
			// A missing container is only logged and the fragment gets a null container, unlike
			// Android, which throws IllegalArgumentException when the container view id is not
			// found.
			if (containerId != 0 && container == null) { Console.Error.WriteLine("[android] no container view " + ResourceTable.Name(containerId) + " for " + f.GetType().Name); }
			var view = f.CreateViewFor(container);
			f.View = view;
			if (view != null && container != null) { container.AddView(view); }
			f.ViewCreated = true;
			if (view != null) { f.OnViewCreated(view, null); }
			f.OnActivityCreated(null);
			f.AfterViewCreated();
			// The fragment is started on every attach even when the host is stopped, while Android
			// never moves a fragment past its host's state.
			f.Started = true;
			f.OnStart();
			f.AfterStart();
			if (HostResumed) { Resume(f, true); }
		}

		internal void Detach(FragmentBase f, bool keep)
		{
			if (!Added.Remove(f)) { return; }
			f.IsRemoving = true;
			Resume(f, false);
			f.BeforeRemove();
			if (f.Started) { f.Started = false; f.OnStop(); }
			if (f.ViewCreated)
			{
				f.ViewCreated = false;
				f.OnDestroyView();
				(f.View?.Parent as ViewGroup)?.RemoveView(f.View);
				f.View = null;
			}
			if (!keep)
			{
				f.Created = false;
				f.OnDestroy();
				f.OnDetach();
				f.Manager = null;
			}
			else
			{
				f.IsDetached = true;
			}
		}

		internal static void Resume(FragmentBase f, bool resume)
		{
			if (resume == f.Resumed || (resume && !f.Started)) { return; }
			if (!resume) { f.ChildCore?.ResumeAll(false); }
			f.Resumed = resume;
			if (resume) { f.OnResume(); } else { f.OnPause(); }
			if (resume) { f.ChildCore?.ResumeAll(true); }
		}

		internal void ResumeAll(bool resume) { foreach (var f in Added.ToList()) { Resume(f, resume); } }

		internal bool Pop(string name, bool inclusive)
		{
			if (BackStack.Count == 0) { return false; }
			int index = BackStack.Count - 1;
			if (name != null)
			{
				index = BackStack.FindLastIndex(t => t.BackStackName == name);
				if (index < 0) { return false; }
				if (!inclusive) { index++; }
			}
			for (int i = BackStack.Count - 1; i >= index; i--)
			{
				var t = BackStack[i];
				BackStack.RemoveAt(i);
				for (int o = t.Ops.Count - 1; o >= 0; o--)
				{
					var op = t.Ops[o];
					if (op.Kind == OpKind.Add || op.Kind == OpKind.Replace || op.Kind == OpKind.Attach) { Detach(op.Fragment, false); }
					if (op.Kind == OpKind.Hide || op.Kind == OpKind.Show)
					{
						// Undoing a hide or show only flips the flag and the visibility and never
						// calls OnHiddenChanged, unlike Android, which dispatches it when the back
						// stack is popped.
						op.Fragment.IsHidden = op.Kind == OpKind.Show;
						if (op.Fragment.View != null) { op.Fragment.View.Visibility = op.Fragment.IsHidden ? ViewStates.Gone : ViewStates.Visible; }
					}
				}
				foreach (var f in t.Removed) { Attach(f, f.ContainerId, f.Tag); }
			}
			BackStackChanged?.Invoke();
			return true;
		}

		internal FragmentBase FindById(int id) => Added.LastOrDefault(f => f.ContainerId == id) ?? Added.SelectMany(f => f.ChildCore?.Added ?? new List<FragmentBase>()).LastOrDefault(f => f.ContainerId == id);
		internal FragmentBase FindByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag);
	}

	internal static class FragmentHost
	{
		internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Activity, List<FragmentManagerCore>> Managers = new();

		internal static FragmentManagerCore For(Activity activity)
		{
			var core = new FragmentManagerCore(activity, null);
			Managers.GetOrCreateValue(activity).Add(core);
			return core;
		}

		internal static void Resume(Activity activity, bool resume)
		{
			if (!Managers.TryGetValue(activity, out var list)) { return; }
			foreach (var m in list.ToList()) { m.ResumeAll(resume); }
		}

		internal static bool PopAny(Activity activity)
		{
			if (!Managers.TryGetValue(activity, out var list)) { return false; }
			foreach (var m in list)
			{
				foreach (var f in m.Added.ToList()) { if (f.ChildCore != null && f.ChildCore.BackStack.Count > 0 && f.IsVisible) { return f.ChildCore.Pop(null, true); } }
				if (m.BackStack.Count > 0) { return m.Pop(null, true); }
			}
			return false;
		}
	}
}
