/*
 * Shows either an HTML string or a web address in a WebView with JavaScript and DOM storage
 * switched on, and keeps CurrentUrl in step with the page history. Each time the screen appears it
 * builds a new WebView, discarding any earlier one, and loads the content again.
 */
using System;
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using Pelnetix.Services;
using Android.Views;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
	public class WebViewController : ViewController
	{
		WebView webView;

		public WebViewController (string html)
		{
			Html = html;
		}

		public WebViewController (Uri url)
		{
			Url = url;
		}

		string Html { get; set; }
		Uri Url { get; set; }
		public string CurrentUrl;

		#region Lifecycle

		public override void OnViewAppearedShared (bool animated)
		{
			base.OnViewAppearedShared (animated);

			InitialiseWebView ();
			LoadContent ();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Any existing WebView is removed and destroyed first, so the frame holds only one; the
		/// new one is added at full width (-1) and content height (-2).
		/// </summary>
		public void InitialiseWebView ()
		{
			if (webView != null)
			{
				((FrameLayout)View).RemoveView (webView);
				webView.Destroy ();
			}
			webView = new WebView (Activity);
			var client = new WebViewClient (new WeakReference<WebViewController> (this));

			client.UrlChanged += (s, e) =>
			{
				CurrentUrl = e;
			};

			webView.SetWebViewClient (client);
			webView.SetWebChromeClient (new WebChromeClient (new WeakReference<WebViewController> (this)));
			webView.Settings.JavaScriptEnabled = true;
			webView.Settings.DomStorageEnabled = true;
			((FrameLayout)View).AddView (webView, -1, -2, (config) =>
			{
			});
		}

		/// <summary>
		/// Html wins when both are set, and with neither nothing is loaded. The asset base URL lets
		/// relative links in the HTML resolve against the app's bundled files.
		/// </summary>
		public void LoadContent ()
		{
			if (Html != null)
			{
				webView.LoadDataWithBaseURL ("file:///android_asset/", Html, "text/html", "utf-8", null);
			}
			else if (Url != null)
			{
				webView.LoadUrl (Url.AbsoluteUri);
			}
		}

		#endregion

		#region Delegates

		class WebViewClient : Android.Webkit.WebViewClient
		{
			public event EventHandler<string> UrlChanged;

			WeakReference<WebViewController> controller;

			public WebViewClient (WeakReference<WebViewController> controller)
			{
				this.controller = controller;
			}

			/// <summary>
			/// Raised on every history update, reloads included, so CurrentUrl holds the last URL
			/// visited.
			/// </summary>
			public override void DoUpdateVisitedHistory (WebView view, string url, bool isReload)
			{
				base.DoUpdateVisitedHistory (view, url, isReload);
				UrlChanged?.Invoke (this, url);
			}
		}

		class WebChromeClient : Android.Webkit.WebChromeClient
		{
			WeakReference<WebViewController> controller;

			public WebChromeClient (WeakReference<WebViewController> controller)
			{
				this.controller = controller;
			}
		}

		#endregion
	}
}
