// Stand-in of android.app Fragment, FragmentManager, FragmentTransaction and DialogFragment (stubs/Android) over the shared fragment host.
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	[Flags]
	public enum PopBackStackFlags
	{
		None = 0,
		Inclusive = 1,
	}

	public partial class Fragment : FragmentBase
	{
		public Fragment() { }
		protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public Activity Activity => HostActivity;
		public FragmentManager FragmentManager => Manager == null ? null : new FragmentManager(Manager);
		public FragmentManager ChildFragmentManager => new FragmentManager(ChildCore ??= new FragmentManagerCore(HostActivity, this));
		public Fragment ParentFragment => Manager?.Parent as Fragment;
		public Fragment TargetFragment => Target as Fragment;
		public int TargetRequestCode => base.TargetRequestCode;
		public void SetTargetFragment(Fragment fragment, int requestCode) { Target = fragment; base.TargetRequestCode = requestCode; }
		public virtual void OnAttach(Activity activity) { }
		public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
		internal override void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
		public override void OnAttach(Context context) { if (context is Activity a) { OnAttach(a); } }
	}

	public partial class FragmentManager : FragmentManagerOf<Fragment>
	{
		internal FragmentManager(FragmentManagerCore core) : base(core) { }
		internal FragmentManager(Activity activity) : base(FragmentHost.For(activity)) { }
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(Core);
		public void PopBackStack(string name, PopBackStackFlags flags) => PopBackStack(name, (int)flags);
		public bool PopBackStackImmediate(string name, PopBackStackFlags flags) => PopImmediate(name, (int)flags);
	}

	public partial class FragmentTransaction : FragmentTransactionOf<FragmentTransaction, Fragment>
	{
		internal FragmentTransaction(FragmentManagerCore manager) : base(manager) { }
		/// <summary>
		/// The transition and back-stack restriction calls are accepted and ignored. Android
		/// animates with the transit, and after DisallowAddToBackStack a later AddToBackStack
		/// throws.
		/// </summary>
		public FragmentTransaction SetTransition(FragmentTransit transit) => this;
		public FragmentTransaction DisallowAddToBackStack() => this;
	}

	public enum FragmentTransit
	{
		None = 0,
		FragmentOpen = 4097,
		FragmentClose = 8194,
		FragmentFade = 4099,
	}

	public partial class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
	{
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
		/// <summary>
		/// Style and theme are ignored here; Android applies them to the dialog it creates.
		/// </summary>
		public void SetStyle(DialogFragmentStyle style, int theme) { }
		internal override View CreateViewFor(ViewGroup container) { Dialog = DialogFragmentCore.Create(this, () => OnCreateDialog(null), Cancelable); return base.CreateViewFor(container); }
		internal override void AfterViewCreated() => DialogFragmentCore.SetContent(Dialog, View);
		internal override void AfterStart() => Dialog?.Show();
		internal override void BeforeRemove() => DialogFragmentCore.Hide(Dialog);
	}

	public enum DialogFragmentStyle
	{
		Normal = 0,
		NoTitle = 1,
		NoFrame = 2,
		NoInput = 3,
	}
}

