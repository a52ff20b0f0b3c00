/*
 * Shows one learning article at a time from a step's modules in an Android WebView, with a
 * next/close button and a previous button underneath. SetupViews builds the layout from views
 * created in the shared OnViewLoadedShared, and hides the web view and both buttons (alpha 0)
 * behind a spinner. Each appearance or article change calls LoadHTMLContent, which loads the
 * prepared HTML after a short delay. When the page reports full progress, CustomWebChromeClient
 * fades the hidden views back in. CustomWebViewClient sends every link tap to
 * App.Instance.HtmlLinkActioned instead of letting the WebView navigate.
 */
namespace Pelnetix.Controllers
{
    using Android.Content;
    using Android.Util;
    using Android.Views;
    using Android.Webkit;
    using Android.Widget;
    using WelbeBex.Xplat;
    using WelbeBex.Xplat.UI;
    using WelbeBex.Xplat.UI.Droid;

    using Pelnetix.Views;
    using Pelnetix.Models;
    using System.Net.Http;

    public partial class SkillsQuestLearningStepController
    {
        /// <summary>
        /// Starts transparent and is reset to transparent on every article change, so a
        /// half-rendered page is never shown.
        /// </summary>
        private WebView webView;

        /// <summary>
        /// Template with the article body substituted in; it is built by SetupHTMLString and is
        /// what LoadHTMLContent hands to the WebView.
        /// </summary>
        string preparedHTML;
        string contentHTML;
        Pelnetix.Models.Module currentArticle;

        ISpinner dataLoadSpinner;

        private BigButton nextButton;
        private BigButton previousButton;
        private IContainerView buttonsContainer;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
            SetupViews();

        }

        /// <summary>
        /// Expects nextButton, previousButton and dataLoadSpinner to exist already, since their
        /// native views are read here.
        /// </summary>
        private void SetupViews()
        {
            this.webView = new WebView(this.Activity);
            this.webView.Settings.JavaScriptEnabled = true;
            this.webView.Alpha = 0;

            var contentLayout = new LinearLayout(this.Activity);
            contentLayout.Orientation = Orientation.Vertical;

            var buttonsLayout = new LinearLayout(this.Activity);
            buttonsLayout.Orientation = Orientation.Vertical;

            // Both buttons span the full width at a fixed 58dp height, with half-padding on each
            // side.
            buttonsLayout.AddView(this.nextButton.AsNative(), ViewGroup.LayoutParams.MatchParent, 58.dp(), config =>
            {
                config.LeftMargin = Constants.PaddingHalfed;
                config.RightMargin = Constants.PaddingHalfed;
            });

            buttonsLayout.AddView(this.previousButton.AsNative(), ViewGroup.LayoutParams.MatchParent, 58.dp(), config =>
            {
                config.LeftMargin = Constants.PaddingHalfed;
                config.RightMargin = Constants.PaddingHalfed;
            });

            contentLayout.AddView(this.webView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            contentLayout.AddView(buttonsLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, config =>
            {
                config.BottomMargin = Constants.PaddingDoubled;
            });

            this.scrollView.AddView(contentLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            // The spinner sits over the content on the controller's root view, so that view must
            // be a FrameLayout or the cast throws.
            this.dataLoadSpinner.AsNative(view =>
            {
                ((FrameLayout)this.View).AddView(view,
                    40.dp(),
                    40.dp(),
                    config =>
                    {
                        config.TopMargin = Constants.PaddingDoubled * 2;
                        config.BottomMargin = Constants.Padding;
                        config.Gravity = GravityFlags.CenterHorizontal;
                    });
            });

            this.dataLoadSpinner.Start();

            // The buttons stay hidden with the page and are faded in together by
            // CustomWebChromeClient at 100% load progress.
            this.nextButton.Alpha = 0;
            this.previousButton.Alpha = 0;
            this.UpdateButtonsUINative();

        }

        public override void OnViewAppearedNative(bool animated)
        {
            base.OnViewAppearedNative(animated);
            this.LoadHTMLContent();
        }

        private void LoadHTMLContent()
        {
            // The load is deferred by half a second. New chrome and view clients are attached on
            // every call, after LoadDataWithBaseURL, so each load gets its own fade-in target
            // list.
            Async.DoAfter(0.5, delegate
            {
                this.webView.LoadDataWithBaseURL("fake-url", this.preparedHTML, "text/html", "UTF-8", null);

                var loadingProgress = new CustomWebChromeClient(this.dataLoadSpinner, new View []{this.webView, this.nextButton, this.previousButton});
                this.webView.SetWebChromeClient(loadingProgress);

                var webClient = new CustomWebViewClient();
                this.webView.SetWebViewClient(webClient);
            });
        }


        private void ScrollToTopNative()
        {
            this.scrollView.SmoothScrollTo(0, 0);
        }

        /// <summary>
        /// Runs on every appearance and article change, so both handlers are detached before one is
        /// attached. Detaching a handler that is not attached does nothing, so Actioned never holds
        /// duplicates. Example: for a single-article step, both first and last are true, so
        /// previous is hidden and next reads CLOSE and pops the controller.
        /// </summary>
        private void UpdateButtonsUINative()
        {
            this.previousButton.Visibility = ViewStates.Visible;
            this.nextButton.Visibility = ViewStates.Visible;
            previousButton.Style = ButtonStyle.FilledWhite;
            nextButton.Actioned -= this.CloseActioned;
            nextButton.Actioned -= this.NextActioned;
            nextButton.Actioned += this.NextActioned;
            this.nextButton.Text = "NEXT ARTICLE";

            if (this.isFirstArticle)
            {
                this.previousButton.Visibility = ViewStates.Gone;
                previousButton.Style = ButtonStyle.FilledWhite;
            }
            if(this.isLastArticle)
            {
                this.nextButton.Text = "CLOSE";
                this.previousButton.Text = "PREVIOUS ARTICLE";
                previousButton.Style = ButtonStyle.FilledWhite;
                nextButton.Actioned -= this.CloseActioned;
                nextButton.Actioned -= this.NextActioned;

                nextButton.Actioned += this.CloseActioned;
            }
        }
    }

    /// <summary>
    /// Watches load progress. At 100 it stops and hides the optional spinner and fades each passed
    /// view to alpha 1 over 300 ms.
    /// </summary>
    internal class CustomWebChromeClient : WebChromeClient
    {
        private ISpinner loadingSpinner;
        private View[] views;

        public CustomWebChromeClient(ISpinner dataLoadSpinner, params View[] views)
        {
            this.loadingSpinner = dataLoadSpinner;
            this.views = views;
        }

        public override void OnProgressChanged(WebView view, int newProgress)
        {
            if (newProgress == 100)
            {
                if (this.loadingSpinner != null)
                {
                    this.loadingSpinner.Stop();
                    this.loadingSpinner.AsNative().Visibility = ViewStates.Gone;
                }

                foreach(var currentView in views)
                {
                    currentView.Animate().Alpha(1).SetDuration(300).Start();
                }
            }
            base.OnProgressChanged(view, newProgress);
        }

        public override void OnCloseWindow(WebView window)
        {
            base.OnCloseWindow(window);
        }
    }

    internal class CustomWebViewClient : WebViewClient
    {
        /// <summary>
        /// Returning true stops the WebView from loading the request itself; the URL is only passed
        /// on to the app.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            App.Instance.HtmlLinkActioned(request.Url.ToString());
            return true;
        }
    }
}
