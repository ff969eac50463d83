/*
 * Exposes the Java class Api from the common api package as a sealed managed peer with no members
 * of its own, so Java references to it can be held in .NET code.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.Common.Apis {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.common.api']/class[@name='Api']"
	[global::Android.Runtime.Register ("com/google/android/gms/common/api/Api", DoNotGenerateAcw=true)]
	public sealed class Api : global::Java.Lang.Object {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/common/api/Api", typeof (Api));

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
		/// Only the runtime wraps existing Java instances through this; no public constructor
		/// exists, so .NET code never creates one.
		/// </summary>
		internal Api (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
	}
}
