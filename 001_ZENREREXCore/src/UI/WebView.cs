/*
 * Wraps the Android web view so that it can report, and size itself to, the height of its loaded
 * content, mainly for use inside a scrolling parent. The constructor applies restrictive settings
 * and attaches the nested client. The client's page callbacks and OnLayout call
 * DetermineContentHeight, which runs a script reading document.documentElement.scrollHeight. It
 * scales that value, writes it into LayoutParameters, stores it in contentHeight and raises
 * ContentSizeChanged. Script results come back through the platform EvaluateJavascript on API 19
 * and up, or through the bridge object on API 17 and 18. Touch handling keeps pinch gestures away
 * from the parent and forwards the nearest scrolling ancestor's moves into the view.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Android.Graphics;
using Android.Webkit;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Java.Interop;
using Java.Lang;
using Exception = System.Exception;
using AndroidWebView = Android.Webkit.WebView;
using Math = System.Math;

namespace ZENREREX.Core.UI
{
	public partial class WebView : global::Android.Webkit.WebView
	{
		/// <summary>
		/// Created only on API 17 and 18; on any other level it stays null.
		/// </summary>
		private JavascriptInterface javascriptInterface;
		/// <summary>
		/// Raw value last given to LoadUrl, before CompleteUrl. The client lets a navigation whose
		/// URL string equals it proceed without asking ShouldLoadUrl.
		/// </summary>
		private string url;
		/// <summary>
		/// Set true by the client's OnPageStarted and false by OnPageFinished, StopLoading and
		/// Clear. The client reads it to tell link clicks from other loads.
		/// </summary>
		protected bool isLoading;
		private WebViewClient webViewClient;
		/// <summary>
		/// Width seen by the last OnLayout that started a measurement. It starts at 0, so the first
		/// layout with a nonzero width always measures.
		/// </summary>
		private int lastWidth;
		/// <summary>
		/// Set first thing in Dispose; client callbacks and delayed measurements check it and
		/// return early.
		/// </summary>
		private bool disposed;
		internal global::Android.Views.View scrollView;
		private ScrollViewTouchListener scrollViewTouchListener;
		/// <summary>
		/// Cached the first time two pointers are down, then reused for allowing and disallowing
		/// interception.
		/// </summary>
		private global::Android.Views.IViewParent parent;
		/// <summary>
		/// True while a two-pointer gesture is under way; on Up or Cancel it triggers a delayed
		/// height update.
		/// </summary>
		private bool zooming;
		private System.Drawing.PointF start;
		private System.Drawing.PointF mid;

		/// <summary>
		/// Uses App.CurrentActivity as the context.
		/// </summary>
		public WebView() : this(App.CurrentActivity)
		{
		}
		public WebView(Context context) : this(context, null)
		{
		}
		public WebView(Context context, IAttributeSet attrs)
			: this(context, attrs, global::Android.Resource.Attribute.WebViewStyle)
		{
		}

		private bool executeScripts = true;

		private bool loadImages = true;


		/// <summary>
		/// Last measured content height in device pixels after scaling; stays 0 until a measurement
		/// succeeds.
		/// </summary>
		private Height contentHeight = 0;
		/// <summary>
		/// Orientation at construction; OnLayout compares it to detect rotation.
		/// </summary>
		private bool isLandscape = Device.IsLandscape;

		/// <summary>
		/// On iOS ChangeHeightOnLayout=false can be used if you experience issues with the size of the webVIew.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool ChangeHeightOnLayout = true;

		/// <summary>
		/// Finger spacing recorded at PointerDown.
		/// </summary>
		private float oldDist = 1f;


		public WebView(Context context, IAttributeSet attrs, int defStyleAttr)
			: base(context, attrs, defStyleAttr)
		{
			//// Default settings
			ExecuteScripts = executeScripts;
			// Going through the properties, not only the fields, applies the defaults to Settings
			// as well.
			LoadImages = loadImages;
			Settings.AllowContentAccess = false;
			Settings.AllowFileAccess = false;
			Settings.BlockNetworkLoads = false;
			Settings.BuiltInZoomControls = true;
			// No cache, so every load fetches from the network.
			Settings.CacheMode = CacheModes.NoCache;
			Settings.DatabaseEnabled = false;
			Settings.DisplayZoomControls = false;
			Settings.DomStorageEnabled = false;
			Settings.JavaScriptCanOpenWindowsAutomatically = false;
			Settings.SetPluginState(WebSettings.PluginState.Off);
			Settings.SaveFormData = false;
			Settings.SavePassword = false;

			//Scale entire content to be fit into viewable area
			SetInitialScale(1);

			//Zoom out only if the content width is greater than the width of the viewport
			Settings.UseWideViewPort = true;
			Settings.LoadWithOverviewMode = true;

			Settings.SetSupportZoom(true);

			// The client must exist before the first layout, because OnLayout hands measurement
			// requests to it.
			webViewClient = new WebViewClient(this);
			SetWebViewClient(webViewClient);

			// Before API 19 there is no EvaluateJavascript, so results come back through a bridge
			// object that the page calls. Below API 17 the page could reach every public method
			// of a bridge through reflection, so there it gets none and scripts give no result.
			if ((int)Build.VERSION.SdkInt >= 17 && (int)Build.VERSION.SdkInt < 19)
			{
				// The page reaches this object as window.javascriptInterface.
				javascriptInterface = new JavascriptInterface(context);
				AddJavascriptInterface(javascriptInterface, javascriptInterface.InterfaceName);
			}
		}

		/// <summary>
		/// A handler returning false cancels the navigation; the client inverts its result for the
		/// platform.
		/// </summary>
		public event ShouldLoadUrlEventHandler ShouldLoadUrl;
		public event EventHandler LoadingFinished;

		public enum LoadUrlTypes
		{
			/// <summary>Link clicked by the user</summary>
			LinkClicked = 0,
			/// <summary>Loaded while If the first loaded document has been completely loaded.</summary>
			Other = 1
		}
		public delegate bool ShouldLoadUrlEventHandler(string url, LoadUrlTypes type);

		/// <summary>
		/// The setter mirrors the value into Settings.JavaScriptEnabled. The bridge switches
		/// scripts on temporarily and restores them from this value.
		/// </summary>
		public bool ExecuteScripts
		{
			get
			{
				return this.executeScripts;
			}
			set
			{
				this.executeScripts = value;
				this.Settings.JavaScriptEnabled = this.executeScripts;
			}
		}


		/// <summary>
		/// Blocks network images and stops automatic image loading together, so both settings
		/// always agree.
		/// </summary>
		public bool LoadImages
		{
			get
			{
				return this.loadImages;
			}
			set
			{
				this.loadImages = value;
				this.Settings.BlockNetworkImage = !this.loadImages;
				this.Settings.LoadsImagesAutomatically = this.loadImages;
			}
		}


		/// <summary>
		/// Clears the WebView.
		/// </summary>
		public void Clear()
		{
			// The flag is cleared before loading about:blank, so a navigation started right after
			// counts as not loading.
			this.isLoading = false;
			base.LoadUrl("about:blank");
		}

		/// <summary>
		/// Loads a url.
		/// </summary>
		/// <param name="url"></param>
		public new void LoadUrl(string url)
		{
			this.url = url;
			// The raw URL is kept for comparison, but the completed one is loaded.
			base.LoadUrl(CompleteUrl(url));
		}

		private string CompleteUrl(string url)
		{
			if (url != null && url.IndexOf("://") == -1 && !url.StartsWith("about:"))
			{
				return "http://" + url;
			}
			return url;
		}

		public void LoadHtml(string html)
		{
			///// 1. StopLoading(); kills the html source but not the webview
			base.StopLoading();

			// 2. Workaround for
			// 1. some javascripts
			// 2. slow changing page content
			// dont change while the content is changes ...
			base.LoadUrl("about:blank");
			// Loaded without a base URL; the overload below takes one.
			LoadData(html, "text/html", "utf-8");
		}

		public void LoadHtml(string html, string baseUrl)
		{
			// The history URL is passed as an empty string.
			LoadDataWithBaseURL(baseUrl, html, "text/html", "utf-8", "");
		}

		public bool IsLoading
		{
			get
			{
				return this.isLoading;
			}
		}

		public new void StopLoading()
		{
			base.StopLoading();
			// Clears the loading flag here as well, not only through the client's OnPageFinished.
			this.isLoading = false;
		}

		/// <summary>
		/// Picks the result path by API level. Below 17 there is no bridge, so nothing runs and
		/// resultAction is never called.
		/// </summary>
		public void EvaluateJavascript(string script, Action<string> resultAction)
		{
			if ((int)Build.VERSION.SdkInt >= 19)
			{
				base.EvaluateJavascript(script, new JavaScriptCallback(resultAction));
			}
			else if (this.javascriptInterface != null)
			{
				this.javascriptInterface.EvaluateJavascript(this, script, resultAction);
			}
		}

		public event EventHandler ContentSizeChanged;

		protected void InvokeContentSizeChanged()
		{
			if (this.ContentSizeChanged != null)
			{
				this.ContentSizeChanged(this, EventArgs.Empty);
			}
		}
		public Height ContentHeight
		{
			get
			{
				return this.contentHeight;
			}
		}

		/// <summary>
		/// The raw scroll range from the platform, used only for logging by the client.
		/// </summary>
		internal Height VerticalScrollRange
		{
			get
			{
				return this.ComputeVerticalScrollRange();
			}
		}

		/// <summary>
		/// On a rotation it shrinks the view to 1 dip, marks the client as not laid out so
		/// measurements wait, and requests another layout. Otherwise it marks the client as laid
		/// out and measures only when the width changed. Example: a width change from 720 to 1080
		/// records 1080 as the wanted width and measures. DetermineContentHeight then ignores any
		/// answer while the view's width is not 1080.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);

			if (!this.ChangeHeightOnLayout)
			{
				return;
			}
			if (Device.IsLandscape != this.isLandscape)
			{
				this.isLandscape = Device.IsLandscape;
				this.webViewClient.layouted = false;
				var layoutParams = this.LayoutParameters;
				// The old content height is dropped so the next layout pass starts from a small
				// view before it is measured again.
				layoutParams.Height = Graphics.DipToPixels(1f);
				this.LayoutParameters = layoutParams;
				App.RunOnUIThreadDelayed(() => this.RequestLayout(), false);
				return;
			}

			if (this.webViewClient != null)
			{
				this.webViewClient.layouted = true;
				if (r - l != this.lastWidth)
				{
					lastWidth = r - l;
					webViewClient.contentHeightWantedForWidth = this.lastWidth;
					webViewClient.DetermineContentHeight(this);
				}
			}
		}

		/// <summary>
		/// The disposed flag comes first so pending delayed measurements and client callbacks stop.
		/// Then the listener, the client and the bridge are detached before the native object is
		/// released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.disposed = true;

			if (this.scrollViewTouchListener != null)
			{
				if (this.scrollView != null)
				{
					this.scrollView.SetOnTouchListener(null);
				}
				this.scrollViewTouchListener.Dispose();
				this.scrollViewTouchListener = null;
			}

			if (this.webViewClient != null)
			{
				SetWebViewClient(null);
				this.webViewClient.Dispose();
				this.webViewClient = null;
			}

			if (this.javascriptInterface != null)
			{
				RemoveJavascriptInterface(this.javascriptInterface.InterfaceName);
				this.javascriptInterface.Dispose();
				this.javascriptInterface = null;
			}

			// Stops only a load that began, because isLoading is true only between page start and
			// page finish.
			if (this.IsLoading)
			{
				StopLoading();
			}

			base.Dispose(disposing);
		}



		/// Calculates distance from a motion event x1, y1 to x2, y2, using pythagorean theorem
		private float Spacing(MotionEvent e)
		{
			// Needs at least two pointers. Example: pointers at (0,0) and (3,4) give a spacing of
			// 5.
			float x = e.GetX(0) - e.GetX(1);
			float y = e.GetY(0) - e.GetY(1);
			return Convert.ToSingle(Math.Sqrt(x * x + y * y));
		}

		/// computes the midpoint between 2 motion event pointers
		private void MidPoint(System.Drawing.PointF point, MotionEvent e)
		{
			float x = e.GetX(0) + e.GetX(1);
			float y = e.GetY(0) + e.GetY(1);
			point.X = x / 2;
			point.Y = y / 2;
		}

		/// <summary>
		/// When two pointers are down on Down or Move, the parent is asked not to intercept, so an
		/// enclosing scroll view does not take the pinch. Up or Cancel allows interception again
		/// and, after a zoom, schedules webViewClient.UpdateHeight. The event always reaches the
		/// base view.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			Logging.Log("OnTouchEvent: " + e.Action.ToString() + ", " + e.PointerCount.ToString() + ", " + this.zooming.ToString());
			switch (e.Action)
			{
				case MotionEventActions.PointerDown:
					this.oldDist = this.Spacing(e);

					// The midpoint is stored only when the fingers are more than 10 apart.
					if (this.oldDist > 10f)
					{
						this.MidPoint(this.mid, e);
					}
					break;

				case MotionEventActions.Down:
				case MotionEventActions.Move:
					if (e.Action == MotionEventActions.Down)
					{
						this.start.X = e.GetX();
						this.start.Y = e.GetY();
					}
					if (e.PointerCount >= 2)
					{
						this.zooming = true;
						if (this.parent == null)
						{
							this.parent = this.Parent;
						}
						if (this.parent != null)
						{
							parent.RequestDisallowInterceptTouchEvent(true);
						}
					}
					break;

				case MotionEventActions.Up:
				case MotionEventActions.Cancel:
					if (this.parent != null)
					{
						parent.RequestDisallowInterceptTouchEvent(false);
					}
					if (this.zooming)
					{
						App.RunOnUIThreadDelayed(() => { webViewClient.UpdateHeight(); });
					}
					this.zooming = false;
					break;
			}
			return base.OnTouchEvent(e);
		}

		/// <summary>
		/// Removes the listener from the scrolling ancestor so the view gets no forwarded events
		/// while off screen.
		/// </summary>
		protected override void OnDetachedFromWindow()
		{
			if (this.scrollView != null && this.scrollViewTouchListener != null)
			{
				this.scrollView.SetOnTouchListener(null);
				this.scrollViewTouchListener.Dispose();
				this.scrollViewTouchListener = null;
			}
			this.scrollView = null;

			base.OnDetachedFromWindow();
		}

		/// <summary>
		/// Clears any earlier hookup, then walks up the Parent chain. It installs the listener on
		/// the first ScrollView, ListView or RecyclerView it meets, and only on that one.
		/// </summary>
		protected override void OnAttachedToWindow()
		{
			if (this.scrollView != null && this.scrollViewTouchListener != null)
			{
				this.scrollView.SetOnTouchListener(null);
				this.scrollViewTouchListener.Dispose();
				this.scrollViewTouchListener = null;
			}
			this.scrollView = null;

			base.OnAttachedToWindow();

			global::Android.Views.IViewParent parent = this.Parent;
			while (parent != null)
			{
				if (parent is global::Android.Widget.ScrollView || parent is global::Android.Widget.ListView || parent is global::Android.Support.V7.Widget.RecyclerView)
				{
					this.scrollView = (global::Android.Views.View)parent;

					if (this.scrollViewTouchListener == null)
					{
						this.scrollViewTouchListener = new ScrollViewTouchListener(this);
					}
					this.scrollView.SetOnTouchListener(this.scrollViewTouchListener);
					break;
				}
				parent = parent.Parent;
			}
		}

		/// <summary>
		/// Holds one web view and one pending result callback, so a second call before the page
		/// answers replaces the first callback.
		/// </summary>
		protected class JavascriptInterface : global::Java.Lang.Object
		{
			private Context context;
			private global::Android.Webkit.WebView webView;
			private Action<string> resultAction;

			public JavascriptInterface(Context context)
			{
				this.context = context;
			}

			public JavascriptInterface(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
			{
			}

			public string InterfaceName
			{
				get
				{
					return "javascriptInterface";
				}
			}

			/// <summary>
			/// Wraps the script in a function whose exceptions yield ''. Example:
			/// "document.documentElement.scrollHeight" becomes
			/// "javascript:window.javascriptInterface.setValue((function(){try{return
			/// document.documentElement.scrollHeight}catch(js_eval_err){return '';}})());". Scripts
			/// are switched on here because the bridge call is itself a script.
			/// </summary>
			public void EvaluateJavascript(global::Android.Webkit.WebView webView, string script, Action<string> resultAction)
			{
				this.webView = webView;
				this.resultAction = resultAction;
				webView.Settings.JavaScriptEnabled = true;
				var executionCode = new System.Text.StringBuilder();
				executionCode.Append("javascript:window.");
				executionCode.Append(this.InterfaceName);
				executionCode.Append(".setValue((function(){try{return ");
				executionCode.Append(script);
				executionCode.Append("}catch(js_eval_err){return '';}})());");
				var js = executionCode.ToString();
				webView.LoadUrl(js);
			}

			/// <summary>
			/// The attributes make the method callable from the page. Bridge calls arrive off the
			/// UI thread, so the settings change and the callback are posted back to it.
			/// </summary>
			[Export("setValue")]
			[global::Android.Webkit.JavascriptInterface]
			public void SetValue(Java.Lang.String value)
			{
				string result = null;
				if (value != null)
				{
					result = value.ToString();
				}

				App.RunOnUIThread(() =>
				{
					// Restores the script setting from ExecuteScripts, undoing the temporary
					// enable.
					this.webView.Settings.JavaScriptEnabled = ((WebView)this.webView).ExecuteScripts;
					if (this.resultAction != null)
					{
						this.resultAction(result);
					}
				});
			}
		}

		/// <summary>
		/// Adapts the platform value callback to an Action. On API 19 and up the value is the JSON
		/// form of the result, for example "1234.5" for a number.
		/// </summary>
		protected class JavaScriptCallback : global::Java.Lang.Object, IValueCallback
		{
			private Action<string> resultAction;

			public JavaScriptCallback(Action<string> resultAction)
			{
				this.resultAction = resultAction;
			}

			public void OnReceiveValue(Java.Lang.Object value)
			{
				if (value != null)
				{
					this.resultAction(value.ToString());
				}
				else
				{
					this.resultAction(null);
				}
			}
		}

		protected partial class WebViewClient : global::Android.Webkit.WebViewClient
		{
			private WebView webView;
			/// <summary>
			/// Created in the constructor and disposed at the first OnPageFinished or in Dispose.
			/// </summary>
			private Network.NetworkOperation networkOperation;
			/// <summary>
			/// Set by OnLayout; measurements are skipped until it is true.
			/// </summary>
			internal bool layouted;
			/// <summary>
			/// Width a measurement must match; answers are dropped while the view has another
			/// width.
			/// </summary>
			internal int contentHeightWantedForWidth;
			/// <summary>
			/// Unscaled scrollHeight from the last accepted measurement, reused when the zoom scale
			/// changes.
			/// </summary>
			private double lastContentHeight;
			private bool contentHeightDetermined;
			private float lastScale = 1f;

			public WebViewClient(WebView webView)
			{
				this.webView = webView;
				// Starts at the display density. Example: density 2.0 and a scrollHeight of 800
				// give 1600 pixels.
				this.lastScale = this.webView.Context.Resources.DisplayMetrics.Density;
				if (this.networkOperation == null)
				{
					this.networkOperation = new Network.NetworkOperation();
				}
			}

			/// <summary>
			/// Returning false lets the view load the URL itself. A load counts as a link click
			/// only when no page is loading and the hit test found something under the touch;
			/// otherwise it counts as Other.
			/// </summary>
			public override bool ShouldOverrideUrlLoading(AndroidWebView view, IWebResourceRequest request)
			{
				if (this.webView == null || this.webView.disposed)
				{
					return false;
				}

				var url = request.Url.ToString();
				if (url == this.webView.url)
				{
					return false;
				}
				if (this.webView.ShouldLoadUrl != null)
				{
					var type = LoadUrlTypes.Other;
					if (!this.webView.isLoading)
					{
						if (this.webView.GetHitTestResult().Type != global::Android.Webkit.HitTestResult.Unknown)
						{
							type = LoadUrlTypes.LinkClicked;
						}
					}
					return !this.webView.ShouldLoadUrl(url, type);
				}
				return false;
			}

			/// <summary>
			/// Measures at once and once more after a delay, since content may change after a
			/// resource arrives.
			/// </summary>
			public override void OnLoadResource(AndroidWebView view, string url)
			{
				if (this.webView == null || this.webView.disposed)
				{
					return;
				}
				base.OnLoadResource(view, url);
				DetermineContentHeight(view);
				App.RunOnUIThreadDelayed(() =>
				{
					if (this.webView != null && !this.webView.disposed)
					{
						DetermineContentHeight(view);
					}
				}, 100, false);
			}

			public override void OnPageStarted(AndroidWebView view, string url, Bitmap favicon)
			{
				if (this.webView == null || this.webView.disposed)
				{
					return;
				}
				this.webView.isLoading = true;
				base.OnPageStarted(view, url, favicon);
			}

			/// <summary>
			/// Clears the loading flag and measures twice, the same way as OnLoadResource, before
			/// raising LoadingFinished.
			/// </summary>
			public override void OnPageFinished(AndroidWebView view, string url)
			{
				if (this.webView == null || this.webView.disposed)
				{
					return;
				}
				this.webView.isLoading = false;

				if (this.networkOperation != null)
				{
					this.networkOperation.Dispose();
					this.networkOperation = null;
				}

				DetermineContentHeight(view);
				App.RunOnUIThreadDelayed(() => {
					if (this.webView != null && !this.webView.disposed)
					{
						DetermineContentHeight(view);
					}
				}, 100, false);

				if (this.webView.LoadingFinished != null)
				{
					this.webView.LoadingFinished(this.webView, EventArgs.Empty);
				}
			}

			protected override void Dispose(bool disposing)
			{
				if (this.networkOperation != null)
				{
					this.networkOperation.Dispose();
					this.networkOperation = null;
				}
				base.Dispose(disposing);
			}

			/// <summary>
			/// Rescales the stored height without running a script. Example: lastContentHeight 800
			/// and newScale 2.625 give floor(2100.0) = 2100 pixels.
			/// </summary>
			public override void OnScaleChanged(AndroidWebView view, float oldScale, float newScale)
			{
				if (this.webView == null || this.webView.disposed)
				{
					return;
				}
				base.OnScaleChanged(view, oldScale, newScale);
				this.lastScale = newScale;
				if (this.contentHeightDetermined)
				{
					var newHeight = (int)Math.Floor(this.lastContentHeight * newScale);
					var layoutParams = view.LayoutParameters;
					layoutParams = view.LayoutParameters;
					layoutParams.Height = newHeight;
					view.LayoutParameters = layoutParams;
					this.webView.contentHeight = newHeight;
					this.webView.InvokeContentSizeChanged();
				}
			}

			/// <summary>
			/// Returns early until the view is laid out, not disposed, and at the wanted width. It
			/// then asks the page for its scrollHeight asynchronously and applies the answer in the
			/// callback.
			/// </summary>
			internal void DetermineContentHeight(AndroidWebView view)
			{
				if (!this.layouted)
				{
					return;
				}
				if (this.webView.disposed)
				{
					return;
				}
				if (view.Width != this.contentHeightWantedForWidth)
				{
					return;
				}
				var layoutParams = view.LayoutParameters;
				((WebView)view).EvaluateJavascript("document.documentElement.scrollHeight", result =>
				{
					double height;
					try
					{
						// Swaps "." for the current culture's decimal separator so that "1234.5"
						// parses under a comma culture. A null or non-numeric result throws,
						// becomes 0, and is ignored.
						height = Convert.ToDouble(result.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
					}
					catch
					{
						height = 0;
					}

					if (height > 0)
					{
						// Example: a height of 812.5 and lastScale 2 give floor(1625.0) = 1625.
						var newHeight = (int)Math.Floor(height * lastScale);
						layoutParams = view.LayoutParameters;
						layoutParams.Height = newHeight;
						view.LayoutParameters = layoutParams;
						Logging.Log("DetermineContentHeight: 1: contentHeight: " + this.webView.contentHeight?.ToString() + " -> " + newHeight.ToString() + " (ContentHeight: " + view.ContentHeight.ToString() + ", VerticalScrollRange: " + ((WebView)view).VerticalScrollRange?.ToString() + ", MeasuredHeight: " + view.MeasuredHeight.ToString() + ", view.Scale: " + view.Scale.ToString() + ", lastScale: " + lastScale.ToString() + ", Density: " + view.Context.Resources.DisplayMetrics.Density.ToString() + ")");
						// The layout is set every time, but the stored values change and the event
						// fires only when the height differs.
						if (newHeight != this.webView.contentHeight)
						{
							this.lastContentHeight = height;
							this.contentHeightDetermined = true;
							this.webView.contentHeight = newHeight;
							this.webView.InvokeContentSizeChanged();
						}
					}
				});
			}
		}

		/// <summary>
		/// Forwards the scroll parent's moves into the web view as synthetic events at the first
		/// pointer's x and a y of 10. The first move after an Up is preceded by a synthetic Down.
		/// It returns false so the parent still handles the event.
		/// </summary>
		public class ScrollViewTouchListener : global::Java.Lang.Object, global::Android.Views.View.IOnTouchListener
		{
			private global::Android.Webkit.WebView webView;
			private float x2;
			private float y2;
			private bool isExpectingDown = true;

			public ScrollViewTouchListener(global::Android.Webkit.WebView webView)
			{
				this.webView = webView;
			}

			bool global::Android.Views.View.IOnTouchListener.OnTouch(global::Android.Views.View v, global::Android.Views.MotionEvent e)
			{
				switch (e.Action)
				{
					case MotionEventActions.Up:
						this.isExpectingDown = true;
						break;

					case MotionEventActions.Move:
						this.x2 = e.GetX(0);
						this.y2 = e.GetY(0);
						if (this.isExpectingDown)
						{
							// Touching down on the browser this event is the first hapenning
							this.webView.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, this.x2, 10, 0));
							this.isExpectingDown = false;
						}
						this.webView.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Move, this.x2, 10, 0));
						break;
				}
				return false;
			}
		}
	}
}
