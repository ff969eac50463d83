/*
 * Wraps a Java reCAPTCHA token response as a managed peer whose single TokenResult property reads
 * the token string from Java. The getter calls getTokenResult through _members and converts the
 * returned Java string. For Java callers, n_GetTokenResult turns the managed value back into a
 * Java string. Its delegate is cached by GetGetTokenResultHandler, the name given in the Register
 * attribute.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.SafetyNet {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.RecaptchaTokenResponse']"
	[global::Android.Runtime.Register ("com/google/android/gms/safetynet/SafetyNetApi$RecaptchaTokenResponse", DoNotGenerateAcw=true)]
	public class SafetyNetApiRecaptchaTokenResponse : global::Android.Gms.Common.Apis.Response {

		/// <summary>
		/// Hides the base class_ref, so this type reports the token response's Java class handle
		/// from _members.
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

		protected SafetyNetApiRecaptchaTokenResponse (IntPtr a, global::Android.Runtime.JniHandleOwnership b) : base (a, b) {}
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.RecaptchaTokenResponse']/constructor[@name='SafetyNetApi.RecaptchaTokenResponse' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe SafetyNetApiRecaptchaTokenResponse () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero Handle means a Java object is already attached, so none is created.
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
		/// Null until GetGetTokenResultHandler first runs, then shared by all instances.
		/// </summary>
		static Delegate? cb_getTokenResult;
#pragma warning disable 0169
		static Delegate GetGetTokenResultHandler ()
		{
			if (cb_getTokenResult == null)
				cb_getTokenResult = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetTokenResult);
			return cb_getTokenResult;
		}

		static IntPtr n_GetTokenResult (IntPtr jnienv, IntPtr native__this)
		{
			// GetObject gets the managed peer for the Java object without taking over the
			// reference.
			var __this = global::Java.Lang.Object.GetObject<global::Android.Gms.SafetyNet.SafetyNetApiRecaptchaTokenResponse> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// NewString makes a Java string local reference from the managed value; Java receives
			// this from getTokenResult.
			return Android.Runtime.JNIEnv.NewString (__this.TokenResult);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetApi.RecaptchaTokenResponse']/method[@name='getTokenResult' and count(parameter)=0]"
		public virtual unsafe string? TokenResult {
			[global::Android.Runtime.Register ("getTokenResult", "()Ljava/lang/String;", "GetGetTokenResultHandler")]
			get {
				const string __id = "getTokenResult.()Ljava/lang/String;";
				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// GetString reads the Java string into a C# string, and TransferLocalRef lets
					// it release the local reference; the property is declared string?, so it may
					// be null.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		/// <summary>
		/// Binds this class to the nested Java class by its JNI name; all members above resolve
		/// through it.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/google/android/gms/safetynet/SafetyNetApi$RecaptchaTokenResponse", typeof (SafetyNetApiRecaptchaTokenResponse));
	}
}
#pragma warning restore 1591
