// Stand-in of the Android resource table (stubs/Android): reads the app's generated ResourceConstant ids and Resources/values/*.xml.
using System.Reflection;
using System.Xml.Linq;

namespace Android.Host
{
	internal static class ResourceTable
	{
		static readonly object sLock = new();
		static Dictionary<int, (string Kind, string Name)> sById;
		static Dictionary<string, int> sByName;
		static Dictionary<string, string> sValues;

		static void Load()
		{
			if (sById != null) { return; }
			lock (sLock)
			{
				if (sById != null) { return; }
				var byId = new Dictionary<int, (string, string)>();
				var byName = new Dictionary<string, int>(StringComparer.Ordinal);
				var type = FindConstants();
				foreach (var nested in type?.GetNestedTypes() ?? Type.EmptyTypes)
				{
					var kind = nested.Name.ToLowerInvariant() switch { "dimension" => "dimen", "boolean" => "bool", var k => k };
					foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
					{
						int id = (int)f.GetValue(null);
						byId.TryAdd(id, (kind, f.Name));
						byName[kind + "/" + f.Name] = id;
					}
				}
				var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				// Only the default values folder is read, so qualified folders such as
				// values-night or language folders are ignored, unlike Android, which picks values
				// by the device configuration.
				var dir = Path.Combine(AppContext.BaseDirectory, "Resources", "values");
				if (Directory.Exists(dir))
				{
					foreach (var file in Directory.GetFiles(dir, "*.xml"))
					{
						try
						{
							foreach (var e in XDocument.Load(file).Root.Elements())
							{
								var name = (string)e.Attribute("name");
								if (name == null || e.Name.LocalName == "public") { continue; }
								var kind = e.Name.LocalName == "item" ? (string)e.Attribute("type") ?? "item" : e.Name.LocalName;
								values[kind + "/" + name] = e.Name.LocalName == "string-array" ? string.Join("\n", e.Elements().Select(x => x.Value)) : Unescape(e.Value);
							}
						}
						catch (Exception ex) { Console.Error.WriteLine("[android] values " + file + ": " + ex.Message); }
					}
				}
				sValues = values;
				sByName = byName;
				sById = byId;
			}
		}

		static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");

		static Type FindConstants()
		{
			var asms = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var asm in HostCore.AppAssembly == null ? asms : asms.Prepend(HostCore.AppAssembly))
			{
				var t = asm.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant");
				if (t != null) { return t; }
			}
			return null;
		}

		internal static void Reset() { lock (sLock) { sById = null; } }

		internal static (string Kind, string Name) Lookup(int id)
		{
			Load();
			return sById.TryGetValue(id, out var r) ? r : (null, null);
		}

		internal static string Name(int id) => Lookup(id).Name;

		internal static int Id(string kind, string name)
		{
			Load();
			return sByName.TryGetValue(kind + "/" + name, out var id) ? id : 0;
		}

		internal static string Value(string kind, string name)
		{
			Load();
			var v = sValues.GetValueOrDefault(kind + "/" + name);
			for (int i = 0; i < 8 && v != null && v.StartsWith("@"); i++) { v = Resolve(v); }
			return v;
		}

		internal static string Resolve(string reference)
		{
			if (reference == null || !reference.StartsWith("@")) { return reference; }
			var r = reference.TrimStart('@').Replace("+", "");
			int slash = r.IndexOf('/');
			if (slash < 0) { return reference; }
			var kind = r.Substring(0, slash);
			if (kind.StartsWith("android:")) { kind = kind.Substring(8); }
			return Value(kind, r.Substring(slash + 1));
		}

		internal static string String(int id)
		{
			var (kind, name) = Lookup(id);
			// An unknown id gives an empty string in this stub, while Android throws
			// Resources.NotFoundException.
			return name == null ? "" : Value(kind, name) ?? name;
		}

		internal static int Color(int id)
		{
			var (kind, name) = Lookup(id);
			// An unknown id gives opaque black in this stub, while Android throws
			// Resources.NotFoundException.
			return ParseColor(name == null ? null : Value(kind, name));
		}

		internal static int ParseColor(string s)
		{
			if (string.IsNullOrEmpty(s) || s[0] != '#') { return unchecked((int)0xFF000000); }
			var hex = s.Substring(1);
			if (hex.Length == 3 || hex.Length == 4) { hex = string.Concat(hex.Select(c => new string(c, 2))); }
			var v = Convert.ToUInt32(hex, 16);
			return unchecked((int)(hex.Length == 6 ? v | 0xFF000000 : v));
		}

		internal static float Dimension(int id, float density)
		{
			var (kind, name) = Lookup(id);
			var v = name == null ? null : Value(kind, name);
			if (v == null) { return 0; }
			var num = new string(v.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
			float.TryParse(num, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f);
			// sp is scaled by the display density alone, not by the user's font scale as on
			// Android.
			return v.EndsWith("dp") || v.EndsWith("dip") || v.EndsWith("sp") ? f * density : f;
		}

		internal static string LayoutPath(int id)
		{
			var name = Name(id);
			return name == null ? null : Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml");
		}
	}
}
