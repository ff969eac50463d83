/*
 * Wraps the Java SafetyNetClient so the reCAPTCHA check can be started from .NET:
 * VerifyWithRecaptcha makes the raw JNI call and returns the Java Task, and
 * VerifyWithRecaptchaAsync chains that through AsAsync to give an awaitable result.
 */
using System;
using Android.Gms.Extensions;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.SafetyNet {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetClient']"
	[global::Android.Runtime.Register ("com/google/android/gms/safetynet/SafetyNetClient", DoNotGenerateAcw=true)]
	public partial class SafetyNetClient : global::Java.Lang.Object {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/safetynet/SafetyNetClient", typeof (SafetyNetClient));

		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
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

		protected SafetyNetClient (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNetClient']/method[@name='verifyWithRecaptcha' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("verifyWithRecaptcha", "(Ljava/lang/String;)Lcom/google/android/gms/tasks/Task;", "")]
		public unsafe global::Android.Gms.Tasks.Task VerifyWithRecaptcha (string p0)
		{
			const string __id = "verifyWithRecaptcha.(Ljava/lang/String;)Lcom/google/android/gms/tasks/Task;";
			// Creates a JNI local reference for the string, which the finally block must free
			// whether the call succeeds or throws.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				// One argument slot on the stack, matching the single String in the signature.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// Virtual dispatch, so a Java subclass that overrides verifyWithRecaptcha is
				// honoured.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// TransferLocalRef hands the returned local reference to the wrapper, which then
				// owns and releases it.
				return global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Completes with the reCAPTCHA response once the Java task has finished.
		/// </summary>
		public System.Threading.Tasks.Task<SafetyNetApiRecaptchaTokenResponse> VerifyWithRecaptchaAsync (string siteKey)
		{
			// Passes siteKey on unchanged; a failed Java task surfaces as an exception when the
			// result is awaited.
			return VerifyWithRecaptcha (siteKey).AsAsync<SafetyNetApiRecaptchaTokenResponse> ();
		}
	}
}
