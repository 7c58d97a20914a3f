/*
 * Shows a web page in an embedded web view and sets the screen title from the loaded page.
 * OnCreateView puts a NestedWebView into the base class's clientView and turns on pinch zoom
 * without on-screen buttons. Clicked links open in a new WebViewContainer screen instead of
 * loading in place. A message-attachment URL on the configured server, when SSL with all
 * certificates accepted is set, is downloaded with WebClient and shown as an inline base64 image.
 * Any other URL loads directly. The nested class forwards vertical touch scrolling to a
 * nested-scrolling parent layout.
 */
using System;
using System.Net;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Controls;

namespace ZENREREX.Mobile.Containers
{
    public class WebViewContainer : Container
    {
        #region Private Fields

        /// <summary>
        /// When url is null, OnCreateView loads nothing.
        /// </summary>
        protected string url;
        protected Core.UI.WebView webView;
        /// <summary>
        /// Set once an attachment is shown, so LoadingFinished does not replace the picture title
        /// with the page's own title.
        /// </summary>
        protected bool ignoreTitleFromWebPage;

        #endregion

        #region Constructors

        public WebViewContainer() : this(null)
        {
        }

        public WebViewContainer(string url)
        {
            Analytics.TrackEvent(nameof(WebViewContainer));

            this.url = url;
            // The title stays the loading text until LoadingFinished or LoadAttachment sets a real
            // one.
            this.Title = Localization.GetString("WebView.Loading") + "...";
        }

        #endregion

        #region Public Properties

        public string Url => url;

        /// <summary>
        /// Replaces every occurrence of "MessageAttachmentData" in a title with the localized
        /// picture word. Null and other titles pass through unchanged.
        /// </summary>
        public override string Title { get => base.Title; set {
                if (value != null && value.Contains("MessageAttachmentData"))
                {
                    base.Title = value.Replace("MessageAttachmentData", Localization.GetString("WebView.Picture"));
                }
                else
                {
                    base.Title = value;
                }
            } }

        #endregion

        #region Public Methods

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // The view is created in code and fills its parent in both directions.
            webView = new NestedWebView(Context);
            LinearLayout.LayoutParams webViewParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            webView.LayoutParameters = webViewParams;

            clientView.AddView(webView);

            webView.ChangeHeightOnLayout = false;

            // Built-in zoom with hidden controls gives pinch zoom. The wide viewport and overview
            // mode start the page zoomed out to fit the screen width.
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.DisplayZoomControls = false;
            webView.Settings.UseWideViewPort = true;
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.SetSupportZoom(true);

            // Returning false stops the view from loading the URL. After disposal every load is
            // refused. A clicked link opens a new screen instead, and any other load type
            // proceeds.
            webView.ShouldLoadUrl += (url, type) =>
            {
                if (disposed)
                {
                    return false;
                }

                if (type == Core.UI.WebView.LoadUrlTypes.LinkClicked)
                {
                    Global.ShowContainer(new WebViewContainer(url));
                    return false;
                }

                return true;
            };

