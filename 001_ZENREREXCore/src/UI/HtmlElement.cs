using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// A list element containing an html text.
	/// The web view will be sized to fit the html content.
	/// </summary>
	public class HtmlElement : Element, IElementWithPersistentView
	{
		private String url;
		private String html;
		private String baseUrl;

		private bool autoSize = true;
		/// <summary>
		/// -1 means no content height has been measured yet.
		/// </summary>
		private Height height = -1;


		public HtmlElement() : this(null) { }

		public HtmlElement(string url)
		{
			Clickable = false;
			// A null url clears the content and queues no view update.
			LoadUrl(url);
		}

		public HtmlElement(string html, string baseUrl)
		{
			Clickable = false;
			LoadHtml(html, baseUrl);
		}

		/// <summary>
		/// Loads the URL. If the element has been added to the list it will refresh it.
		/// </summary>
		/// <param name="url">URL.</param>
		public void LoadUrl(string url)
		{
			populated = false;

			if (url != null)
				this.url = Network.CompleteUrl(url);
			else
				this.url = null;
			html = null;
			baseUrl = null;

			if (url != null)
			{
				// Views can only be built and changed on the UI thread, so the load is posted
				// there; it also builds the view early if the element has none yet.
				App.RunOnUIThread(() =>
				{
					if (currentView == null)
					{
						((IElement)this).GetView();
					}
					PopulateView(currentView);
				});
			}
		}

		/// <summary>
		/// Loads the html text. If the element has been added to the list it will refresh it.
		/// </summary>
		/// <param name="html">Html.</param>
		public void LoadHtml(string html)
		{
			LoadHtml(html, null);
		}

		/// <summary>
		/// Loads the html text and a base url. If the element has been added to the list it will refresh it.
		/// </summary>
		/// <param name="html">Html.</param>
		/// <param name="baseUrl">Base URL this is relative to.</param>
		public void LoadHtml(string html, string baseUrl)
		{
			populated = false;

			this.html = html;
			this.baseUrl = baseUrl;
			url = null;

			if (html != null)
			{
				App.RunOnUIThread(() =>
				{
					if (currentView == null)
					{
						((IElement)this).GetView();
					}
					PopulateView(currentView);
				});
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the HtmlElement should be automatically
		/// sized to fit the html text, rather than being scrollable.
		/// </summary>
		/// <value><c>true</c> if the HtmlElement should automatically resize; otherwise, <c>false</c>.</value>
		public bool AutoSize
		{
			get
			{
				return autoSize;
			}
			set
			{
				autoSize = value;
			}
		}

		/// <summary>
		/// Gets the height of the element exclusing DividerHeight, considering that
		/// the height is AutoSize.
		/// </summary>
		/// <value>The height.</value>
		public override Height Height
		{
			get
			{
				// Until the web view reports its content height, a 16 dip placeholder is used; the
				// element has no Height setter of its own, so the measured value is stored in the
				// private field.
				if (height != -1)
					return height;
				else
					return Graphics.DipToPixels(16);
			}
		}

		/// <summary>
		/// A delegate for the OpenUrl event.
		/// </summary>
		public delegate bool OpenUrlEventHandler(string url);

		/// <summary>
		/// Triggered before an URL is opened in the web view, for instance when the user has clicked on a hyperlink.
		/// Return true if the event handler has taken care of the URL, in which case the web view will not load it;
		/// return false to let the web view load the URL.
		/// </summary>
		public event OpenUrlEventHandler OpenUrl;

		/// <summary>
		/// Gets the type of the view.
		/// </summary>
		/// <value>The type of the view.</value>
		public override Type ViewType
		{
			get
			{
				return typeof(HtmlElementView);
			}
		}

		HtmlElementView view;

		/// <summary>
		/// Gets the view for the element.
		/// </summary>
		/// <returns>The view.</returns>
		public override ElementView GetView()
		{
			// One view is kept for the element's lifetime and never replaced, so the loaded page
			// survives list recycling.
			if (view == null)
			{
				view = new HtmlElementView(Context, this);
			}
			return view;
		}

		private bool populated;

		/// <summary>
		/// Populates a view with cells and text etc for this element.
		/// </summary>
		/// <param name="view">View.</param>
		public override void PopulateView(Android.Views.View view)
		{
			base.PopulateView(view);

			// The page is loaded only once per LoadUrl or LoadHtml call; repeated population would
			// reload it and reset scroll and size.
			if (populated)
				return;
			if (view is HtmlElementView)
			{
				HtmlElementView htmlView = (HtmlElementView)view;

				WebView webView = htmlView.WebView;
				if (url != null)
					webView.LoadUrl(url);
				else if (html != null)
					webView.LoadDataWithBaseURL(baseUrl, html, "text/html", "utf-8", null);
				else
					webView.Clear();

				populated = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (view != null)
			{
				// The view is disposed in the UI thread.
				App.RunOnUIThread(() =>
				{
					((Java.Lang.Object)view).Dispose(); // Delete all children too
					view = null;
				});
			}
			base.Dispose(disposing);
		}

		protected class HtmlElementView : ElementView
		{
			protected WebView webView;
			public HtmlElementView(Context context, HtmlElement element) : base(context, element)
			{
				this.element = element;

				layout1.Orientation = Orientation.Vertical;

				webView = new WebView(context);
				webView.ShouldLoadUrl += (String url, WebView.LoadUrlTypes type) =>
				{
					// Returning false tells the web view not to load the url because the handler
					// dealt with it; true lets it load.
					if (element.OpenUrl != null && element.OpenUrl(url))
						return false;
					return true;
				};

				LinearLayout.LayoutParams webViewLp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, element.Height);

				// webview makes it's own padding/margins so this gotta be small
				webViewLp.SetMargins(element.OuterHorizontalSpacing + element.Indentation - Graphics.DipToPixels(6), 0,
					element.RightOuterHorizontalSpacing - Graphics.DipToPixels(6), 0);
				webView.LayoutParameters = webViewLp;
				((ViewGroup)layout1.Parent).AddView(webView);

				layout1.Visibility = ViewStates.Gone;   // We don't need this anymore

				webView.ContentSizeChanged += delegate
				{

					if (((HtmlElement)element).AutoSize)
					{
						((HtmlElement)element).height = webView.ContentHeight;
						element.Height = webView.ContentHeight;
					}
				};
			}
			public HtmlElementView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
			{
			}

			public WebView WebView
			{
				get
				{
					return webView;
				}
			}
			protected override void Dispose(bool disposing)
			{
				if (webView != null)
				{
					// The WebView is disposed in the UI thread.
					App.RunOnUIThread(() =>
					{
						// Checked again because the posted action may run after another dispose
						// already cleared the field.
						if (webView != null)
						{
							Android.Views.IViewParent webViewParent;
							try
							{
								webViewParent = webView.Parent;
							}
							catch (ObjectDisposedException)
							{
								webViewParent = null;
							}
							if (webViewParent is ViewGroup)
							{
								((ViewGroup)webViewParent).RemoveView(webView); // Remove the view before disposing it
							}
							((Java.Lang.Object)webView).Dispose(); // Delete all children too
							webView = null;
						}
					});
				}
				base.Dispose(disposing);
			}
		}
	}
}
