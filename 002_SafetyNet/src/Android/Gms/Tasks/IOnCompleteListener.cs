/*
 * Binds the Java OnCompleteListener interface in both directions: managed classes implementing
 * IOnCompleteListener receive onComplete calls from Java through the static native callback, and
 * IOnCompleteListenerInvoker lets .NET call onComplete on a listener implemented in Java.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.Tasks {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.android.gms.tasks']/interface[@name='OnCompleteListener']"
	[Register ("com/google/android/gms/tasks/OnCompleteListener", "", "Android.Gms.Tasks.IOnCompleteListenerInvoker")]
	public partial interface IOnCompleteListener : IJavaObject, IJavaPeerable {

		[Register ("onComplete", "(Lcom/google/android/gms/tasks/Task;)V", "GetOnComplete_Lcom_google_android_gms_tasks_Task_Handler:Android.Gms.Tasks.IOnCompleteListenerInvoker, SafetyNet")]
		void OnComplete (global::Android.Gms.Tasks.Task p0);
	}

	[global::Android.Runtime.Register ("com/google/android/gms/tasks/OnCompleteListener", DoNotGenerateAcw=true)]
	internal partial class IOnCompleteListenerInvoker : global::Java.Lang.Object, IOnCompleteListener {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/tasks/OnCompleteListener", typeof (IOnCompleteListenerInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Unlike the bound classes, there is no ThresholdClass override here; only the managed
		/// type is reported.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public IOnCompleteListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		/// <summary>
		/// Delegate handed to the runtime for native registration; the handler below builds it on
		/// first request and reuses it afterwards.
		/// </summary>
		static Delegate cb_onComplete_Lcom_google_android_gms_tasks_Task_;
#pragma warning disable 0169
		static Delegate GetOnComplete_Lcom_google_android_gms_tasks_Task_Handler ()
		{
			if (cb_onComplete_Lcom_google_android_gms_tasks_Task_ == null)
				cb_onComplete_Lcom_google_android_gms_tasks_Task_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnComplete_Lcom_google_android_gms_tasks_Task_);
			return cb_onComplete_Lcom_google_android_gms_tasks_Task_;
		}

		/// <summary>
		/// Entry point that Java calls: both handles are looked up with DoNotTransfer because JNI
		/// owns these references, then the call goes to the managed listener behind native__this.
		/// </summary>
		static void n_OnComplete_Lcom_google_android_gms_tasks_Task_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.IOnCompleteListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnComplete (p0);
		}
#pragma warning restore 0169

		public unsafe void OnComplete (global::Android.Gms.Tasks.Task p0)
		{
			const string __id = "onComplete.(Lcom/google/android/gms/tasks/Task;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null task is passed to Java as null.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps p0 reachable until the JNI call returns, so its peer can't be collected
				// while Java still uses the handle.
				global::System.GC.KeepAlive (p0);
			}
		}
	}
}
