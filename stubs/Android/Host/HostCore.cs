// Stand-in of the Android runtime's process side (stubs/Android): the one UI thread with its queue, the activity stack, services and broadcasts.
using System.Collections.Concurrent;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Host
{
	internal sealed class UiSynchronizationContext : SynchronizationContext
	{
		public override void Post(SendOrPostCallback d, object state) => HostCore.Post(() => d(state), 0);
		public override void Send(SendOrPostCallback d, object state) => HostCore.Run(() => d(state));
		public override SynchronizationContext CreateCopy() => this;
	}

	internal sealed class WindowRoot : Android.Widget.FrameLayout
	{
		public WindowRoot(Context context) : base(context) { }
	}

	internal static class HostCore
	{
		static readonly BlockingCollection<Action> sQueue = new();
		static Thread sThread;
		static int sBusy;
		static int sDelayed;
		internal static Assembly AppAssembly;
		internal static string DataDir = Path.Combine(Path.GetTempPath(), "android-data");
		internal static string PackageName = "app";
		internal static View FocusedView;
		internal static readonly List<Activity> Stack = new();
		internal static readonly List<Dialog> Dialogs = new();
		internal static readonly List<string> Toasts = new();
		internal static readonly List<Exception> Errors = new();
		internal static readonly Dictionary<Type, Android.App.Service> Services = new();
		static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context, bool Local)> sReceivers = new();

		internal static bool IsUiThread => Thread.CurrentThread == sThread;

		internal static void EnsureThread()
		{
			lock (sQueue)
			{
				if (sThread != null) { return; }
				// The UI thread is a background thread started on first use, not the thread that
				// started the process as on Android.
				sThread = new Thread(Loop) { IsBackground = true, Name = "android-ui" };
				sThread.Start();
			}
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
			foreach (var a in sQueue.GetConsumingEnumerable())
			{
				// An exception from a queued action is only recorded and logged and the loop goes
				// on, while on Android an uncaught exception on the main thread ends the process.
				try { a(); }
				catch (Exception e) { Errors.Add(e); Console.Error.WriteLine("[android-ui] " + e); }
				finally { Interlocked.Decrement(ref sBusy); }
			}
		}

		internal static void Post(Action action, long delayMs)
		{
			EnsureThread();
			if (delayMs <= 0)
			{
				Interlocked.Increment(ref sBusy);
				sQueue.Add(action);
				return;
			}
			bool counted = delayMs <= 10000;
			if (counted) { Interlocked.Increment(ref sDelayed); }
			_ = Task.Delay(TimeSpan.FromMilliseconds(delayMs)).ContinueWith(_ =>
			{
				Post(action, 0);
				if (counted) { Interlocked.Decrement(ref sDelayed); }
			});
		}

		internal static void RunOnUi(Action action)
		{
			if (IsUiThread) { action(); } else { Post(action, 0); }
		}

		internal static T Run<T>(Func<T> func)
		{
			EnsureThread();
			if (IsUiThread) { return func(); }
			var tcs = new TaskCompletionSource<T>();
			Post(() => { try { tcs.SetResult(func()); } catch (Exception e) { tcs.SetException(e); } }, 0);
			return tcs.Task.GetAwaiter().GetResult();
		}

		internal static void Run(Action action) => Run<object>(() => { action(); return null; });

		internal static void WaitIdle(int timeoutMs, int quietMs = 200)
		{
			if (IsUiThread) { return; }
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			var quietSince = DateTime.UtcNow;
			while (DateTime.UtcNow < end)
			{
				Thread.Sleep(10);
				bool idle = Volatile.Read(ref sBusy) == 0 && Volatile.Read(ref sDelayed) == 0 && ThreadPool.PendingWorkItemCount == 0;
				if (!idle) { quietSince = DateTime.UtcNow; }
				else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMs) { return; }
			}
		}

		internal static Activity Top => Stack.LastOrDefault(a => !a.IsFinishing) ?? Stack.LastOrDefault();

		internal static void StartActivity(Context from, Intent intent, int requestCode, object caller)
		{
			var type = intent?.Component?.ManagedType ?? FindType(intent?.Component?.ClassName);
			if (type == null || !typeof(Activity).IsAssignableFrom(type))
			{
				// Nothing is thrown here, unlike Android, which throws ActivityNotFoundException
				// when no activity matches the intent.
				Console.Error.WriteLine("[android] no activity for intent " + intent?.Action + " " + (intent?.Component?.ClassName ?? intent?.DataString));
				// A request to another app (a gallery or camera) waits for AndroidHost.AnswerPick.
				if (requestCode >= 0) { PendingPick = (intent, requestCode, caller ?? from as Activity); }
				return;
			}
			Post(() => Launch(type, intent, requestCode, caller ?? from as Activity), 0);
		}

		static void Launch(Type type, Intent intent, int requestCode, object caller)
		{
			var flags = intent.Flags;
			var prev = Top;
			if ((flags & ActivityFlags.ClearTask) != 0)
			{
				foreach (var a in Stack.ToList()) { Destroy(a, a == prev); }
				prev = null;
			}
			else if ((flags & ActivityFlags.ClearTop) != 0 && Stack.Any(a => a.GetType() == type))
			{
				int i = Stack.FindLastIndex(a => a.GetType() == type);
				foreach (var a in Stack.Skip(i + 1).Reverse().ToList()) { Destroy(a, a == prev); }
				prev = null;
				if ((flags & ActivityFlags.SingleTop) != 0)
				{
					var existing = Stack[i];
					existing.Intent = intent;
					existing.DoNewIntent(intent);
					existing.DoResume();
					return;
				}
				Destroy(Stack[i], false);
			}
			var act = (Activity)Activator.CreateInstance(type, true);
			act.Prepare(intent, requestCode, caller);
			prev?.DoPause();
			Stack.Add(act);
			act.DoCreate();
			if (act.IsFinishing) { return; }
			act.DoStart();
			act.DoResume();
			prev?.DoStop();
			var attr = prev?.GetType().GetCustomAttribute<ActivityAttribute>();
			if (attr != null && attr.NoHistory) { Destroy(prev, false); }
		}

		static void Destroy(Activity a, bool wasTop)
		{
			if (wasTop) { a.DoPause(); a.DoStop(); }
			a.DoDestroy();
			Stack.Remove(a);
			Dialogs.RemoveAll(d => d.OwnerActivity == a);
		}

		internal static void Finish(Activity a)
		{
			Post(() =>
			{
				if (!Stack.Contains(a)) { return; }
				bool wasTop = a == Stack.Last();
				Destroy(a, wasTop);
				if (a.RequestCode >= 0) { DeliverResult(a); }
				if (wasTop && Stack.Count > 0)
				{
					var top = Stack.Last();
					top.DoRestart();
					top.DoStart();
					top.DoResume();
				}
			}, 0);
		}

		internal static (Intent Intent, int RequestCode, object Caller)? PendingPick;

		/// Delivers a result to a caller of StartActivityForResult as the answering activity's Finish would.
		internal static void DeliverResult(object caller, int requestCode, Result resultCode, Intent data)
		{
			if (caller is Activity act) { act.DoActivityResult(requestCode, resultCode, data); } else if (caller is FragmentBase f) { f.DeliverResult(requestCode, resultCode, data); }
		}

		static void DeliverResult(Activity a)
		{
			switch (a.Caller)
			{
				case Activity act when Stack.Contains(act):
					act.DoActivityResult(a.RequestCode, a.ResultCodeValue, a.ResultDataValue);
					break;
				case FragmentBase f:
					f.DeliverResult(a.RequestCode, a.ResultCodeValue, a.ResultDataValue);
					break;
			}
		}

		internal static Type FindType(string className)
		{
			if (string.IsNullOrEmpty(className)) { return null; }
			var asms = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var asm in AppAssembly == null ? asms : asms.Prepend(AppAssembly))
			{
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in types)
				{
					if (string.Equals(t.FullName, className, StringComparison.OrdinalIgnoreCase)) { return t; }
					var n = t.GetCustomAttribute<ActivityAttribute>()?.Name ?? t.GetCustomAttribute<ServiceAttribute>()?.Name ?? t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Name;
					if (n != null && string.Equals(n, className, StringComparison.OrdinalIgnoreCase)) { return t; }
				}
			}
			return null;
		}

		internal static IEnumerable<Type> AllTypes()
		{
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in types) { yield return t; }
			}
		}

		internal static ComponentName StartService(Context from, Intent intent)
		{
			var type = intent?.Component?.ManagedType ?? FindType(intent?.Component?.ClassName);
			if (type == null || !typeof(Android.App.Service).IsAssignableFrom(type)) { return null; }
			Post(() =>
			{
				if (!Services.TryGetValue(type, out var s))
				{
					s = (Android.App.Service)Activator.CreateInstance(type, true);
					Services[type] = s;
					s.OnCreate();
				}
				s.DoStartCommand(intent);
			}, 0);
			return new ComponentName(from, type);
		}

		internal static bool StopService(Intent intent)
		{
			var type = intent?.Component?.ManagedType;
			if (type == null || !Services.ContainsKey(type)) { return false; }
			Post(() => { if (Services.Remove(type, out var s)) { s.OnDestroy(); } }, 0);
			return true;
		}

		internal static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter, bool local)
		{
			lock (sReceivers) { sReceivers.Add((receiver, filter, context, local)); }
			// Always null in this stub and sticky broadcasts are never replayed, while Android
			// returns the latest sticky intent that matches the filter.
			return null;
		}

		internal static void UnregisterReceiver(BroadcastReceiver receiver, bool local)
		{
			lock (sReceivers) { sReceivers.RemoveAll(r => r.Receiver == receiver && r.Local == local); }
		}

		internal static void SendBroadcast(Intent intent, bool local)
		{
			List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context, bool Local)> targets;
			lock (sReceivers) { targets = sReceivers.Where(r => r.Local == local && r.Filter.Matches(intent)).ToList(); }
			var ctx = Application.Context;
			foreach (var t in targets) { Post(() => t.Receiver.OnReceive(t.Context ?? ctx, intent), 0); }
			if (local) { return; }
			var explicitType = intent.Component?.ManagedType ?? FindType(intent.Component?.ClassName);
			var types = explicitType != null ? new[] { explicitType } : ManifestReceivers(intent);
			foreach (var type in types.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)))
			{
				Post(() => ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(ctx, intent), 0);
			}
		}

		static IEnumerable<Type> ManifestReceivers(Intent intent)
		{
			if (AppAssembly == null || intent.Action == null) { return Array.Empty<Type>(); }
			return AppAssembly.GetTypes().Where(t => t.GetCustomAttribute<BroadcastReceiverAttribute>() != null
				&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
		}

		internal static Java.Lang.Object GetSystemService(Context context, string name) => name switch
		{
			Context.LayoutInflaterService => LayoutInflater.From(context),
			Context.InputMethodService => Android.Views.InputMethods.InputMethodManager.Instance,
			Context.NotificationService => NotificationManager.Instance,
			Context.ActivityService => ActivityManager.Instance,
			Context.WindowService => WindowManagerImpl.Instance,
			Context.ClipboardService => ClipboardManager.Instance,
			_ => ExtraServices.TryGetValue(name, out var f) ? f(context) : null,
		};

		public static readonly ConcurrentDictionary<string, Func<Context, Java.Lang.Object>> ExtraServices = new();

		/// <summary>
		/// Only RaiseEnd is posted to the UI queue and no frames are drawn, whereas Android plays
		/// the animation over its duration before it ends.
		/// </summary>
		internal static void RunAnimation(View view, Android.Views.Animations.Animation animation) => Post(() => animation?.RaiseEnd(), 0);
	}
}
