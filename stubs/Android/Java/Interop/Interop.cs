// Stand-in of Java.Interop (stubs/Android): peer members dispatch "JNI" calls to managed handlers registered in-process.
using System.Collections.Concurrent;
using Android.Runtime;

namespace Java.Interop
{
	public interface IJavaPeerable
	{
		JniObjectReference PeerReference { get; }
	}

	public struct JniObjectReference
	{
		public JniObjectReference(IntPtr handle) { Handle = handle; }
		public IntPtr Handle { get; }
		public bool IsValid => Handle != IntPtr.Zero;
	}

	public struct JniArgumentValue
	{
		internal long mValue;
		internal double mDouble;
		public JniArgumentValue(IntPtr value) { mValue = (long)value; mDouble = 0; }
		public JniArgumentValue(int value) { mValue = value; mDouble = 0; }
		public JniArgumentValue(long value) { mValue = value; mDouble = 0; }
		public JniArgumentValue(bool value) { mValue = value ? 1 : 0; mDouble = 0; }
		public JniArgumentValue(double value) { mValue = 0; mDouble = value; }
		public JniArgumentValue(float value) { mValue = 0; mDouble = value; }
	}

	public sealed class JniType
	{
		public JniType(string name) { Name = name; PeerReference = new JniObjectReference(Java.Lang.Object.Register(name)); }
		public string Name { get; }
		public JniObjectReference PeerReference { get; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}

	public delegate object JniHandler(object self, object[] args);

	public class JniPeerMembers
	{
		static readonly ConcurrentDictionary<string, JniHandler> sHandlers = new();

		public static void Implement(string jniPeerTypeName, string encodedMember, JniHandler handler) => sHandlers[jniPeerTypeName + "/" + encodedMember] = handler;

		public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
		{
			JniPeerTypeName = jniPeerTypeName;
			ManagedPeerType = managedPeerType;
			JniPeerType = new JniType(jniPeerTypeName);
			InstanceMethods = new JniInstanceMethods(this);
			StaticMethods = new JniStaticMethods(this);
			StaticFields = new JniStaticFields(this);
		}

		public string JniPeerTypeName { get; }
		public Type ManagedPeerType { get; }
		public JniType JniPeerType { get; }
		public JniInstanceMethods InstanceMethods { get; }
		public JniStaticMethods StaticMethods { get; }
		public JniStaticFields StaticFields { get; }

		internal unsafe object Call(string encodedMember, object self, JniArgumentValue* args)
		{
			if (!sHandlers.TryGetValue(JniPeerTypeName + "/" + encodedMember, out var h))
			{
				// A member with no handler registered through Implement throws
				// NotSupportedException in this stub, rather than being invoked on a Java object.
				throw new NotSupportedException("No stand-in for " + JniPeerTypeName + "." + encodedMember);
			}
			var sig = encodedMember.Substring(encodedMember.IndexOf('(') + 1);
			var list = new List<object>();
			for (int i = 0, n = 0; i < sig.Length && sig[i] != ')'; i++, n++)
			{
				var a = args[n];
				char c = sig[i];
				while (sig[i] == '[') { i++; }
				if (sig[i] == 'L') { i = sig.IndexOf(';', i); }
				list.Add(c switch
				{
					'I' or 'S' or 'B' or 'C' => (object)(int)a.mValue,
					'J' => a.mValue,
					'Z' => a.mValue != 0,
					'D' => a.mDouble,
					'F' => (float)a.mDouble,
					_ => Java.Lang.Object.Lookup((IntPtr)a.mValue),
				});
			}
			return h(self, list.ToArray());
		}

		public sealed class JniInstanceMethods
		{
			readonly JniPeerMembers mOwner;
			internal JniInstanceMethods(JniPeerMembers owner) { mOwner = owner; }
			/// <summary>
			/// No Java object is created: the reference is always zero and FinishCreateInstance
			/// does nothing, unlike Java.Interop, which allocates and constructs the Java peer.
			/// </summary>
			public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) => new JniObjectReference(IntPtr.Zero);
			public unsafe void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) { }
			public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => new JniObjectReference(Java.Lang.Object.Register(mOwner.Call(encodedMember, self, parameters)));
			public unsafe JniObjectReference InvokeAbstractObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => InvokeVirtualObjectMethod(encodedMember, self, parameters);
			public unsafe int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToInt32(mOwner.Call(encodedMember, self, parameters));
			public unsafe long InvokeVirtualInt64Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToInt64(mOwner.Call(encodedMember, self, parameters));
			public unsafe bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToBoolean(mOwner.Call(encodedMember, self, parameters));
			public unsafe void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => mOwner.Call(encodedMember, self, parameters);
		}

		public sealed class JniStaticMethods
		{
			readonly JniPeerMembers mOwner;
			internal JniStaticMethods(JniPeerMembers owner) { mOwner = owner; }
			public unsafe JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => new JniObjectReference(Java.Lang.Object.Register(mOwner.Call(encodedMember, null, parameters)));
		}

		public sealed class JniStaticFields
		{
			readonly JniPeerMembers mOwner;
			internal JniStaticFields(JniPeerMembers owner) { mOwner = owner; }
			public unsafe JniObjectReference GetObjectValue(string encodedMember) => new JniObjectReference(Java.Lang.Object.Register(mOwner.Call(encodedMember + "()", null, null)));
		}
	}
}
