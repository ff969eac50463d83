// Stand-in of android.view.LayoutInflater (stubs/Android): builds views from Resources/layout/<name>.xml (element = view type, android:id = Resource.Id).
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Host;

namespace Android.Views
{
	public partial class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace sAndroid = "http://schemas.android.com/apk/res/android";
		static readonly Dictionary<string, Type> sTypes = new(StringComparer.OrdinalIgnoreCase);
		static readonly string[] sShortPrefixes = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

		protected LayoutInflater(Context context) { Context = context; }
		public Context Context { get; }
		public static LayoutInflater From(Context context) => new LayoutInflater(context);
		public virtual LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var path = ResourceTable.LayoutPath(resource);
			XElement element;
			// A missing layout gives an empty FrameLayout and a line on standard error, whereas
			// Android throws Resources.NotFoundException.
			if (path == null || !File.Exists(path))
			{
				Console.Error.WriteLine("[android] layout not found: " + (ResourceTable.Name(resource) ?? resource.ToString()));
				element = new XElement("FrameLayout");
			}
			else
			{
				element = XDocument.Load(path).Root;
			}
			if (element.Name.LocalName == "merge")
			{
				var target = root ?? new Android.Widget.FrameLayout(Context);
				foreach (var c in element.Elements()) { AddChild(c, target); }
				return target;
			}
			var view = Create(element, Context);
			if (view is ViewGroup g) { foreach (var c in element.Elements()) { AddChild(c, g); } }
			// Layout params are always filled in here, even with no root, whereas Android leaves
			// them unset when it inflates without a root.
			view.LayoutParameters ??= new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		void AddChild(XElement e, ViewGroup parent)
		{
			var name = e.Name.LocalName;
			if (name == "include")
			{
				var layout = (string)e.Attribute("layout");
				var id = ResourceTable.Id("layout", layout?.Substring(layout.IndexOf('/') + 1) ?? "");
				var before = parent.ChildCount;
				Inflate(id, parent, true);
				var incId = (string)e.Attribute(sAndroid + "id");
				if (incId != null && parent.ChildCount == before + 1) { parent.GetChildAt(before).Id = ResourceTable.Id("id", IdName(incId)); }
				return;
			}
			// Skipped in this stub, while Android requests focus for the enclosing view.
			if (name == "requestFocus") { return; }
			var view = Create(e, parent.Context ?? Context);
			parent.AddView(view);
			if (view is ViewGroup g && !(view is AdapterViewMarker)) { foreach (var c in e.Elements()) { AddChild(c, g); } }
			(view as IInflateFinished)?.OnFinishInflate();
		}

		static string IdName(string s) => s.Substring(s.IndexOf('/') + 1);

