/*
 * Declares the managed face of the Java SafetyNetApi interface. Each method is registered with its
 * Java name and JNI signature, plus a handler in ISafetyNetApiInvoker that the runtime uses to
 * connect Java calls to it. Apart from the Context overload of IsVerifyAppsEnabled, every method
 * takes a GoogleApiClient and returns a PendingResult, so results arrive later through that object
 * rather than as return values.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.SafetyNet {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.android.gms.safetynet']/interface[@name='SafetyNetApi']"
	[Register ("com/google/android/gms/safetynet/SafetyNetApi", "", "Android.Gms.SafetyNet.ISafetyNetApiInvoker")]
	public partial interface ISafetyNetApi : IJavaObject, IJavaPeerable {

		/// <summary>
		/// The [B in the signature marks p1 as a Java byte array.
		/// </summary>
		[Register ("attest", "(Lcom/google/android/gms/common/api/GoogleApiClient;[B)Lcom/google/android/gms/common/api/PendingResult;", "GetAttest_Lcom_google_android_gms_common_api_GoogleApiClient_arrayBHandler:Android.Gms.SafetyNet.ISafetyNetApiInvoker, SafetyNet")]
		global::Android.Gms.Common.Apis.PendingResult Attest (global::Android.Gms.Common.Apis.GoogleApiClient p0, byte[] p1);

		[Register ("enableVerifyApps", "(Lcom/google/android/gms/common/api/GoogleApiClient;)Lcom/google/android/gms/common/api/PendingResult;", "GetEnableVerifyApps_Lcom_google_android_gms_common_api_GoogleApiClient_Handler:Android.Gms.SafetyNet.ISafetyNetApiInvoker, SafetyNet")]
		global::Android.Gms.Common.Apis.PendingResult EnableVerifyApps (global::Android.Gms.Common.Apis.GoogleApiClient p0);

		/// <summary>
		/// The Context overload answers at once with a Java boolean (Z), unlike the GoogleApiClient
		/// overload below, which answers through a PendingResult.
		/// </summary>
		[Register ("isVerifyAppsEnabled", "(Landroid/content/Context;)Z", "GetIsVerifyAppsEnabled_Landroid_content_Context_Handler:Android.Gms.SafetyNet.ISafetyNetApiInvoker, SafetyNet")]
		bool IsVerifyAppsEnabled (global::Android.Content.Context p0);

		/// <summary>
		/// Same Java name as the overload above; the two are told apart only by their JNI
		/// signatures, which is why each Register spells out its own.
		/// </summary>
		[Register ("isVerifyAppsEnabled", "(Lcom/google/android/gms/common/api/GoogleApiClient;)Lcom/google/android/gms/common/api/PendingResult;", "GetIsVerifyAppsEnabled_Lcom_google_android_gms_common_api_GoogleApiClient_Handler:Android.Gms.SafetyNet.ISafetyNetApiInvoker, SafetyNet")]
		global::Android.Gms.Common.Apis.PendingResult IsVerifyAppsEnabled (global::Android.Gms.Common.Apis.GoogleApiClient p0);

		[Register ("listHarmfulApps", "(Lcom/google/android/gms/common/api/GoogleApiClient;)Lcom/google/android/gms/common/api/PendingResult;", "GetListHarmfulApps_Lcom_google_android_gms_common_api_GoogleApiClient_Handler:Android.Gms.SafetyNet.ISafetyNetApiInvoker, SafetyNet")]
		global::Android.Gms.Common.Apis.PendingResult ListHarmfulApps (global::Android.Gms.Common.Apis.GoogleApiClient p0);

		/// <summary>
		/// params lets callers list the int values inline; they travel to Java as an int array
		/// ([I).
		/// </summary>
		[Register ("lookupUri", "(Lcom/google/android/gms/common/api/GoogleApiClient;Ljava/lang/String;Ljava/lang/String;[I)Lcom/google/android/gms/common/api/PendingResult;", "GetLookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Ljava_lang_String_arrayIHandler:Android.Gms.SafetyNet.ISafetyNetApiInvoker, SafetyNet")]
		global::Android.Gms.Common.Apis.PendingResult LookupUri (global::Android.Gms.Common.Apis.GoogleApiClient p0, string p1, string p2, params int[] p3);

		/// <summary>
		/// This overload takes the values as a java.util.List of Integer instead of an int array,
		/// with one string after it rather than two.
		/// </summary>
		[Register ("lookupUri", "(Lcom/google/android/gms/common/api/GoogleApiClient;Ljava/util/List;Ljava/lang/String;)Lcom/google/android/gms/common/api/PendingResult;", "GetLookupUri_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_util_List_Ljava_lang_String_Handler:Android.Gms.SafetyNet.ISafetyNetApiInvoker, SafetyNet")]
		global::Android.Gms.Common.Apis.PendingResult LookupUri (global::Android.Gms.Common.Apis.GoogleApiClient p0, IList<global::Java.Lang.Integer> p1, string p2);

		/// <summary>
		/// Takes one string after the client; compare SafetyNetClient.VerifyWithRecaptcha, which
		/// needs no client and returns a Task instead.
		/// </summary>
		[Register ("verifyWithRecaptcha", "(Lcom/google/android/gms/common/api/GoogleApiClient;Ljava/lang/String;)Lcom/google/android/gms/common/api/PendingResult;", "GetVerifyWithRecaptcha_Lcom_google_android_gms_common_api_GoogleApiClient_Ljava_lang_String_Handler:Android.Gms.SafetyNet.ISafetyNetApiInvoker, SafetyNet")]
		global::Android.Gms.Common.Apis.PendingResult VerifyWithRecaptcha (global::Android.Gms.Common.Apis.GoogleApiClient p0, string p1);
	}
}
