// Stand-in of Android's android.webkit (stubs/Android): a WebView that loads nothing; it records what it is given (Url, Data, BaseUrl, Headers, Scripts), runs the client callbacks around each load, and lets a caller (a test) call the page's side: CallJavascriptInterface, Navigate, ShowFileChooser.
using System.Reflection;
using Android.Content;
using Android.Util;

namespace Android.Webkit
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute
	{
	}

	public interface IValueCallback : Android.Runtime.IJavaObject
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	public interface IWebResourceRequest : Android.Runtime.IJavaObject
	{
		Android.Net.Uri Url { get; }
	}

	public class WebSettings : Java.Lang.Object
	{
		public enum PluginState { On, OnDemand, Off }

		internal WebSettings() { }
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool AllowFileAccess { get; set; } = true;
		public bool AllowContentAccess { get; set; } = true;
		public bool AllowFileAccessFromFileURLs { get; set; }
		public bool AllowUniversalAccessFromFileURLs { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public bool UseWideViewPort { get; set; }
		public PluginState Plugins { get; private set; } = PluginState.Off;
		public void SetPluginState(PluginState state) => Plugins = state;
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
		public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public abstract class FileChooserParams : Java.Lang.Object
		{
			public abstract string[] GetAcceptTypes();
		}

		public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
	}

	public class WebView : Android.Views.ViewGroup
	{
		readonly Dictionary<string, Java.Lang.Object> mInterfaces = new();
		WebViewClient mClient = new WebViewClient();
		WebChromeClient mChromeClient = new WebChromeClient();

		public WebView(Context context) : base(context) { }
		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }
		public string Data { get; private set; }
		public string MimeType { get; private set; }
		public string BaseUrl { get; private set; }
		public IDictionary<string, string> Headers { get; private set; }
		public List<string> Scripts { get; } = new();

		public void SetWebViewClient(WebViewClient client) => mClient = client ?? new WebViewClient();
		public void SetWebChromeClient(WebChromeClient client) => mChromeClient = client ?? new WebChromeClient();

		public void AddJavascriptInterface(Java.Lang.Object @object, string name) => mInterfaces[name] = @object;

		public void LoadUrl(string url) => LoadUrl(url, null);

		public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
		{
			// javascript: URLs are only recorded in Scripts, without the prefix, and nothing runs;
			// Android runs them in the page.
			if (url != null && url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase)) { Scripts.Add(url.Substring(11)); return; }
			Headers = additionalHttpHeaders;
			Data = null;
			Load(url);
		}

		public void LoadData(string data, string mimeType, string encoding)
		{
			Data = data;
			MimeType = mimeType;
			BaseUrl = null;
			Load("data:" + mimeType + "," + data);
		}

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			Data = data;
			MimeType = mimeType;
			BaseUrl = baseUrl;
			Load(baseUrl ?? "about:blank");
		}

		public void EvaluateJavascript(string script, IValueCallback resultCallback)
		{
			Scripts.Add(script);
			// The callback always gets the text null, at once, whatever the script; Android
			// returns the script's result later, asynchronously.
			resultCallback?.OnReceiveValue(new Java.Lang.String("null"));
		}

		void Load(string url)
		{
			Url = url;
			// Both page callbacks run synchronously inside the load call and no content is
			// fetched; Android fires them later as the page loads.
			mClient.OnPageStarted(this, url, null);
			mClient.OnPageFinished(this, url);
		}

		// Test hook: the page navigates to url (a link tapped); the client may take over as on Android.
		public void Navigate(string url)
		{
			if (!mClient.ShouldOverrideUrlLoading(this, new Request(Android.Net.Uri.Parse(url)))) { Load(url); }
		}

		// Test hook: the page's script calls name.method(args) on an object given to AddJavascriptInterface.
		public object CallJavascriptInterface(string name, string method, params string[] args)
		{
			if (!mInterfaces.TryGetValue(name, out var target)) { throw new InvalidOperationException($"{name} is not defined"); }
			var m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x =>
				x.GetCustomAttribute<JavascriptInterfaceAttribute>() != null && (x.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? x.Name) == method
				&& x.GetParameters().Length == args.Length);
			if (m == null) { throw new InvalidOperationException($"{name}.{method} is not a function"); }
			return m.Invoke(target, args.Cast<object>().ToArray());
		}

		// Test hook: an <input type=file> on the page asks for files.
		public bool ShowFileChooser(IValueCallback filePathCallback, params string[] acceptTypes) =>
			mChromeClient.OnShowFileChooser(this, filePathCallback, new ChooserParams(acceptTypes));

		sealed class ChooserParams : WebChromeClient.FileChooserParams
		{
			readonly string[] mTypes;
			public ChooserParams(string[] types) { mTypes = types; }
			public override string[] GetAcceptTypes() => mTypes;
		}

		sealed class Request : Java.Lang.Object, IWebResourceRequest
		{
			public Request(Android.Net.Uri url) { Url = url; }
			public Android.Net.Uri Url { get; }
		}
	}
}
