// Stand-in of Android.Runtime (stubs/Android): handle ownership, Register/Preserve attributes and a minimal in-process JNIEnv.
using System.Collections;
using Java.Interop;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2,
		DoNotRegister = 16,
	}

	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Struct, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; Connector = connector; }
		public string Name { get; }
		public string Signature { get; set; }
		public string Connector { get; set; }
		public bool DoNotGenerateAcw { get; set; }
		public int ApiSince { get; set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
		public bool Conditional;
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	public struct JValue
	{
		internal IntPtr mHandle;
		public JValue(IntPtr value) { mHandle = value; }
		public JValue(int value) { mHandle = (IntPtr)value; }
		public JValue(bool value) { mHandle = (IntPtr)(value ? 1 : 0); }
		public JValue(long value) { mHandle = (IntPtr)value; }
	}

	public static class JNINativeWrapper
	{
		/// <summary>
		/// Returns the delegate unchanged, while Xamarin.Android wraps it so that managed
		/// exceptions are passed on to Java.
		/// </summary>
		public static Delegate CreateDelegate(Delegate dlg) => dlg;
	}

	public class XAPeerMembers : JniPeerMembers
	{
		public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
	}

	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => (TResult)(object)instance;
	}

	public static class JNIEnv
	{
		public static IntPtr NewString(string text) => text == null ? IntPtr.Zero : Java.Lang.Object.Register(new Java.Lang.String(text));
		public static string GetString(IntPtr value, JniHandleOwnership transfer) => Java.Lang.Object.Lookup(value)?.ToString();
		public static IntPtr ToLocalJniHandle(IJavaObject value) => value?.Handle ?? IntPtr.Zero;
		/// <summary>
		/// Does nothing in this stub, unlike JNI, which frees the reference; registered objects
		/// stay reachable through their handle.
		/// </summary>
		public static void DeleteLocalRef(IntPtr handle) { }
		public static void DeleteGlobalRef(IntPtr handle) { }
		public static IntPtr NewGlobalRef(IntPtr handle) => handle;
		public static IntPtr GetObjectClass(IntPtr handle) => Java.Lang.Object.Register(Java.Lang.Object.Lookup(handle)?.GetType());
		public static string GetClassNameFromInstance(IntPtr handle) => Java.Lang.Object.Lookup(handle)?.GetType().FullName;
		/// <summary>
		/// The klass argument is ignored here, so any handle that resolves to an object counts as
		/// an instance of every class, unlike JNI.
		/// </summary>
		public static bool IsInstanceOf(IntPtr handle, IntPtr klass) => Java.Lang.Object.Lookup(handle) != null;
		public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => Java.Lang.Object.Register(name + signature);
		/// <summary>
		/// Always throws in this stub, while JNI invokes the Java method; the message names the
		/// registered method name and signature.
		/// </summary>
		public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms) => throw new NotSupportedException("JNI call " + Java.Lang.Object.Lookup(jmethod));
		public static unsafe IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => throw new NotSupportedException("JNI call " + Java.Lang.Object.Lookup(jmethod));
		public static unsafe bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => throw new NotSupportedException("JNI call " + Java.Lang.Object.Lookup(jmethod));
		public static IntPtr NewArray<T>(T[] array) => array == null ? IntPtr.Zero : Java.Lang.Object.Register(array.Clone());
		public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type) => (Array)(Java.Lang.Object.Lookup(array_ptr) as Array)?.Clone();
		public static void CopyArray(IntPtr src, Array dest) { if (Java.Lang.Object.Lookup(src) is Array a) { Array.Copy(a, dest, Math.Min(a.Length, dest.Length)); } }
		public static void CopyArray(Array src, IntPtr dest) { if (Java.Lang.Object.Lookup(dest) is Array a) { Array.Copy(src, a, Math.Min(a.Length, src.Length)); } }
	}

	public class JavaList<T> : Java.Lang.Object, IList<T>
	{
		readonly List<T> mItems;
		public JavaList() { mItems = new List<T>(); }
		public JavaList(IEnumerable<T> items) { mItems = new List<T>(items); }
		public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => Java.Lang.Object.Lookup(handle) as IList<T>;
		public static IntPtr ToLocalJniHandle(IList<T> items) => items == null ? IntPtr.Zero : Java.Lang.Object.Register(items as JavaList<T> ?? new JavaList<T>(items));
		public T this[int index] { get => mItems[index]; set => mItems[index] = value; }
		public int Count => mItems.Count;
		public bool IsReadOnly => false;
		public void Add(T item) => mItems.Add(item);
		public void Clear() => mItems.Clear();
		public bool Contains(T item) => mItems.Contains(item);
		public void CopyTo(T[] array, int arrayIndex) => mItems.CopyTo(array, arrayIndex);
		public IEnumerator<T> GetEnumerator() => mItems.GetEnumerator();
		public int IndexOf(T item) => mItems.IndexOf(item);
		public void Insert(int index, T item) => mItems.Insert(index, item);
		public bool Remove(T item) => mItems.Remove(item);
		public void RemoveAt(int index) => mItems.RemoveAt(index);
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