		internal static View Create(XElement e, Context context)
		{
			var type = ResolveType(e.Name.LocalName);
			var attrs = new XmlAttributeSet(e);
			View view = null;
			if (type != null)
			{
				var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
				var c2 = type.GetConstructor(flags, new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
				var c1 = type.GetConstructor(flags, new[] { typeof(Context) });
				try
				{
					view = c2 != null ? (View)c2.Invoke(new object[] { context, attrs }) : c1 != null ? (View)c1.Invoke(new object[] { context }) : null;
				}
				catch (TargetInvocationException ex)
				{
					Console.Error.WriteLine("[android] inflating " + e.Name.LocalName + ": " + ex.InnerException);
				}
			}
			else
			{
				Console.Error.WriteLine("[android] unknown view type " + e.Name.LocalName);
			}
			// An unknown view type or a failing constructor falls back to a FrameLayout or plain
			// View here, where Android throws InflateException.
			view ??= e.HasElements ? new Android.Widget.FrameLayout(context) : new View(context);
			Apply(view, e);
			return view;
		}

		static void Apply(View view, XElement e)
		{
			string A(string n) => (string)e.Attribute(sAndroid + n);
			var id = A("id");
			if (id != null) { view.Id = ResourceTable.Id("id", IdName(id)); if (view.Id == 0) { view.Id = -1; } }
			var vis = A("visibility");
			if (vis != null) { view.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible; }
			if (A("enabled") == "false") { view.Enabled = false; }
			if (A("clickable") == "true") { view.Clickable = true; }
			var tv = view as Android.Widget.TextView;
			if (tv != null && A("text") != null) { tv.Text = ResourceTable.Resolve(A("text")) ?? A("text"); }
			if (tv != null && A("hint") != null) { tv.Hint = ResourceTable.Resolve(A("hint")) ?? A("hint"); }
			if (view is Android.Widget.CompoundButton cb && A("checked") == "true") { cb.Checked = true; }
			if (view is Android.Widget.ImageView iv && A("src") is string src && src.StartsWith("@drawable/")) { iv.SetImageResource(ResourceTable.Id("drawable", IdName(src))); }
			if (A("background") is string bg && bg.StartsWith("@drawable/")) { view.Background = view.Context.Resources.GetDrawable(ResourceTable.Id("drawable", IdName(bg))); }
			if (view is Android.Widget.LinearLayout ll && A("orientation") == "vertical") { ll.Orientation = Android.Widget.Orientation.Vertical; }
			if (view is Google.Android.Material.TextField.TextInputLayout til && A("hint") != null) { til.Hint = ResourceTable.Resolve(A("hint")) ?? A("hint"); }
		}

		internal static Type ResolveType(string name)
		{
			lock (sTypes)
			{
				if (sTypes.TryGetValue(name, out var t)) { return t; }
				var candidates = name.Contains('.') ? new[] { name } : sShortPrefixes.Select(p => p + name).ToArray();
				var asms = AppDomain.CurrentDomain.GetAssemblies();
				foreach (var asm in HostCore.AppAssembly == null ? asms : asms.Prepend(HostCore.AppAssembly))
				{
					foreach (var c in candidates)
					{
						t = asm.GetType(c, false, true);
						if (t != null) { break; }
					}
					if (t != null) { break; }
				}
				if (t == null && name.Contains('.'))
				{
					var simple = name.Substring(name.LastIndexOf('.') + 1);
					t = HostCore.AllTypes().FirstOrDefault(x => typeof(View).IsAssignableFrom(x) && x.FullName.Equals(name, StringComparison.OrdinalIgnoreCase))
						?? HostCore.AllTypes().FirstOrDefault(x => typeof(View).IsAssignableFrom(x) && x.Name == simple && (x.Namespace ?? "").StartsWith("AndroidX", StringComparison.Ordinal) == name.StartsWith("androidx", StringComparison.Ordinal));
				}
				if (t != null && !typeof(View).IsAssignableFrom(t)) { t = null; }
				sTypes[name] = t;
				return t;
			}
		}
	}

	internal interface AdapterViewMarker
	{
	}

	internal interface IInflateFinished
	{
		void OnFinishInflate();
	}

	internal sealed class XmlAttributeSet : Java.Lang.Object, Android.Util.IAttributeSet
	{
		readonly XElement mElement;
		public XmlAttributeSet(XElement element) { mElement = element; }
		public int AttributeCount => mElement.Attributes().Count();
		public string GetAttributeName(int index) => mElement.Attributes().ElementAt(index).Name.LocalName;
		public string GetAttributeValue(int index) => mElement.Attributes().ElementAt(index).Value;
		public string GetAttributeValue(string @namespace, string name) => (string)mElement.Attribute(XName.Get(name, @namespace ?? ""));
		public bool GetAttributeBooleanValue(string @namespace, string attribute, bool defaultValue) => bool.TryParse(GetAttributeValue(@namespace, attribute), out var b) ? b : defaultValue;
		public int GetAttributeIntValue(string @namespace, string attribute, int defaultValue) => int.TryParse(GetAttributeValue(@namespace, attribute), out var i) ? i : defaultValue;
		public int GetAttributeResourceValue(string @namespace, string attribute, int defaultValue) => defaultValue;
	}
}
