/*
 * Exposes the Java class Response as a non-sealed managed peer; beyond the usual peer members it
 * publishes class_ref so other code in this assembly can reach the JNI class handle.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.Common.Apis {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.common.api']/class[@name='Response']"
	[global::Android.Runtime.Register ("com/google/android/gms/common/api/Response", DoNotGenerateAcw=true)]
	public class Response : global::Java.Lang.Object {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/common/api/Response", typeof (Response));

		/// <summary>
		/// Same handle that ThresholdClass returns, read from the shared member cache.
		/// </summary>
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

		protected Response (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
	}
}
