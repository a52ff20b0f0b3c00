// Stand-in for Android.Webkit (Mono.Android): a WebView keeps what it was told to load and tells its client the page finished; nothing is rendered.
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        private WebViewClient client;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        public WebChromeClient WebChromeClient { get; private set; }

        public WebViewClient WebViewClient => client;

        /// <summary>The address loaded last (for HTML data, its base address).</summary>
        public string Url { get; private set; }

        /// <summary>The HTML loaded with LoadData/LoadDataWithBaseURL, if any.</summary>
        public string Data { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        /// <summary>Lets go of the clients; the view is not used again.</summary>
        public void Destroy()
        {
            client = null;
            WebChromeClient = null;
        }

        public void LoadUrl(string url)
        {
            Url = url;
            Data = null;
            PageLoaded(url);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl ?? "about:blank";
            Data = data;
            PageLoaded(Url);
        }

        /// <summary>A tap on a link in the page: the client may take the address; otherwise the page goes there.</summary>
        public void FollowLink(string url)
        {
            if (client?.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)) != true)
            {
                LoadUrl(url);
            }
        }

        private void PageLoaded(string url)
        {
            Looper.MainLooper.Post(() =>
            {
                client?.DoUpdateVisitedHistory(this, url, false);
                WebChromeClient?.OnProgressChanged(this, 100);
                client?.OnPageFinished(this, url);
            });
        }

        private sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
        {
            public WebResourceRequest(string url) { Url = Net.Uri.Parse(url); }
            public Net.Uri Url { get; }
            public bool IsForMainFrame => true;
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual void OnPageFinished(WebView view, string url) { }

        public virtual void DoUpdateVisitedHistory(WebView view, string url, bool isReload) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }

        public virtual void OnCloseWindow(WebView window) { }
    }
}
