// Stand-in of java.lang value types and helpers (stubs/Android): String, Integer, Boolean, Long, Double, Float, ICharSequence, IRunnable, Runnable, Thread, exceptions.
namespace Java.Lang
{
	public interface ICharSequence : Android.Runtime.IJavaObject, IEnumerable<char>
	{
		int Length();
		char CharAt(int index);
		ICharSequence SubSequenceFormatted(int start, int end);
		string ToString();
	}

	public abstract class ValueObject<T> : Object, IValue
	{
		protected ValueObject(T pValue) { Value = pValue; }
		public T Value { get; }
		object IValue.Value => Value;
		public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
		public override bool Equals(object obj) => obj is ValueObject<T> o && Equals(o.Value, Value);
		public override int GetHashCode() => Value?.GetHashCode() ?? 0;
	}

	public sealed class String : ValueObject<string>, ICharSequence
	{
		public String(string value) : base(value ?? "") { }
		public int Length() => Value.Length;
		public char CharAt(int index) => Value[index];
		public ICharSequence SubSequenceFormatted(int start, int end) => new String(Value.Substring(start, end - start));
		public IEnumerator<char> GetEnumerator() => Value.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
		public override string ToString() => Value;
	}

	public sealed class Integer : ValueObject<int>
	{
		public Integer(int value) : base(value) { }
		public int IntValue() => Value;
		public static Integer ValueOf(int value) => new Integer(value);
		/// <summary>
		/// int.Parse allows surrounding whitespace, which Java's parseInt rejects with
		/// NumberFormatException.
		/// </summary>
		public static int ParseInt(string value) => int.Parse(value);
	}

	public sealed class Long : ValueObject<long>
	{
		public Long(long value) : base(value) { }
		public long LongValue() => Value;
	}

	public sealed class Boolean : ValueObject<bool>
	{
		public Boolean(bool value) : base(value) { }
		public bool BooleanValue() => Value;
		public override string ToString() => Value ? "true" : "false";
	}

	public sealed class Double : ValueObject<double>
	{
		public Double(double value) : base(value) { }
		public double DoubleValue() => Value;
	}

	public sealed class Float : ValueObject<float>
	{
		public Float(float value) : base(value) { }
		public float FloatValue() => Value;
	}

	public interface IRunnable : Android.Runtime.IJavaObject
	{
		void Run();
	}

	public class Runnable : Object, IRunnable
	{
		readonly Action mAction;
		public Runnable() { }
		public Runnable(Action handler) { mAction = handler; }
		public virtual void Run() => mAction?.Invoke();
	}

	public class Thread : Object
	{
		readonly System.Threading.Thread mThread;
		/// <summary>
		/// Background threads here, so the process may exit while one runs; a Java thread started
		/// from a non-daemon thread keeps it alive.
		/// </summary>
		public Thread(Action runnable) { mThread = new System.Threading.Thread(() => runnable()) { IsBackground = true }; }
		public Thread(IRunnable runnable) : this(runnable.Run) { }
		public void Start() => mThread.Start();
		public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
		public void Join() => mThread.Join();
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
		public Throwable(string message, System.Exception inner) : base(message, inner) { }
		public virtual string LocalizedMessage => Message;
		public void PrintStackTrace() => Console.Error.WriteLine(this);
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string message) : base(message) { }
	}

	public class UnsupportedOperationException : RuntimeException
	{
		public UnsupportedOperationException() { }
		public UnsupportedOperationException(string message) : base(message) { }
	}

	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException() { }
		public IllegalStateException(string message) : base(message) { }
	}

	public class JavaSystem
	{
		public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		public static void Gc() => GC.Collect();
	}
}
