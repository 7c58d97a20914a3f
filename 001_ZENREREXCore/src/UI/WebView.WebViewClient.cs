namespace ZENREREX.Core.UI
{
	public partial class WebView
	{
		protected partial class WebViewClient
		{
			/// <summary>
			/// Measures the page height again at the current width and scale, e.g. once a pinch
			/// zoom has ended.
			/// </summary>
			internal void UpdateHeight()
			{
				if (this.webView == null || this.webView.disposed)
				{
					return;
				}
				DetermineContentHeight(this.webView);
			}
		}
	}
}
