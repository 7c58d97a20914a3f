// Stand-in for Android.Webkit: a WebView that keeps what it was asked to load and reports page start and finish to its client; no page is rendered and no script runs.
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Webkit
{
	/// <summary>Marks a method that a page's script may call through a bridge; nothing calls it here.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute
	{
	}

	public enum CacheModes
	{
		NoCache = 2,
	}

	public enum HitTestResult
	{
		Unknown = 0,
		SrcAnchorType = 7,
	}

	public interface IValueCallback : IJavaObject
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	public interface IWebResourceRequest : IJavaObject
	{
		Android.Net.Uri Url { get; }
	}

	public sealed class MimeTypeMap : Java.Lang.Object
	{
		MimeTypeMap() { }
		public static readonly MimeTypeMap Singleton = new MimeTypeMap();

		/// <summary>The platform's table knows nothing the project's own table lacks: null.</summary>
		public string GetMimeTypeFromExtension(string extension) { return null; }

		/// <summary>Likewise null: the callers fall back to their own choice.</summary>
		public string GetExtensionFromMimeType(string mimeType) { return null; }
	}

	public sealed class WebSettings : Java.Lang.Object
	{
		public bool AllowContentAccess { get; set; }
		public bool AllowFileAccess { get; set; }
		public bool BlockNetworkImage { get; set; }
		public bool BlockNetworkLoads { get; set; }
		public bool BuiltInZoomControls { get; set; }
		public CacheModes CacheMode { get; set; }
		public bool DatabaseEnabled { get; set; }
		public bool DisplayZoomControls { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
		public bool JavaScriptEnabled { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public bool LoadsImagesAutomatically { get; set; }
		public bool SaveFormData { get; set; }
		public bool SavePassword { get; set; }
		public bool UseWideViewPort { get; set; }
		public ZoomDensity DefaultZoom { get; set; } = ZoomDensity.Medium;
		public void SetPluginState(PluginState state) { }
		public void SetSupportZoom(bool support) { }

		public enum PluginState
		{
			Off = 2,
		}

		public enum ZoomDensity
		{
			Medium = 1,
			Close = 2,
		}
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) { return false; }
		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnLoadResource(WebView view, string url) { }
		public virtual void OnScaleChanged(WebView view, float oldScale, float newScale) { }
	}

	/// <summary>Loading is posted: the client hears OnPageStarted, then OnPageFinished, on the main thread.</summary>
	public class WebView : Android.Views.ViewGroup
	{
		WebViewClient client;

		public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Settings = new WebSettings(); }

		public WebSettings Settings { get; private set; }
		public int ContentHeight { get { return 0; } }
		public float Scale { get; private set; } = 1f;
		public string Url { get; private set; }
		/// <summary>The loaded page's title: the text of its &lt;title&gt; element when loaded as data, else the URL.</summary>
		public string Title { get; private set; }

		global::Android.Webkit.HitTestResult hitType;

		// host side (not Android API): a tap on a link of the page; unless the client takes the navigation, the page loads
		public void TapLink(string url)
		{
			hitType = global::Android.Webkit.HitTestResult.SrcAnchorType;
			try
			{
				if (client == null || !client.ShouldOverrideUrlLoading(this, new LinkRequest { Url = Android.Net.Uri.Parse(url) }))
					LoadUrl(url);
			}
			finally
			{
				hitType = global::Android.Webkit.HitTestResult.Unknown;
			}
		}

		sealed class LinkRequest : Java.Lang.Object, IWebResourceRequest
		{
			public Android.Net.Uri Url { get; set; }
		}

		// host side (not Android API): the HTML last loaded as data
		public string LoadedData { get; private set; }

		public void SetInitialScale(int scaleInPercent) { }
		public void SetWebViewClient(WebViewClient client) { this.client = client; }
		public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) { }
		public void RemoveJavascriptInterface(string name) { }
		public void StopLoading() { }
		public HitTestResult GetHitTestResult() { return new HitTestResult { Type = hitType }; }

		public void LoadUrl(string url)
		{
			if (url != null && url.StartsWith("javascript:"))
				return;
			LoadedData = null;
			Load(url);
		}

		public void LoadData(string data, string mimeType, string encoding)
		{
			LoadedData = data;
			Load("data:" + mimeType + "," + data);
		}

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			LoadedData = data;
			Load(baseUrl ?? "about:blank");
		}

		void Load(string url)
		{
			Url = url;
			var match = LoadedData == null ? null : System.Text.RegularExpressions.Regex.Match(LoadedData, "<title[^>]*>(.*?)</title>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
			Title = match != null && match.Success ? System.Net.WebUtility.HtmlDecode(match.Groups[1].Value.Trim()) : url;
			Post(() =>
			{
				if (client != null)
					client.OnPageStarted(this, url, null);
				if (client != null)
					client.OnPageFinished(this, url);
			});
		}

		/// <summary>No script engine: the result is "null", as for a script giving undefined.</summary>
		public void EvaluateJavascript(string script, IValueCallback resultCallback)
		{
			if (resultCallback != null)
				Post(() => resultCallback.OnReceiveValue(new Java.Lang.String("null")));
		}

		public class HitTestResult : Java.Lang.Object
		{
			public global::Android.Webkit.HitTestResult Type { get; internal set; }
		}
	}
}
