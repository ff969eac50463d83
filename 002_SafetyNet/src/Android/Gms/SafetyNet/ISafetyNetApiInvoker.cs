/*
 * Wraps a Java object that implements the SafetyNetApi interface so managed code can call it, and
 * supplies static callbacks that let Java calls reach a managed implementation. Each outgoing
 * method lazily looks up and caches a JNI method ID against the instance's runtime class, converts
 * managed arguments into JNI handles, calls through JNIEnv, wraps the returned reference, and
 * releases the temporary handles it created. The class reference is obtained as a global reference
 * in the constructor and released in Dispose, so calls belong between those two points. Incoming
 * callbacks go the other way: they turn raw handles into managed objects, call the interface
 * method, and turn the result back into a local handle.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.SafetyNet {
	[global::Android.Runtime.Register ("com/google/android/gms/safetynet/SafetyNetApi", DoNotGenerateAcw=true)]
	internal class ISafetyNetApiInvoker : global::Java.Lang.Object, ISafetyNetApi {

		/// <summary>
		/// Peer metadata for the Java interface type, shared by all instances; java_class_ref and
		/// JniPeerMembers read from it, while per-call method lookups use the instance's own
		/// class_ref instead.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/safetynet/SafetyNetApi", typeof (ISafetyNetApiInvoker));

		/// <summary>
		/// Handle of the interface class itself, used only by Validate to check an instance's type
		/// before the base constructor runs.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Returns the runtime class of the wrapped object, not the interface class, so it only
		/// holds a usable value after the constructor has set class_ref and before Dispose clears
		/// it.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global reference to the concrete Java class of the wrapped instance; every GetMethodID
		/// lookup in this class resolves against it. This object owns the reference and frees it in
		/// Dispose.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Returns the managed peer for a raw handle; the transfer flag decides whether that
		/// handle's reference is taken over or left with the caller.
		/// </summary>
		public static ISafetyNetApi GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<ISafetyNetApi> (handle, transfer);
		}

		/// <summary>
		/// Runs as the base constructor argument, so a handle whose object does not implement the
		/// interface throws InvalidCastException before any wrapper state exists. The message names
		/// the instance's actual Java class.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException ("Unable to convert instance of type '" + JNIEnv.GetClassNameFromInstance (handle) + "' to type 'com.google.android.gms.safetynet.SafetyNetApi'.");
			return handle;
		}

		/// <summary>
		/// The field is zeroed after deletion, so a second Dispose skips the delete instead of
		/// freeing the same global reference twice.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Validate is applied to the handle before the base class takes it. GetObjectClass yields
		/// a local reference that is only valid in the current JNI frame, so it is promoted to a
		/// global reference for later calls and the local one is deleted at once rather than left
		/// in the local reference table.
		/// </summary>
		public ISafetyNetApiInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		#region  Subclass Proxy

		/// <summary>
		/// Cached delegate for the Java-to-managed attest callback; the static field keeps it
		/// reachable, so it is built at most once and stays alive while native code may hold it.
		/// </summary>
		static Delegate cb_attest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayB;
#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate on the first request and returns that same instance afterwards; the
		/// cast to _JniMarshal_PPLL_L fixes the native shape as env, this and two object handles,
		/// returning a handle.
		/// </summary>
		static Delegate GetAttest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayBHandler ()
		{
			if (cb_attest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayB == null)
				cb_attest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_Attest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayB);
			return cb_attest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayB;
		}

		/// <summary>
		/// Called from Java with handles borrowed from the caller, hence DoNotTransfer; the byte
		/// array is copied into a managed array before Attest runs. Afterwards the managed array is
		/// written back into the Java array, so changes made by the managed implementation reach
		/// the Java caller; a null array skips the write-back. The result goes back as a new local
		/// handle.
		/// </summary>
		static IntPtr n_Attest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			Android.Gms.SafetyNet.ISafetyNetApi __this = global::Java.Lang.Object.GetObject<Android.Gms.SafetyNet.ISafetyNetApi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Android.Gms.Common.Apis.GoogleApiClient p0 = global::Java.Lang.Object.GetObject<Android.Gms.Common.Apis.GoogleApiClient> (native_p0, JniHandleOwnership.DoNotTransfer);
			byte[] p1 = (byte[]) JNIEnv.GetArray (native_p1, JniHandleOwnership.DoNotTransfer, typeof (byte));
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Attest (p0, p1));
			if (p1 != null)
				JNIEnv.CopyArray (p1, native_p1);
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Per-instance cache of the attest method ID; zero means it has not been looked up yet.
		/// </summary>
		IntPtr id_attest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayB;
		/// <summary>
		/// A null client is passed as a zero handle. The byte array is copied into a new Java
		/// array, the call runs, and the Java array is then copied back into p1, so a 3-byte p1
		/// that the Java method overwrites holds the new 3 bytes on return.
		/// </summary>
		public unsafe global::Android.Gms.Common.Apis.PendingResult Attest (global::Android.Gms.Common.Apis.GoogleApiClient p0, byte[] p1)
		{
			// The first call resolves the method by name and JNI signature against class_ref;
			// later calls on this instance reuse the cached ID.
			if (id_attest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayB == IntPtr.Zero)
				id_attest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayB = JNIEnv.GetMethodID (class_ref, "attest", "(Lcom/google/android/gms/common/api/GoogleApiClient;[B)Lcom/google/android/gms/common/api/PendingResult;");
			IntPtr native_p1 = JNIEnv.NewArray (p1);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JValue (native_p1);
			// TransferLocalRef hands the returned local reference over to the wrapper, which takes
			// ownership of it.
			global::Android.Gms.Common.Apis.PendingResult __ret = global::Java.Lang.Object.GetObject<global::Android.Gms.Common.Apis.PendingResult> (JNIEnv.CallObjectMethod  (Handle, id_attest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayB, __args), JniHandleOwnership.TransferLocalRef);
			// Copy-back and cleanup both depend on p1 being non-null, and the temporary Java array
			// is freed only after its contents have been read back.
			if (p1 != null) {
				JNIEnv.CopyArray (native_p1, p1);
				JNIEnv.DeleteLocalRef (native_p1);
			}
			return __ret;
		}

		/// <summary>
		/// Callback delegate for enableVerifyApps, cached the same way as the attest one but shaped
		/// for a single object parameter.
		/// </summary>
		static Delegate cb_enableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_;
#pragma warning disable 0169
		static Delegate GetEnableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_Handler ()
		{
			if (cb_enableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_ == null)
				cb_enableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_EnableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_);
			return cb_enableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_;
		}

		/// <summary>
		/// Wraps the borrowed handles, calls EnableVerifyApps on the managed implementation and
		/// returns its result as a fresh local handle.
		/// </summary>
		static IntPtr n_EnableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			Android.Gms.SafetyNet.ISafetyNetApi __this = global::Java.Lang.Object.GetObject<Android.Gms.SafetyNet.ISafetyNetApi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Android.Gms.Common.Apis.GoogleApiClient p0 = global::Java.Lang.Object.GetObject<Android.Gms.Common.Apis.GoogleApiClient> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.EnableVerifyApps (p0));
		}
#pragma warning restore 0169

		IntPtr id_enableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_;
		/// <summary>
		/// Passes the client handle straight through; no temporary JNI objects are created, so
		/// nothing has to be deleted after the call.
		/// </summary>
		public unsafe global::Android.Gms.Common.Apis.PendingResult EnableVerifyApps (global::Android.Gms.Common.Apis.GoogleApiClient p0)
		{
			if (id_enableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_ == IntPtr.Zero)
				id_enableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_ = JNIEnv.GetMethodID (class_ref, "enableVerifyApps", "(Lcom/google/android/gms/common/api/GoogleApiClient;)Lcom/google/android/gms/common/api/PendingResult;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Common.Apis.PendingResult> (JNIEnv.CallObjectMethod  (Handle, id_enableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_, __args), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate for the Context overload of isVerifyAppsEnabled; it uses the bool-returning
		/// marshal type because this Java overload returns a boolean rather than an object.
		/// </summary>
		static Delegate cb_isVerifyAppsEnabled_Landroid_content_Context_;
#pragma warning disable 0169
		static Delegate GetIsVerifyAppsEnabled_Landroid_content_Context_Handler ()
		{
			if (cb_isVerifyAppsEnabled_Landroid_content_Context_ == null)
				cb_isVerifyAppsEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsVerifyAppsEnabled_Landroid_content_Context_);
			return cb_isVerifyAppsEnabled_Landroid_content_Context_;
		}

		/// <summary>
		/// Returns the managed bool directly, with no handle conversion, matching the Z return in
		/// the Java signature.
		/// </summary>
		static bool n_IsVerifyAppsEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			Android.Gms.SafetyNet.ISafetyNetApi __this = global::Java.Lang.Object.GetObject<Android.Gms.SafetyNet.ISafetyNetApi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Android.Content.Context p0 = global::Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
			return __this.IsVerifyAppsEnabled (p0);
		}
#pragma warning restore 0169

		IntPtr id_isVerifyAppsEnabled_Landroid_content_Context_;
		/// <summary>
		/// The Java call returns a boolean through CallBooleanMethod, unlike the GoogleApiClient
		/// overload, which returns a PendingResult.
		/// </summary>
		public unsafe bool IsVerifyAppsEnabled (global::Android.Content.Context p0)
		{
			if (id_isVerifyAppsEnabled_Landroid_content_Context_ == IntPtr.Zero)
				id_isVerifyAppsEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isVerifyAppsEnabled", "(Landroid/content/Context;)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			return JNIEnv.CallBooleanMethod  (Handle, id_isVerifyAppsEnabled_Landroid_content_Context_, __args);
		}

		/// <summary>
		/// Delegate for the GoogleApiClient overload of isVerifyAppsEnabled; its own cache field
		/// keeps the two same-named Java methods apart, since each has a different signature.
		/// </summary>
		static Delegate cb_isVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_;
#pragma warning disable 0169
		static Delegate GetIsVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_Handler ()
		{
			if (cb_isVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_ == null)
				cb_isVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_IsVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_);
			return cb_isVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_;
		}

		static IntPtr n_IsVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			Android.Gms.SafetyNet.ISafetyNetApi __this = global::Java.Lang.Object.GetObject<Android.Gms.SafetyNet.ISafetyNetApi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Android.Gms.Common.Apis.GoogleApiClient p0 = global::Java.Lang.Object.GetObject<Android.Gms.Common.Apis.GoogleApiClient> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.IsVerifyAppsEnabled (p0));
		}
#pragma warning restore 0169

		IntPtr id_isVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_;
		/// <summary>
		/// Same Java name as the Context overload but a different JNI signature, so it has its own
		/// method ID field and lookup.
		/// </summary>
		public unsafe global::Android.Gms.Common.Apis.PendingResult IsVerifyAppsEnabled (global::Android.Gms.Common.Apis.GoogleApiClient p0)
		{
			if (id_isVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_ == IntPtr.Zero)
				id_isVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_ = JNIEnv.GetMethodID (class_ref, "isVerifyAppsEnabled", "(Lcom/google/android/gms/common/api/GoogleApiClient;)Lcom/google/android/gms/common/api/PendingResult;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Common.Apis.PendingResult> (JNIEnv.CallObjectMethod  (Handle, id_isVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_, __args), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate for the listHarmfulApps callback, shaped for one object parameter and an object
		/// result.
		/// </summary>
		static Delegate cb_listHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_;
#pragma warning disable 0169
		static Delegate GetListHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_Handler ()
		{
			if (cb_listHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_ == null)
				cb_listHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_ListHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_);
			return cb_listHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_;
		}

		/// <summary>
		/// Converts the borrowed client handle, calls ListHarmfulApps and returns the result as a
		/// new local handle.
		/// </summary>
		static IntPtr n_ListHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			Android.Gms.SafetyNet.ISafetyNetApi __this = global::Java.Lang.Object.GetObject<Android.Gms.SafetyNet.ISafetyNetApi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Android.Gms.Common.Apis.GoogleApiClient p0 = global::Java.Lang.Object.GetObject<Android.Gms.Common.Apis.GoogleApiClient> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.ListHarmfulApps (p0));
		}
#pragma warning restore 0169

		IntPtr id_listHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_;
		/// <summary>
		/// Marshals only the client handle and wraps the returned PendingResult, the same pattern
		/// as EnableVerifyApps.
		/// </summary>
		public unsafe global::Android.Gms.Common.Apis.PendingResult ListHarmfulApps (global::Android.Gms.Common.Apis.GoogleApiClient p0)
		{
			if (id_listHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_ == IntPtr.Zero)
				id_listHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_ = JNIEnv.GetMethodID (class_ref, "listHarmfulApps", "(Lcom/google/android/gms/common/api/GoogleApiClient;)Lcom/google/android/gms/common/api/PendingResult;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Common.Apis.PendingResult> (JNIEnv.CallObjectMethod  (Handle, id_listHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_, __args), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate for the lookupUri overload that takes a client, two strings and an int array.
		/// </summary>
		static Delegate cb_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayI;
#pragma warning disable 0169
		static Delegate GetLookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayIHandler ()
		{
			if (cb_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayI == null)
				cb_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLL_L) n_LookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayI);
			return cb_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayI;
		}

		/// <summary>
		/// Both strings are copied into managed strings. The int array is copied in, passed to
		/// LookupUri and written back afterwards, so the Java array reflects any change made on the
		/// managed side; a null array skips the write-back.
		/// </summary>
		static IntPtr n_LookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3)
		{
			Android.Gms.SafetyNet.ISafetyNetApi __this = global::Java.Lang.Object.GetObject<Android.Gms.SafetyNet.ISafetyNetApi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Android.Gms.Common.Apis.GoogleApiClient p0 = global::Java.Lang.Object.GetObject<Android.Gms.Common.Apis.GoogleApiClient> (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_p2, JniHandleOwnership.DoNotTransfer);
			int[] p3 = (int[]) JNIEnv.GetArray (native_p3, JniHandleOwnership.DoNotTransfer, typeof (int));
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.LookupUri (p0, p1, p2, p3));
			if (p3 != null)
				JNIEnv.CopyArray (p3, native_p3);
			return __ret;
		}
#pragma warning restore 0169

		IntPtr id_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayI;
		/// <summary>
		/// p3 is a params array, so LookupUri(client, a, b, 1, 2) builds a two-element int array
		/// that is copied into a new Java int array. Both strings become new Java strings that are
		/// deleted after the call.
		/// </summary>
		public unsafe global::Android.Gms.Common.Apis.PendingResult LookupUri (global::Android.Gms.Common.Apis.GoogleApiClient p0, string p1, string p2, params int[] p3)
		{
			if (id_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayI == IntPtr.Zero)
				id_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayI = JNIEnv.GetMethodID (class_ref, "lookupUri", "(Lcom/google/android/gms/common/api/GoogleApiClient;Ljava/lang/String;Ljava/lang/String;[I)Lcom/google/android/gms/common/api/PendingResult;");
			IntPtr native_p1 = JNIEnv.NewString (p1);
			IntPtr native_p2 = JNIEnv.NewString (p2);
			IntPtr native_p3 = JNIEnv.NewArray (p3);
			JValue* __args = stackalloc JValue [4];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (native_p2);
			__args [3] = new JValue (native_p3);
			global::Android.Gms.Common.Apis.PendingResult __ret = global::Java.Lang.Object.GetObject<global::Android.Gms.Common.Apis.PendingResult> (JNIEnv.CallObjectMethod  (Handle, id_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayI, __args), JniHandleOwnership.TransferLocalRef);
			// The string references are deleted regardless of the inputs, while the array cleanup
			// below runs only when p3 is non-null, after the Java contents are copied back into
			// p3.
			JNIEnv.DeleteLocalRef (native_p1);
			JNIEnv.DeleteLocalRef (native_p2);
			if (p3 != null) {
				JNIEnv.CopyArray (native_p3, p3);
				JNIEnv.DeleteLocalRef (native_p3);
			}
			return __ret;
		}

		/// <summary>
		/// Delegate for the lookupUri overload that takes a java.util.List of Integer and one
		/// string.
		/// </summary>
		static Delegate cb_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetLookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_Handler ()
		{
			if (cb_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_ == null)
				cb_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_L) n_LookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_);
			return cb_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_;
		}

		/// <summary>
		/// The list handle is wrapped as a JavaList of Integer without taking ownership, so the
		/// reference stays with the Java caller.
		/// </summary>
		static IntPtr n_LookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			Android.Gms.SafetyNet.ISafetyNetApi __this = global::Java.Lang.Object.GetObject<Android.Gms.SafetyNet.ISafetyNetApi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Android.Gms.Common.Apis.GoogleApiClient p0 = global::Java.Lang.Object.GetObject<Android.Gms.Common.Apis.GoogleApiClient> (native_p0, JniHandleOwnership.DoNotTransfer);
			System.Collections.Generic.IList<Java.Lang.Integer> p1 = Android.Runtime.JavaList<Java.Lang.Integer>.FromJniHandle (native_p1, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_p2, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.LookupUri (p0, p1, p2));
		}
#pragma warning restore 0169

		IntPtr id_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_;
		/// <summary>
		/// The managed list is converted to a Java list local handle before the call, and both it
		/// and the string handle are deleted afterwards. Unlike the array overload, nothing is
		/// copied back into p1.
		/// </summary>
		public unsafe global::Android.Gms.Common.Apis.PendingResult LookupUri (global::Android.Gms.Common.Apis.GoogleApiClient p0, global::System.Collections.Generic.IList<global::Java.Lang.Integer> p1, string p2)
		{
			if (id_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_ == IntPtr.Zero)
				id_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "lookupUri", "(Lcom/google/android/gms/common/api/GoogleApiClient;Ljava/util/List;Ljava/lang/String;)Lcom/google/android/gms/common/api/PendingResult;");
			IntPtr native_p1 = Android.Runtime.JavaList<Java.Lang.Integer>.ToLocalJniHandle (p1);
			IntPtr native_p2 = JNIEnv.NewString (p2);
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (native_p2);
			global::Android.Gms.Common.Apis.PendingResult __ret = global::Java.Lang.Object.GetObject<global::Android.Gms.Common.Apis.PendingResult> (JNIEnv.CallObjectMethod  (Handle, id_lookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			JNIEnv.DeleteLocalRef (native_p1);
			JNIEnv.DeleteLocalRef (native_p2);
			return __ret;
		}

		/// <summary>
		/// Delegate for the verifyWithRecaptcha callback, taking a client and one string.
		/// </summary>
		static Delegate cb_verifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetVerifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Handler ()
		{
			if (cb_verifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_ == null)
				cb_verifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_VerifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_);
			return cb_verifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_;
		}

		/// <summary>
		/// The raw parameters are named native_client and native_siteKey here, but they map to p0
		/// and p1 in the same way as in the other callbacks.
		/// </summary>
		static IntPtr n_VerifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_client, IntPtr native_siteKey)
		{
			Android.Gms.SafetyNet.ISafetyNetApi __this = global::Java.Lang.Object.GetObject<Android.Gms.SafetyNet.ISafetyNetApi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Android.Gms.Common.Apis.GoogleApiClient p0 = global::Java.Lang.Object.GetObject<Android.Gms.Common.Apis.GoogleApiClient> (native_client, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_siteKey, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.VerifyWithRecaptcha (p0, p1));
		}
#pragma warning restore 0169

		IntPtr id_verifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_;
		/// <summary>
		/// Converts the string argument to a temporary Java string, calls verifyWithRecaptcha and
		/// deletes that string afterwards; the client handle is passed through unchanged.
		/// </summary>
		public unsafe global::Android.Gms.Common.Apis.PendingResult VerifyWithRecaptcha (global::Android.Gms.Common.Apis.GoogleApiClient p0, string p1)
		{
			if (id_verifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_ == IntPtr.Zero)
				id_verifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "verifyWithRecaptcha", "(Lcom/google/android/gms/common/api/GoogleApiClient;Ljava/lang/String;)Lcom/google/android/gms/common/api/PendingResult;");
			IntPtr native_p1 = JNIEnv.NewString (p1);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JValue (native_p1);
			global::Android.Gms.Common.Apis.PendingResult __ret = global::Java.Lang.Object.GetObject<global::Android.Gms.Common.Apis.PendingResult> (JNIEnv.CallObjectMethod  (Handle, id_verifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			JNIEnv.DeleteLocalRef (native_p1);
			return __ret;
		}

		#endregion
	}
}
