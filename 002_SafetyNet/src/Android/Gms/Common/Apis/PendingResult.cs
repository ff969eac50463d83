/*
 * Exposes the abstract Java class PendingResult as a managed peer that ISafetyNetApi methods
 * return; none of its Java methods are bound here, so callers can only hold it or pass it on.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.Common.Apis {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.common.api']/class[@name='PendingResult']"
	[global::Android.Runtime.Register ("com/google/android/gms/common/api/PendingResult", DoNotGenerateAcw=true)]
	public abstract class PendingResult : global::Java.Lang.Object {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/common/api/PendingResult", typeof (PendingResult));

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
		/// Protected, so only subclasses or the runtime wrap a Java reference; transfer decides
		/// whether this peer owns the handle.
		/// </summary>
		protected PendingResult (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
	}
}
