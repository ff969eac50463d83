/*
 * Wraps a Java verify-apps user response as a managed peer whose one property,
 * IsVerifyAppsEnabled, reads a Java boolean. The getter calls isVerifyAppsEnabled through
 * _members. Java callers reach the managed property through n_IsVerifyAppsEnabled, whose delegate
 * GetIsVerifyAppsEnabledHandler creates once, as named in the Register attribute.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.SafetyNet {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.VerifyAppsUserResponse']"
	[global::Android.Runtime.Register ("com/google/android/gms/safetynet/SafetyNetApi$VerifyAppsUserResponse", DoNotGenerateAcw=true)]
	public class SafetyNetApiVerifyAppsUserResponse : global::Android.Gms.Common.Apis.Response {

		/// <summary>
		/// Hides the base class_ref with this response's Java class handle from _members.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}
		
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java handle; b says whether the reference is taken over.
		/// </summary>
		protected SafetyNetApiVerifyAppsUserResponse (IntPtr a, global::Android.Runtime.JniHandleOwnership b) : base (a, b) {}
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.VerifyAppsUserResponse']/constructor[@name='SafetyNetApi.VerifyAppsUserResponse' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe SafetyNetApiVerifyAppsUserResponse () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creation when a Java object is already attached.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "()V";
			try {
				// Start the ()V Java constructor, take ownership of its local reference, then
				// finish creation, in that order.
				var __o = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Null until GetIsVerifyAppsEnabledHandler first runs, then shared by every instance.
		/// </summary>
		static Delegate? cb_isVerifyAppsEnabled;
#pragma warning disable 0169
		static Delegate GetIsVerifyAppsEnabledHandler ()
		{
			if (cb_isVerifyAppsEnabled == null)
				cb_isVerifyAppsEnabled = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsVerifyAppsEnabled);
			return cb_isVerifyAppsEnabled;
		}

		static bool n_IsVerifyAppsEnabled (IntPtr jnienv, IntPtr native__this)
		{
			// GetObject gets the managed peer for the Java object without taking over its
			// reference.
			var __this = global::Java.Lang.Object.GetObject<global::Android.Gms.SafetyNet.SafetyNetApiVerifyAppsUserResponse> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.IsVerifyAppsEnabled;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.VerifyAppsUserResponse']/method[@name='isVerifyAppsEnabled' and count(parameter)=0]"
		public virtual unsafe bool IsVerifyAppsEnabled {
			[global::Android.Runtime.Register ("isVerifyAppsEnabled", "()Z", "GetIsVerifyAppsEnabledHandler")]
			get {
				const string __id = "isVerifyAppsEnabled.()Z";
				try {
					// Z is the JNI code for boolean; InvokeVirtualBooleanMethod returns it as a C#
					// bool, with no reference to release.
					var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		/// <summary>
		/// Binds this class to the nested Java class by its JNI name; all members above go through
		/// it.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/google/android/gms/safetynet/SafetyNetApi$VerifyAppsUserResponse", typeof (SafetyNetApiVerifyAppsUserResponse));
	}
}
#pragma warning restore 1591
