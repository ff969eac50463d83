/*
 * Exposes the static members of the Java SafetyNet class to managed code: two static fields and
 * two getClient factory overloads. Every access goes through the shared _members, which resolves
 * fields and methods by name and JNI signature on each call.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.SafetyNet {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNet']"
	[global::Android.Runtime.Register ("com/google/android/gms/safetynet/SafetyNet", DoNotGenerateAcw=true)]
	public sealed class SafetyNetClass : global::Java.Lang.Object {

		/// <summary>
		/// Peer metadata shared by every static accessor and method in this class.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/safetynet/SafetyNet", typeof (SafetyNetClass));

		/// <summary>
		/// Reads the Java static field on every access and wraps the returned local reference,
		/// taking ownership of it, so no value is kept on the managed side between reads.
		/// </summary>
		[global::Android.Runtime.Register ("API")]
		public static global::Android.Gms.Common.Apis.Api API {
			get { return Java.Lang.Object.GetObject<Android.Gms.Common.Apis.Api> (_members.StaticFields.GetObjectValue ("API.Lcom/google/android/gms/common/api/Api;").Handle, JniHandleOwnership.TransferLocalRef); }
		}

		/// <summary>
		/// Same on-each-access read as API, wrapping the field's object as the interface type.
		/// </summary>
		[global::Android.Runtime.Register ("SafetyNetApi")]
		public static global::Android.Gms.SafetyNet.ISafetyNetApi SafetyNetApi {
			get { return Java.Lang.Object.GetObject<global::Android.Gms.SafetyNet.ISafetyNetApi> (_members.StaticFields.GetObjectValue ("SafetyNetApi.Lcom/google/android/gms/safetynet/SafetyNetApi;").Handle, JniHandleOwnership.TransferLocalRef); }
		}

		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Unlike the interface wrapper, the threshold class here is the SafetyNet class itself,
		/// not a per-instance runtime class.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		internal SafetyNetClass (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNet']/method[@name='getClient' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[global::Android.Runtime.Register ("getClient", "(Landroid/app/Activity;)Lcom/google/android/gms/safetynet/SafetyNetClient;", "")]
		public static unsafe global::Android.Gms.SafetyNet.SafetyNetClient GetClient (global::Android.App.Activity p0)
		{
			// Passes the activity handle, or zero for null, and wraps the returned client, taking
			// over its local reference.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getClient.(Landroid/app/Activity;)Lcom/google/android/gms/safetynet/SafetyNetClient;", __args);
				return global::Java.Lang.Object.GetObject<global::Android.Gms.SafetyNet.SafetyNetClient> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps p0 reachable until the Java call has finished, so its handle stays valid
				// while the call uses it.
				GC.KeepAlive (p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='SafetyNet']/method[@name='getClient' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[global::Android.Runtime.Register ("getClient", "(Landroid/content/Context;)Lcom/google/android/gms/safetynet/SafetyNetClient;", "")]
		public static unsafe global::Android.Gms.SafetyNet.SafetyNetClient GetClient (global::Android.Content.Context p0)
		{
			// Same steps as the Activity overload but resolved by the Context signature; since
			// Activity derives from Context, an Activity argument binds to the more specific
			// overload above at compile time.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getClient.(Landroid/content/Context;)Lcom/google/android/gms/safetynet/SafetyNetClient;", __args);
				return global::Java.Lang.Object.GetObject<global::Android.Gms.SafetyNet.SafetyNetClient> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (p0);
			}
		}
	}
}
