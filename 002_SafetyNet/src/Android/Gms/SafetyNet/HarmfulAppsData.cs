/*
 * Exposes the Java class HarmfulAppsData as a partial managed peer; here it holds only the member
 * cache, the threshold overrides that point at this class, and a protected wrapping constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.SafetyNet {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.android.gms.safetynet']/class[@name='HarmfulAppsData']"
	[global::Android.Runtime.Register ("com/google/android/gms/safetynet/HarmfulAppsData", DoNotGenerateAcw=true)]
	public partial class HarmfulAppsData : global::Java.Lang.Object {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/safetynet/HarmfulAppsData", typeof (HarmfulAppsData));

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
		/// Lets subclasses and the runtime wrap an existing Java object; it never creates one.
		/// </summary>
		protected HarmfulAppsData (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
	}
}
