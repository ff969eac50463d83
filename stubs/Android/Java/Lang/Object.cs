// Stand-in of Java's java.lang.Object peer (stubs/Android): a managed object with a handle in an in-process handle table.
using System.Collections.Concurrent;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Object : IJavaObject, IDisposable, Java.Interop.IJavaPeerable
	{
		static long sNext;
		static readonly ConcurrentDictionary<IntPtr, WeakReference<object>> sTable = new();

		public IntPtr Handle { get; private set; }
		public Java.Interop.JniObjectReference PeerReference => new Java.Interop.JniObjectReference(Handle);
		public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;
		protected virtual IntPtr ThresholdClass => IntPtr.Zero;
		protected virtual System.Type ThresholdType => GetType();

		public Object()
		{
			SetHandle(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
			SetHandle(handle, transfer);
		}

		/// <summary>
		/// The transfer argument is ignored here; Xamarin uses it to decide whether to release the
		/// passed reference.
		/// </summary>
		protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
		{
			if (value == IntPtr.Zero)
			{
				value = (IntPtr)Interlocked.Increment(ref sNext);
			}
			Handle = value;
			sTable[value] = new WeakReference<object>(this);
		}

		internal static IntPtr Register(object pValue)
		{
			if (pValue == null) { return IntPtr.Zero; }
			if (pValue is Object o) { return o.Handle; }
			var h = (IntPtr)Interlocked.Increment(ref sNext);
			sTable[h] = new WeakReference<object>(pValue);
			return h;
		}

		internal static object Lookup(IntPtr handle)
		{
			return handle != IntPtr.Zero && sTable.TryGetValue(handle, out var w) && w.TryGetTarget(out var o) ? o : null;
		}

		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class
		{
			var o = Lookup(handle);
			return o as T ?? (o == null ? null : (T)(object)ToJava(o));
		}

		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class => GetObject<T>(handle, transfer);

		public T JavaCast<T>() where T : class => (T)(object)this;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Empty here, so Handle and its table entry stay; Xamarin's Dispose releases the JNI
		/// reference and zeroes Handle.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		internal static Object ToJava(object pValue) => pValue switch
		{
			null => null,
			Object o => o,
			string s => new String(s),
			int i => new Integer(i),
			long l => new Long(l),
			bool b => new Boolean(b),
			double d => new Double(d),
			float f => new Float(f),
			_ => new ObjectWrapper(pValue),
		};

		public static implicit operator Object(int value) => new Integer(value);
		public static implicit operator Object(long value) => new Long(value);
		public static implicit operator Object(bool value) => new Boolean(value);
		public static implicit operator Object(double value) => new Double(value);
		public static implicit operator Object(float value) => new Float(value);
		public static implicit operator Object(string value) => value == null ? null : new String(value);
		public static explicit operator int(Object value) => Convert.ToInt32(((IValue)value).Value);
		public static explicit operator long(Object value) => Convert.ToInt64(((IValue)value).Value);
		public static explicit operator bool(Object value) => Convert.ToBoolean(((IValue)value).Value);
		public static explicit operator double(Object value) => Convert.ToDouble(((IValue)value).Value);
		public static explicit operator float(Object value) => Convert.ToSingle(((IValue)value).Value);
		public static explicit operator string(Object value) => value?.ToString();
	}

	internal interface IValue
	{
		object Value { get; }
	}

	internal sealed class ObjectWrapper : Object, IValue
	{
		public ObjectWrapper(object pValue) { Value = pValue; }
		public object Value { get; }
		public override string ToString() => Value?.ToString();
		public override bool Equals(object obj) => obj is ObjectWrapper w && Equals(w.Value, Value);
		public override int GetHashCode() => Value?.GetHashCode() ?? 0;
	}
}
