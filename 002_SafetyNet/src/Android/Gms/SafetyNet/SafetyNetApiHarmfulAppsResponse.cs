/*
 * Exposes a Java harmful-apps response object to C# as a managed peer of the Java class named in
 * _members. It has three read-only properties: the harmful app list, the hours since the last scan
 * that found a harmful app, and the last scan time in milliseconds. Each getter calls the Java
 * getter through _members by its JNI name and signature, then converts the result. Java callers go
 * the other way: each n_ method reaches the managed property, so a C# subclass override runs. Its
 * Get...Handler method, named in the getter's Register attribute, builds that delegate once and
 * caches it in the matching cb_ field.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.SafetyNet {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.HarmfulAppsResponse']"
	[global::Android.Runtime.Register ("com/google/android/gms/safetynet/SafetyNetApi$HarmfulAppsResponse", DoNotGenerateAcw=true)]
	public class SafetyNetApiHarmfulAppsResponse : global::Android.Gms.Common.Apis.Response {

		/// <summary>
		/// Hides the base class_ref, so asking this type for its Java class gives the harmful-apps
		/// response class handle from _members, not the one for Response.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}
		
		/// <summary>
		/// ThresholdClass and ThresholdType give the base peer code this type's Java class and
		/// managed type, both read from the same _members instance.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java object handle that already exists; b says whether the wrapper takes over
		/// that reference.
		/// </summary>
		protected SafetyNetApiHarmfulAppsResponse (IntPtr a, global::Android.Runtime.JniHandleOwnership b) : base (a, b) {}
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.HarmfulAppsResponse']/constructor[@name='SafetyNetApi.HarmfulAppsResponse' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe SafetyNetApiHarmfulAppsResponse () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero Handle means a Java object is already attached to this instance, so no new
			// one is created.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "()V";
			try {
				// Creation runs in this order: start the Java object with the no-argument
				// constructor ()V, take ownership of its local reference through SetHandle, then
				// finish creation for this peer.
				var __o = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Stays null until GetGetHarmfulAppsListHandler first runs; being static, one delegate
		/// then serves every instance.
		/// </summary>
		static Delegate? cb_getHarmfulAppsList;
#pragma warning disable 0169
		static Delegate GetGetHarmfulAppsListHandler ()
		{
			if (cb_getHarmfulAppsList == null)
				cb_getHarmfulAppsList = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetHarmfulAppsList);
			return cb_getHarmfulAppsList;
		}

		/// <summary>
		/// Called from Java with the JNI environment and the Java object; GetObject gets its
		/// managed peer without taking over the reference, and the property is read through that
		/// peer.
		/// </summary>
		static IntPtr n_GetHarmfulAppsList (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Android.Gms.SafetyNet.SafetyNetApiHarmfulAppsResponse> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Converts the managed list into a Java List local reference, the type that the
			// ()Ljava/util/List; signature returns to Java.
			return global::Android.Runtime.JavaList<global::Android.Gms.SafetyNet.HarmfulAppsData>.ToLocalJniHandle (__this.HarmfulAppsList);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.HarmfulAppsResponse']/method[@name='getHarmfulAppsList' and count(parameter)=0]"
		public virtual unsafe global::System.Collections.Generic.IList<global::Android.Gms.SafetyNet.HarmfulAppsData> HarmfulAppsList {
			[global::Android.Runtime.Register ("getHarmfulAppsList", "()Ljava/util/List;", "GetGetHarmfulAppsListHandler")]
			get {
				const string __id = "getHarmfulAppsList.()Ljava/util/List;";
				try {
					// A virtual call by JNI id string, so an override of getHarmfulAppsList in a
					// Java subclass is the one that runs.
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// TransferLocalRef hands the local reference returned by the call to the
					// JavaList wrapper, which then owns it.
					return global::Android.Runtime.JavaList<global::Android.Gms.SafetyNet.HarmfulAppsData>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
				}
			}
		}

		static Delegate? cb_getHoursSinceLastScanWithHarmfulApp;
#pragma warning disable 0169
		static Delegate GetGetHoursSinceLastScanWithHarmfulAppHandler ()
		{
			if (cb_getHoursSinceLastScanWithHarmfulApp == null)
				cb_getHoursSinceLastScanWithHarmfulApp = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetHoursSinceLastScanWithHarmfulApp);
			return cb_getHoursSinceLastScanWithHarmfulApp;
		}

		static int n_GetHoursSinceLastScanWithHarmfulApp (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Android.Gms.SafetyNet.SafetyNetApiHarmfulAppsResponse> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.HoursSinceLastScanWithHarmfulApp;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.HarmfulAppsResponse']/method[@name='getHoursSinceLastScanWithHarmfulApp' and count(parameter)=0]"
		public virtual unsafe int HoursSinceLastScanWithHarmfulApp {
			[global::Android.Runtime.Register ("getHoursSinceLastScanWithHarmfulApp", "()I", "GetGetHoursSinceLastScanWithHarmfulAppHandler")]
			get {
				const string __id = "getHoursSinceLastScanWithHarmfulApp.()I";
				try {
					var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		static Delegate? cb_getLastScanTimeMs;
#pragma warning disable 0169
		static Delegate GetGetLastScanTimeMsHandler ()
		{
			if (cb_getLastScanTimeMs == null)
				cb_getLastScanTimeMs = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_GetLastScanTimeMs);
			return cb_getLastScanTimeMs;
		}

		static long n_GetLastScanTimeMs (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Android.Gms.SafetyNet.SafetyNetApiHarmfulAppsResponse> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.LastScanTimeMs;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.HarmfulAppsResponse']/method[@name='getLastScanTimeMs' and count(parameter)=0]"
		public virtual unsafe long LastScanTimeMs {
			[global::Android.Runtime.Register ("getLastScanTimeMs", "()J", "GetGetLastScanTimeMsHandler")]
			get {
				const string __id = "getLastScanTimeMs.()J";
				try {
					// J is the JNI code for a 64-bit Java long, read into a C# long.
					var __rm = _members.InstanceMethods.InvokeVirtualInt64Method (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		/// <summary>
		/// Binds this class to the Java class by its JNI name, where $ marks a nested class; every
		/// property, constructor and handle lookup above goes through this one instance.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/google/android/gms/safetynet/SafetyNetApi$HarmfulAppsResponse", typeof (SafetyNetApiHarmfulAppsResponse));
	}
}
#pragma warning restore 1591
