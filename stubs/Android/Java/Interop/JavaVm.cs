// Stand-in of the Java VM side of JNI (stubs/Android): Java objects made by stand-in Java code get managed peers by their [Register] class name, keep their Java-side state, and call managed overrides back through [Register] connectors.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Java.Interop
{
	internal static class JavaVm
	{
		static readonly ConcurrentDictionary<string, Type> sPeerTypes = new();
		static readonly ConditionalWeakTable<object, object> sState = new();

		/// <summary>Creates the Java object jniClass holding pState and returns its managed peer (an invoker for interfaces and abstract classes).</summary>
		internal static Java.Lang.Object NewObject(string jniClass, object pState)
		{
			var type = sPeerTypes.GetOrAdd(jniClass, FindPeerType);
			var handle = Java.Lang.Object.Register(pState ?? jniClass);
			var peer = (Java.Lang.Object)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { handle, JniHandleOwnership.TransferLocalRef }, null);
			sState.AddOrUpdate(peer, pState);
			return peer;
		}

		internal static T State<T>(object pPeer) => pPeer != null && sState.TryGetValue(pPeer, out var s) ? (T)s : default;

		/// <summary>Java calling a method that a managed peer implements: runs the n_* marshal method named by the method's [Register] connector.</summary>
		internal static object CallBack(IJavaObject pPeer, string name, string signature, params object[] args)
		{
			var types = new List<Type>(pPeer.GetType().GetInterfaces());
			for (var t = pPeer.GetType(); t != null; t = t.BaseType) { types.Add(t); }
			foreach (var m in types.SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
			{
				var r = m.GetCustomAttribute<RegisterAttribute>();
				if (r == null || r.Name != name || r.Signature != signature || string.IsNullOrEmpty(r.Connector)) { continue; }
				var parts = r.Connector.Split(':', 2);
				var owner = parts.Length > 1 ? Type.GetType(parts[1], true) : m.DeclaringType;
				var marshal = (Delegate)owner.GetMethod(parts[0], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
				var call = new object[] { IntPtr.Zero, pPeer.Handle }.Concat(args.Select(a => (object)Java.Lang.Object.Register(a))).ToArray();
				return marshal.DynamicInvoke(call);
			}
			throw new NotSupportedException("No managed " + name + signature + " on " + pPeer.GetType());
		}

		static Type FindPeerType(string jniClass)
		{
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm != typeof(JavaVm).Assembly && !asm.GetReferencedAssemblies().Any(a => a.Name == typeof(JavaVm).Assembly.GetName().Name)) { continue; }
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				var found = types.FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.GetCustomAttribute<RegisterAttribute>(false)?.Name == jniClass);
				if (found != null) { return found; }
			}
			throw new NotSupportedException("No managed peer type for " + jniClass);
		}
	}
}
