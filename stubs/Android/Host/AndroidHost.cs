// Stand-in of the Android device for the start program and tests (stubs/Android): starts the app, prints the screen and delivers taps, text, list picks and back.
// Ids: a view is named by its Resource.Id name; dialog buttons are button1 (positive), button2 (negative), button3 (neutral); dialog texts are title and message;
// a toolbar's up arrow is "up"; Item(id, n) picks row n of a list/grid (header rows count), spinner, recycler or tab layout, page n of a view pager, or pulls a swipe-refresh layout.
// A view without an id is named by its type name, as the screen prints it (the first visible one matches); a field (EditText) without an id also by its hint,
// and the screen numbers such fields after the first: EditText#2, EditText#3, ... Of overlapping views (a frame stacks its children) the one on top is found first;
// name#n names the n-th shown view of that name in the screen's order (btnAdd#2).
// Keys types key by key into the field that has focus; Link follows a link of the web page shown and Script calls what its script calls (the app's JS bridge).
// Back first dismisses the soft keyboard when a text field of the top screen has focus (it clears that focus, as the keyboard-dismiss gesture does); the next Back goes back.
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
	public static class AndroidHost
	{
		public static Activity Current => HostCore.Top;
		public static IReadOnlyList<Exception> Errors => HostCore.Errors;
		public static IReadOnlyList<Notification> Notifications { get { lock (NotificationManager.Instance.Posted) { return NotificationManager.Instance.Posted.Select(p => p.Notification).ToList(); } } }

		public static void Start(Type applicationType, string dataDir)
		{
			HostCore.AppAssembly = applicationType.Assembly;
			HostCore.DataDir = dataDir;
			Directory.CreateDirectory(dataDir);
			// The app's own folders (Personal, ApplicationData, LocalApplicationData) live in its data folder, as on a device.
			foreach (var (variable, folder) in new[] { ("HOME", ""), ("XDG_CONFIG_HOME", "files"), ("XDG_DATA_HOME", "files") })
			{
				Environment.SetEnvironmentVariable(variable, Directory.CreateDirectory(Path.Combine(dataDir, folder)).FullName);
			}
			HostCore.PackageName = ReadPackageName() ?? applicationType.Namespace?.ToLowerInvariant() ?? "app";
			ResourceTable.Reset();
			SharedPreferences.Reset();
			HostCore.EnsureThread();
			HostCore.Run(() =>
			{
				// As on a device, the runtime creates the application through its (IntPtr, JniHandleOwnership) constructor where it has one.
				var app = (Application)(applicationType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }) is { } ctor
					? ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
					: Activator.CreateInstance(applicationType, true));
				Application.Context = app;
				app.OnCreate();
			});
			WaitIdle();
		}

		static string ReadPackageName()
		{
			var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
			try { return File.Exists(path) ? (string)System.Xml.Linq.XDocument.Load(path).Root.Attribute("package") : null; }
			catch { return null; }
		}

		public static Activity StartLauncher()
		{
			var type = HostCore.AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
				?? throw new InvalidOperationException("No activity with MainLauncher = true in " + HostCore.AppAssembly.GetName().Name);
			BeginAction();
			var intent = new Intent(Application.Context, type).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask);
			Application.Context.StartActivity(intent);
			WaitIdle();
			return Current;
		}

		public static void Run(Action action) { HostCore.Run(action); WaitIdle(); }
		public static T Run<T>(Func<T> func) { var r = HostCore.Run(func); WaitIdle(); return r; }
		public static void WaitIdle(int timeoutMs = 10000) => HostCore.WaitIdle(timeoutMs);

		/// The app's services that run (started and not stopped).
		public static IReadOnlyList<string> Services => HostCore.Run(() => HostCore.Services.Keys.Select(t => t.Name).ToList());

		public static void SendBroadcast(Intent intent) { HostCore.SendBroadcast(intent, false); WaitIdle(); }

		public static void OpenNotification(int index)
		{
			BeginAction();
			HostCore.Run(() => Notifications[index].ContentIntent?.Send());
			WaitIdle();
		}

		public static void Tap(string idName)
		{
			BeginAction();
			HostCore.Run(() =>
			{
				var root = TopRoot();
				if (idName == "up" && root.Find(v => v is AndroidX.AppCompat.Widget.Toolbar t && t.IsShown && t.HasUp) is AndroidX.AppCompat.Widget.Toolbar tb) { tb.NavigateUp(); return; }
				var view = FindVisible(root, idName) ?? throw new ArgumentException("No visible view '" + idName + "'\n" + ScreenText());
				view.RequestFocus();
				if (!view.PerformClick() && !view.IsTappable)
				{
					for (var p = view.Parent as View; p != null; p = p.Parent as View)
					{
						if (p is AdapterView av) { var pos = av.GetPositionForView(view); if (pos >= 0) { av.UserPick(pos); } return; }
						if (p.IsTappable) { p.PerformClick(); return; }
					}
				}
			});
			WaitIdle();
		}

		public static void Type(string idName, string text)
		{
			BeginAction();
			HostCore.Run(() =>
			{
				var view = FindVisible(TopRoot(), idName) ?? throw new ArgumentException("No visible view '" + idName + "'\n" + ScreenText());
				view.RequestFocus();
				switch (view)
				{
					case TextView tv: tv.Text = text; break;
					case DatePicker dp: var d = DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture); dp.UpdateDate(d.Year, d.Month - 1, d.Day); break;
					case TimePicker tp: var t = TimeSpan.Parse(text, System.Globalization.CultureInfo.InvariantCulture); tp.Set(t.Hours, t.Minutes); break;
					case SearchView sv: sv.SetQuery(text, true); break;
					case RatingBar rb: rb.Rating = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture); break;
					case ProgressBar pb: pb.Progress = int.Parse(text); break;
					case NumberPicker np: np.Value = int.Parse(text); break;
					default: throw new ArgumentException("View '" + idName + "' takes no text");
				}
			});
			WaitIdle();
		}

		/// Types pText as a keyboard does: one key at a time into the field that has focus when the key arrives, replacing its selected text.
		public static void Keys(string pText)
		{
			BeginAction();
			foreach (var key in pText)
			{
				HostCore.Run(() =>
				{
					var field = HostCore.FocusedView as EditText;
					if (field == null || !field.IsShown || field.RootView != TopRoot()) { throw new InvalidOperationException("No text field has focus\n" + ScreenText()); }
					var text = field.Text;
					var from = Math.Min(field.SelectionStart, text.Length);
					field.Text = text.Substring(0, from) + key + text.Substring(Math.Clamp(field.SelectionEnd, from, text.Length));
				});
				WaitIdle();
			}
		}

		/// Follows the link (an &lt;a&gt; named by its id or its text) of the page the top screen's web view shows: its own HTML, or the page at
		/// its URL. The web view navigates and the app's client sees it as on a device. With no name, lists the page's links.
		public static string Link(string pName)
		{
			BeginAction();
			var (web, page, url) = HostCore.Run(() => { var w = ShownWebView(); return (w, w.Data, w.BaseUrl ?? w.Url); });
			page ??= new System.Net.Http.HttpClient().GetStringAsync(url).Result;
			var links = Regex.Matches(page, "<a\\b([^>]*)>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
				.Select(m => (Id: Attribute(m.Groups[1].Value, "id"), Text: System.Net.WebUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "<[^>]*>", "")).Trim(), Href: Attribute(m.Groups[1].Value, "href")))
				.Where(l => l.Href != null).ToList();
			if (string.IsNullOrEmpty(pName)) { return links.Count == 0 ? "[link] none" : string.Join(Environment.NewLine, links.Select(l => "[link] " + (l.Id ?? l.Text) + " \"" + l.Text + "\" -> " + l.Href)); }
			var link = links.FirstOrDefault(l => string.Equals(l.Id, pName, StringComparison.OrdinalIgnoreCase) || string.Equals(l.Text, pName, StringComparison.OrdinalIgnoreCase));
			if (link.Href == null) { throw new ArgumentException("No link '" + pName + "' on the page " + url); }
			HostCore.Run(() => web.Navigate(new Uri(new Uri(url), link.Href).ToString()));
			WaitIdle();
			return null;
		}

		static string Attribute(string pTag, string pName)
		{
			var m = Regex.Match(pTag, "(?<![\\w-])" + pName + "\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
			return m.Success ? System.Net.WebUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		/// Does what the shown page's own script does: calls pCall ("jsBridge.getToken") on an object the app gave the page, with pArgs.
		public static void Script(string pCall, params string[] pArgs)
		{
			BeginAction();
			var dot = pCall.LastIndexOf('.');
			HostCore.Run(() => ShownWebView().CallJavascriptInterface(pCall.Substring(0, Math.Max(dot, 0)), pCall.Substring(dot + 1), pArgs));
			WaitIdle();
		}

		/// The web view of the top screen (of several, the last shown lies on top).
		static Android.Webkit.WebView ShownWebView() => Shown(TopRoot()).OfType<Android.Webkit.WebView>().LastOrDefault(OnCurrentPage) ?? throw new InvalidOperationException("No web page shows\n" + ScreenText());

		public static void Editor(string idName, Android.Views.InputMethods.ImeAction action)
		{
			BeginAction();
			HostCore.Run(() => ((FindVisible(TopRoot(), idName) as TextView) ?? throw new ArgumentException("No text view " + idName)).OnEditorAction(action));
			WaitIdle();
		}

		public static void Item(string idName, int position)
		{
			BeginAction();
			HostCore.Run(() =>
			{
				var view = FindVisible(TopRoot(), idName) ?? throw new ArgumentException("No visible view '" + idName + "'\n" + ScreenText());
				switch (view)
				{
					case AdapterView av: av.UserPick(position); break;
					case AndroidX.ViewPager.Widget.ViewPager vp: vp.SetCurrentItem(position, false); break;
					case Google.Android.Material.Tabs.TabLayout tl: tl.GetTabAt(position)?.Select(); break;
					case AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout srl: srl.Pull(); break;
					case AndroidX.RecyclerView.Widget.RecyclerView rv: (rv.GetChildAt(position) ?? throw new ArgumentOutOfRangeException(nameof(position))).PerformClick(); break;
					case TabHost th: th.CurrentTab = position; break;
					case ViewGroup g: (g.GetChildAt(position) ?? throw new ArgumentOutOfRangeException(nameof(position))).PerformClick(); break;
					default: throw new ArgumentException("View '" + idName + "' has no items");
				}
			});
			WaitIdle();
		}

		/// Answers the app's pending gallery pick or camera capture with the file at pPath: a capture's
		/// EXTRA_OUTPUT receives a copy, and the result carries the file's Uri.
		public static void AnswerPick(string pPath)
		{
			BeginAction();
			HostCore.Run(() =>
			{
				var (intent, code, caller) = HostCore.PendingPick ?? throw new InvalidOperationException("No pending pick or capture");
				HostCore.PendingPick = null;
				if (intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output) { File.Copy(pPath, output.Path, true); }
				HostCore.DeliverResult(caller, code, Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(pPath))));
			});
			WaitIdle();
		}

		/// Long-presses row n of a list or grid.
		public static void LongItem(string idName, int position)
		{
			BeginAction();
			HostCore.Run(() =>
			{
				var av = FindVisible(TopRoot(), idName) as AdapterView ?? throw new ArgumentException("No visible list '" + idName + "'\n" + ScreenText());
				av.PerformItemLongClick(av.mRowPositions.FirstOrDefault(kv => kv.Value == position).Key, position, av.GetItemIdAtPosition(position - av.RowOffset));
			});
			WaitIdle();
		}

		public static void Back()
		{
			BeginAction();
			HostCore.Run(() =>
			{
				if (HostCore.FocusedView is EditText input && input.IsShown && input.RootView == TopRoot()) { input.ClearFocus(); return; }
				var dialog = TopDialog();
				if (dialog != null) { dialog.OnBackPressed(); return; }
				var a = HostCore.Top;
				if (a != null && !a.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back))) { a.OnBackPressed(); }
			});
			WaitIdle();
		}

		public static string Screen()
		{
			WaitIdle();
			return HostCore.Run(ScreenText);
		}

		/// As a user would, an action waits (up to 20 s) until no loading spinner covers the screen.
		static void BeginAction()
		{
			for (var end = DateTime.UtcNow.AddSeconds(20); TopDialog() is ProgressDialog && DateTime.UtcNow < end;) { WaitIdle(); Thread.Sleep(20); }
			lock (HostCore.Toasts) { HostCore.Toasts.Clear(); }
		}

		static Dialog TopDialog() { lock (HostCore.Dialogs) { return HostCore.Dialogs.LastOrDefault(OnTop); } }

		/// A dialog shows over its own activity only; one of an activity below the top stays behind it.
		static bool OnTop(Dialog d) => d.IsShowing && (d.OwnerActivity == null || d.OwnerActivity == HostCore.Top);

		static View TopRoot() => (View)TopDialog()?.Decor ?? HostCore.Top?.Decor ?? throw new InvalidOperationException("No activity is showing");

		static View FindVisible(View root, string idName)
		{
			var hash = idName.LastIndexOf('#');
			if (hash > 0 && int.TryParse(idName.Substring(hash + 1), out var n))
			{
				return Shown(root).Where(v => Matches(v, idName.Substring(0, hash))).ElementAtOrDefault(n - 1);
			}
			return FindOnTop(root, v => v.IsShown && Matches(v, idName) && OnCurrentPage(v));
		}

		/// Depth first; a frame's children overlap and the one added last lies on top, so it is searched first.
		static View FindOnTop(View v, Func<View, bool> match)
		{
			if (match(v)) { return v; }
			if (v is not ViewGroup g) { return null; }
			var children = g.mChildren.ToList();
			if (g is FrameLayout) { children.Reverse(); }
			return children.Select(c => FindOnTop(c, match)).FirstOrDefault(f => f != null);
		}

		/// The views the screen prints, in its order.
		static IEnumerable<View> Shown(View v)
		{
			if (v.Visibility != ViewStates.Visible) { yield break; }
			yield return v;
			if (v is not ViewGroup g) { yield break; }
			foreach (var s in ShownChildren(g).SelectMany(Shown)) { yield return s; }
		}

		/// A group's children as the screen prints them: a view pager's current page only, no hidden drawer.
		static IEnumerable<View> ShownChildren(ViewGroup g) => g.mChildren.ToList().Where(c =>
			!(g is AndroidX.ViewPager.Widget.ViewPager pager && !pager.IsCurrentPage(c)) && !(g is AndroidX.DrawerLayout.Widget.DrawerLayout dl && dl.IsHiddenDrawer(c)));

		/// A view inside a view pager's other pages (or a copy attached to the pager itself) is not on screen.
		static bool OnCurrentPage(View v)
		{
			for (; v != null; v = v.Parent as View) { if (v.Parent is AndroidX.ViewPager.Widget.ViewPager p && !p.IsCurrentPage(v)) { return false; } }
			return true;
		}

		static bool Matches(View v, string idName) => string.Equals(IdName(v.Id) ?? v.GetType().Name, idName, StringComparison.OrdinalIgnoreCase)
			|| (v is EditText { Hint: { } hint } && IdName(v.Id) == null && string.Equals(hint, idName, StringComparison.OrdinalIgnoreCase));

		internal static string IdName(int id)
		{
			if (id == -1 || id == 0) { return null; }
			var name = ResourceTable.Lookup(id).Name;
			if (name != null) { return name; }
			var f = typeof(Android.Resource.Id).GetFields().FirstOrDefault(x => (int)x.GetValue(null) == id);
			return f == null ? null : char.ToLowerInvariant(f.Name[0]) + f.Name.Substring(1);
		}

		static string ScreenText()
		{
			var sb = new StringBuilder();
			var a = HostCore.Top;
			if (a == null) { sb.AppendLine("(no activity)"); }
			else
			{
				sb.AppendLine("[" + a.GetType().Name + "]" + (string.IsNullOrEmpty(a.Title) ? "" : " " + a.Title));
				var fields = new Dictionary<string, int>();
				foreach (var c in a.Decor.mChildren.ToList()) { Print(sb, c, 1, fields); }
			}
			List<Dialog> dialogs;
			lock (HostCore.Dialogs) { dialogs = HostCore.Dialogs.Where(OnTop).ToList(); }
			foreach (var d in dialogs)
			{
				sb.AppendLine("[dialog " + d.GetType().Name + "]" + (d is AlertDialog || d.TitleText == null ? "" : " " + d.TitleText));
				var fields = new Dictionary<string, int>();
				foreach (var c in d.Decor.mChildren.ToList()) { Print(sb, c, 1, fields); }
			}
			lock (HostCore.Toasts) { foreach (var t in HostCore.Toasts) { sb.AppendLine("[toast] " + t); } }
			int n;
			lock (NotificationManager.Instance.Posted) { n = NotificationManager.Instance.Posted.Count; }
			if (n > 0) { sb.AppendLine("[notifications] " + n); }
			return sb.ToString();
		}

		static void Print(StringBuilder sb, View v, int depth, Dictionary<string, int> pFields)
		{
			if (v.Visibility != ViewStates.Visible) { return; }
			var name = IdName(v.Id) ?? v.GetType().Name;
			if (v is EditText && IdName(v.Id) == null && (pFields[name] = pFields.GetValueOrDefault(name) + 1) > 1) { name += "#" + pFields[name]; }
			var line = new StringBuilder(new string(' ', depth * 2)).Append(name);
			switch (v)
			{
				case EditText et:
					line.Append(" \"").Append(Flat(et.Text)).Append('"');
					if (et.Text.Length == 0 && !string.IsNullOrEmpty(et.Hint)) { line.Append(" hint=\"").Append(Flat(et.Hint)).Append('"'); }
					break;
				case CompoundButton cb:
					line.Append(cb.Checked ? " [x]" : " [ ]");
					if (cb.Text.Length > 0) { line.Append(" \"").Append(Flat(cb.Text)).Append('"'); }
					break;
				case TextView tv:
					if (tv.Text.Length > 0) { line.Append(" \"").Append(Flat(tv.Text)).Append('"'); }
					break;
				case RatingBar rb: line.Append(" rating=").Append(rb.Rating); break;
				case ProgressBar pb: if (!pb.Indeterminate && pb.Progress > 0) { line.Append(" progress=").Append(pb.Progress).Append('/').Append(pb.Max); } break;
				case AndroidX.AppCompat.Widget.Toolbar t: if (!string.IsNullOrEmpty(t.Title)) { line.Append(" \"").Append(Flat(t.Title)).Append('"'); } break;
				case Google.Android.Material.TextField.TextInputLayout til: if (!string.IsNullOrEmpty(til.Error)) { line.Append(" error=\"").Append(Flat(til.Error)).Append('"'); } break;
				case AndroidX.ViewPager.Widget.ViewPager vp: line.Append(" page=").Append(vp.CurrentItem).Append('/').Append(vp.Adapter?.Count ?? 0); break;
				case AdapterView av: line.Append(" items=").Append(av.Count); if (av is AbsSpinner) { line.Append(" selected=").Append(av.SelectedItemPosition); } break;
				case DatePicker dp: line.Append(' ').Append(dp.DateTime.ToString("yyyy-MM-dd")); break;
				case TimePicker tp: line.Append(' ').Append(tp.Hour.ToString("00")).Append(':').Append(tp.Minute.ToString("00")); break;
			}
			if (!v.Enabled) { line.Append(" (disabled)"); }
			if (v is TextView { Error: { Length: > 0 } err }) { line.Append(" error=\"").Append(Flat(err)).Append('"'); }
			sb.AppendLine(line.ToString());
			if (v is not ViewGroup g) { return; }
			foreach (var c in ShownChildren(g)) { Print(sb, c, depth + 1, pFields); }
		}

		static string Flat(string s) => s?.Replace("\r", "").Replace("\n", "\\n");
	}
}
