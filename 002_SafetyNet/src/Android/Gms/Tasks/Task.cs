/*
 * Binds the Java Task class. The abstract Task declares the four members AsAsync relies on: the
 * exception, the success flag, the result and adding a completion listener. TaskInvoker implements
 * them with JNI calls, so a Java task can be wrapped even though Task is abstract. Each getter
 * makes a fresh call with no caching, so reading Result twice asks Java twice.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.Tasks {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.tasks']/class[@name='Task']"
	[global::Android.Runtime.Register ("com/google/android/gms/tasks/Task", DoNotGenerateAcw=true)]
	public abstract partial class Task : global::Java.Lang.Object {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/tasks/Task", typeof (Task));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected Task (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Nullable because Java may return no exception; AsAsync falls back to its own
		/// RuntimeException in that case.
		/// </summary>
		public abstract global::Java.Lang.Exception? Exception {
			[Register ("getException", "()Ljava/lang/Exception;", "")] get;
		}

		public abstract bool IsSuccessful {
			[Register ("isSuccessful", "()Z", "")] get;
		}

		/// <summary>
		/// Typed as a plain Java object; callers narrow it to the expected type, as AsAsync does
		/// with JavaCast.
		/// </summary>
		public abstract global::Java.Lang.Object? Result {
			[Register ("getResult", "()Ljava/lang/Object;", "")] get;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.tasks']/class[@name='Task']/method[@name='addOnCompleteListener' and count(parameter)=1 and parameter[1][@type='com.google.android.gms.tasks.OnCompleteListener&lt;TResult&gt;']]"
		[Register ("addOnCompleteListener", "(Lcom/google/android/gms/tasks/OnCompleteListener;)Lcom/google/android/gms/tasks/Task;", "")]
		public abstract global::Android.Gms.Tasks.Task AddOnCompleteListener (global::Android.Gms.Tasks.IOnCompleteListener p0);
	}

	[global::Android.Runtime.Register ("com/google/android/gms/tasks/Task", DoNotGenerateAcw=true)]
	internal partial class TaskInvoker : Task {

		/// <summary>
		/// Lets the runtime wrap any Java task handle as a Task, since Task itself is abstract.
		/// </summary>
		public TaskInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		/// <summary>
		/// A separate cache keyed to TaskInvoker, though it names the same Java class as Task's
		/// cache.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/tasks/Task", typeof (TaskInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public override unsafe global::Java.Lang.Exception? Exception {
			[Register ("getException", "()Ljava/lang/Exception;", "")]
			get {
				const string __id = "getException.()Ljava/lang/Exception;";
				try {
					// TransferLocalRef gives the returned local reference to the wrapper; a Java
					// null yields a null Exception.
					var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<global::Java.Lang.Exception> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		public override unsafe bool IsSuccessful {
			[Register ("isSuccessful", "()Z", "")]
			get {
				const string __id = "isSuccessful.()Z";
				try {
					// A JNI boolean comes back directly, with no reference to release.
					var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		public override unsafe global::Java.Lang.Object? Result {
			[Register ("getResult", "()Ljava/lang/Object;", "")]
			get {
				const string __id = "getResult.()Ljava/lang/Object;";
				try {
					var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
					// Wrapped as a plain Java.Lang.Object; callers narrow it with JavaCast rather
					// than a C# cast.
					return global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		[Register ("addOnCompleteListener", "(Lcom/google/android/gms/tasks/OnCompleteListener;)Lcom/google/android/gms/tasks/Task;", "")]
		public override unsafe global::Android.Gms.Tasks.Task AddOnCompleteListener (global::Android.Gms.Tasks.IOnCompleteListener p0)
		{
			const string __id = "addOnCompleteListener.(Lcom/google/android/gms/tasks/OnCompleteListener;)Lcom/google/android/gms/tasks/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null listener is passed to Java as null; otherwise the listener's own JNI
				// handle is used.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, __args);
				// The returned Java Task is wrapped with TransferLocalRef; AsAsync discards it and
				// relies on the listener alone.
				return global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the listener peer alive until Java has received its handle, so it can't be
				// collected mid-call.
				global::System.GC.KeepAlive (p0);
			}
		}
	}
}