            // The page title becomes the screen title unless an attachment is being shown. An
            // ObjectDisposedException is swallowed, since the view can be torn down while the
            // callback runs.
            webView.LoadingFinished += (a, c) => {
                if (disposed)
                {
                    return;
                }

                try
                {
                    if (!ignoreTitleFromWebPage)
                    {
                        this.Title = Text.Trim(webView.Title);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            };

            if (url != null)
            {
                // All four conditions must hold. If any one fails, the URL goes to LoadUrl as it
                // is.
                if (url.StartsWith(Client.Server) && url.Contains("/MessageAttachmentData") && Client.Ssl && Client.SslAcceptAllCertificates)
                {
                    LoadAttachment();
                }
                else
                {
                    webView.LoadUrl(url);
                }
            }

            return view;
        }

        /// <summary>
        /// Runs without being awaited by OnCreateView. A WebException ends it silently without
        /// loading anything.
        /// </summary>
        private async void LoadAttachment()
        {
            byte[] data;

            try
            {
                using (WebClient client = new WebClient())
                {
                    data = await client.DownloadDataTaskAsync(url);
                }
            }
            catch (WebException)
            {
                return;
            }

            // The download awaits, and the screen may have been disposed meanwhile; Dispose sets
            // webView to null.
            if (disposed || webView == null)
            {
                return;
            }

            // The MIME type is taken from the downloaded bytes. When none is found or it is empty,
            // image/jpeg is used.
            FileTypeChecker fileTypeChecker = new FileTypeChecker();
            FileType fileType = fileTypeChecker.GetFileType(data);
            // The image is embedded as a data URI in a minimal HTML page, with the server's
            // attachment path as the base URL.
            webView.LoadDataWithBaseURL(Client.Server + "/MessageAttachmentData", "<img src=\"data:" + (fileType != null && fileType.MimeType != null && fileType.MimeType.Length > 0 ? fileType.MimeType : "image/jpeg") + ";base64," + Convert.ToBase64String(data) + "\" />", "text/html", "utf-8", null);

            ignoreTitleFromWebPage = true;
            this.Title = Localization.GetString("WebView.Picture");
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Stops any load, detaches the view from its parent and disposes it. The field is set to
        /// null even if the view was already disposed, so later callbacks and LoadAttachment see no
        /// view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (webView != null)
            {
                try
                {
                    if (webView.IsLoading)
                    {
                        webView.StopLoading();
                    }

                    if (webView.Parent is ViewGroup)
                    {
                        ((ViewGroup)webView.Parent).RemoveView(webView);
                    }

                    webView.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }

                webView = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region NestedWebView Class

        /// <summary>
        /// A web view that takes part in nested scrolling. OnTouchEvent offers vertical movement to
        /// the parent before and after the web view scrolls, and the remaining nested-scrolling
        /// members delegate to the support library helper.
        /// </summary>
        public class NestedWebView : Core.UI.WebView, Android.Support.V4.View.INestedScrollingChild
        {
            #region Constructors

            public NestedWebView() : this(App.CurrentActivity)
            {
            }

            public NestedWebView(Context context) : this(context, null)
            {
            }

            public NestedWebView(Context context, IAttributeSet attrs) : this(context, attrs, Android.Resource.Attribute.WebViewStyle)
            {
            }

            public NestedWebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
            {
                // Two-element arrays, x at index 0 and y at index 1, filled in by the helper
                // during dispatch.
                mScrollOffset = new int[2];
                mScrollConsumed = new int[2];
                mChildHelper = new Android.Support.V4.View.NestedScrollingChildHelper(this);
                NestedScrollingEnabled = true;
            }

            /// <summary>
            /// Y of the last handled touch, corrected by how far the view moved in the window.
            /// </summary>
            private int mLastY;

            /// <summary>
            /// Total window offset of this view during the current gesture. It is reset on each
            /// Down.
            /// </summary>
            private int mNestedOffsetY;

            private int[] mScrollOffset;

            private int[] mScrollConsumed;

            private Android.Support.V4.View.NestedScrollingChildHelper mChildHelper;

            #endregion

            #region Public Methods

            public override bool OnTouchEvent(MotionEvent e)
            {
                bool result = false;
                // Works on a copy, so shifting offsets never changes the event the caller passed
                // in.
                MotionEvent ev = MotionEvent.Obtain(e);
                Android.Views.MotionEventActions action = (Android.Views.MotionEventActions)Android.Support.V4.View.MotionEventCompat.GetActionMasked(ev);

                if (action == Android.Views.MotionEventActions.Down)
                {
                    mNestedOffsetY = 0;
                }

                int eventY = (int)ev.GetY();
                // Shifts the copy by the accumulated offset, so the web view sees coordinates as
                // if the view had not moved.
                ev.OffsetLocation(0, mNestedOffsetY);

                switch (action)
                {
                    case Android.Views.MotionEventActions.Move:

                        // Positive when the finger moves up. Example: mLastY 500 and eventY 480
                        // give deltaY 20.
                        int deltaY = mLastY - eventY;

                        // The parent may consume part of the movement first. Example: it consumes
                        // 15 of 20, so deltaY becomes 5 and the offsets record how far the view
                        // shifted.
                        if (DispatchNestedPreScroll(0, deltaY, mScrollConsumed, mScrollOffset))
                        {
                            deltaY -= mScrollConsumed[1];
                            mLastY = eventY - mScrollOffset[1];
                            ev.OffsetLocation(0, -mScrollOffset[1]);
                            mNestedOffsetY += mScrollOffset[1];
                        }

                        result = base.OnTouchEvent(ev);

                        // Reports the leftover deltaY to the parent as unconsumed. If the parent
                        // scrolls, the event and the offsets are shifted again.
                        if (DispatchNestedScroll(0, mScrollOffset[1], 0, deltaY, mScrollOffset))
                        {
                            ev.OffsetLocation(0, mScrollOffset[1]);
                            mNestedOffsetY += mScrollOffset[1];
                            mLastY -= mScrollOffset[1];
                        }

                        break;
                    // Records the start position and begins a vertical nested scroll before any
                    // Move arrives.
                    case Android.Views.MotionEventActions.Down:

                        result = base.OnTouchEvent(ev);
                        mLastY = eventY;
                        StartNestedScroll(Android.Views.ScrollAxis.Vertical);
                        break;
                    // Actions other than Down, Move, Up and Cancel are not passed to the base view
                    // and return false.
                    case Android.Views.MotionEventActions.Up:
                    case Android.Views.MotionEventActions.Cancel:

                        result = base.OnTouchEvent(ev);
                        StopNestedScroll();
                        break;
                }

                return result;
            }

            public override bool HasNestedScrollingParent => mChildHelper.HasNestedScrollingParent;

            public override bool NestedScrollingEnabled
            {
                get => mChildHelper.NestedScrollingEnabled;
                set => mChildHelper.NestedScrollingEnabled = value;
            }

            public override bool StartNestedScroll([Android.Runtime.GeneratedEnum] Android.Views.ScrollAxis axes)
            {
                return mChildHelper.StartNestedScroll((int)axes);
            }

            public override void StopNestedScroll()
            {
                mChildHelper.StopNestedScroll();
            }

            public override bool DispatchNestedFling(float velocityX, float velocityY, bool consumed)
            {
                return mChildHelper.DispatchNestedFling(velocityX, velocityY, consumed);
            }

            public override bool DispatchNestedPreFling(float velocityX, float velocityY)
            {
                return mChildHelper.DispatchNestedPreFling(velocityX, velocityY);
            }

            public override bool DispatchNestedPreScroll(int dx, int dy, int[] consumed, int[] offsetInWindow)
            {
                return mChildHelper.DispatchNestedPreScroll(dx, dy, consumed, offsetInWindow);
            }

            public override bool DispatchNestedScroll(int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed, int[] offsetInWindow)
            {
                return mChildHelper.DispatchNestedScroll(dxConsumed, dyConsumed, dxUnconsumed, dyUnconsumed, offsetInWindow);
            }

            #endregion
        }

        #endregion
    }
}