namespace Android.Host
{
	/// <summary>The manager calls shared by the android.app and androidx fragment managers.</summary>
	public abstract class FragmentManagerOf<F> : Java.Lang.Object where F : FragmentBase
	{
		internal readonly FragmentManagerCore Core;
		internal FragmentManagerOf(FragmentManagerCore core) { Core = core; }
		public int BackStackEntryCount => Core.BackStack.Count;
		public IList<F> Fragments => Core.Added.OfType<F>().ToList();
		public F FindFragmentById(int id) => Core.FindById(id) as F;
		public F FindFragmentByTag(string tag) => Core.FindByTag(tag) as F;
		public void PopBackStack() => HostCore.Post(() => Core.Pop(null, true), 0);
		public void PopBackStack(string name, int flags) => HostCore.Post(() => Core.Pop(name, (flags & 1) != 0), 0);
		public bool PopBackStackImmediate() => HostCore.Run(() => Core.Pop(null, true));
		internal bool PopImmediate(string name, int flags) => HostCore.Run(() => Core.Pop(name, (flags & 1) != 0));
		/// <summary>
		/// Always returns true without running anything, where Android runs the pending
		/// transactions and returns whether there were any.
		/// </summary>
		public bool ExecutePendingTransactions() => true;
		/// <summary>
		/// Removing a handler does nothing here, so a subscribed handler keeps being called; in
		/// Android, removal stops it.
		/// </summary>
		public event EventHandler BackStackChanged { add => Core.BackStackChanged += () => value(this, EventArgs.Empty); remove { } }
	}

	/// <summary>The transaction calls shared by the android.app and androidx fragment transactions; T is the transaction type they return.</summary>
	public abstract class FragmentTransactionOf<T, F> : Java.Lang.Object where T : FragmentTransactionOf<T, F> where F : FragmentBase
	{
		readonly TransactionCore mCore;
		internal FragmentTransactionOf(FragmentManagerCore manager) { mCore = new TransactionCore(manager); }
		T Op(OpKind kind, F fragment, int containerViewId = 0, string tag = null) { mCore.Op(kind, fragment, containerViewId, tag); return (T)this; }
		public T Add(int containerViewId, F fragment) => Op(OpKind.Add, fragment, containerViewId);
		public T Add(int containerViewId, F fragment, string tag) => Op(OpKind.Add, fragment, containerViewId, tag);
		public T Add(F fragment, string tag) => Op(OpKind.Add, fragment, 0, tag);
		public T Replace(int containerViewId, F fragment) => Op(OpKind.Replace, fragment, containerViewId);
		public T Replace(int containerViewId, F fragment, string tag) => Op(OpKind.Replace, fragment, containerViewId, tag);
		public T Remove(F fragment) => Op(OpKind.Remove, fragment);
		public T Hide(F fragment) => Op(OpKind.Hide, fragment);
		public T Show(F fragment) => Op(OpKind.Show, fragment);
		public T Detach(F fragment) => Op(OpKind.Detach, fragment);
		public T Attach(F fragment) => Op(OpKind.Attach, fragment);
		public T AddToBackStack(string name) { mCore.AddToBackStack = true; mCore.BackStackName = name; return (T)this; }
		/// <summary>
		/// Custom animations are ignored by this stub, unlike Android, which plays them on the
		/// fragment changes.
		/// </summary>
		public T SetCustomAnimations(int enter, int exit) => (T)this;
		public T SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => (T)this;
		public int Commit() => mCore.Commit(false);
		public int CommitAllowingStateLoss() => mCore.Commit(false);
		public void CommitNow() => mCore.Commit(true);
		public void CommitNowAllowingStateLoss() => mCore.Commit(true);
	}

	internal static class DialogFragmentCore
	{
		internal static Android.App.Dialog Create(FragmentBase owner, Func<Android.App.Dialog> factory, bool cancelable)
		{
			var d = factory();
			if (d == null) { return null; }
			d.SetCancelable(cancelable);
			if (owner is IDialogInterfaceOnCancelListener c) { d.CancelEvent += (s, e) => c.OnCancel(d); }
			if (owner is IDialogInterfaceOnDismissListener l) { d.DismissEvent += (s, e) => l.OnDismiss(d); }
			return d;
		}

		internal static void SetContent(Android.App.Dialog d, View view)
		{
			if (d != null && view != null && view.Parent == null) { d.SetContentView(view); }
		}

		internal static void Hide(Android.App.Dialog d)
		{
			if (d != null && d.IsShowing) { d.Dismiss(); }
		}

		internal static void Remove(FragmentBase f) => HostCore.Post(() => f.Manager?.Detach(f, false), 0);
	}
}
