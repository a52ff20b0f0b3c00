/*
 * Displays a page's HTML content in a WebView, with a spinner while it loads and a close button
 * when shown modally. Each time the view appears, the HTML is rebuilt by filling the app-wide
 * template's placeholders with the page's content and template name. It is then loaded after a
 * short delay, with custom clients attached. The native setup is called from OnViewLoadedShared,
 * after the spinner and close button have been created.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using XDroid = WelbeBex.Xplat.UI.Droid;
using static Android.Views.ViewGroup;

namespace Pelnetix.Controllers
{
  public class PageDetailController : ViewController
  {
    #region Native

    private WebView webView;

    // custom
    private Page page;
    private string preparedHTML;

    private ISpinner dataLoadSpinner;
    private bool modallyPresented;

    private void AddSubviewsNative()
    {
      webView = new WebView(this.Activity);
      webView.Settings.JavaScriptEnabled = true;
      // The WebView starts fully transparent. Both it and the spinner are later handed to the
      // chrome client.
      webView.Alpha = 0;
      View.AddView(webView, LayoutParams.MatchParent, LayoutParams.MatchParent);

      dataLoadSpinner.AsNative(view =>
      {
        View.AddView(view, 40.dp(), 40.dp(), config =>
        {
          config.TopMargin = Constants.PaddingDoubled * 2;
          config.BottomMargin = Constants.Padding;
          config.Gravity = GravityFlags.CenterHorizontal;
        });
      });

      this.dataLoadSpinner.Start();
    }

    private void ConfigureConstraintsNative()
    {
      // Only the modal close button is adjusted: its left padding is kept and the other three
      // sides become 20dp.
      if (this.modallyPresented)
      {
        NavigationItem.LeftBarButtonItem.CustomView.AsNative<XImageButton>(view =>
        {
          view.SetPadding(view.PaddingLeft, 20.dp(), 20.dp(), 20.dp());
        });
      }
    }

    public override void OnViewAppearedNative(bool animated)
    {
      base.OnViewAppearedNative(animated);

      // preparedHTML is set in OnViewAppearedShared, and this delayed callback reads it when it
      // runs, not when it is scheduled.
      Async.DoAfter(0.5f, () =>
      {
        // The content loads under the base URL "fake-url" as UTF-8 HTML, with no history URL.
        this.webView.LoadDataWithBaseURL("fake-url", this.preparedHTML, "text/html", "UTF-8", null);

        // Both clients are attached in the same callback, right after the load call.
        var chromeClient = new CustomWebChromeClient(this.dataLoadSpinner, this.webView);
        webView.SetWebChromeClient(chromeClient);
            
        var client = new CustomWebViewClient();
        webView.SetWebViewClient(client);
      });
    }

    #endregion

    #region Shared

    public PageDetailController(Page page, bool presented = false)
    {
      this.page = page;
      this.Title = page.Title;
      this.modallyPresented = presented;
    }

    public override void OnViewLoadedShared()
    {
      base.OnViewLoadedShared();

      this.dataLoadSpinner = this.CreateView<ISpinner>(view =>
      {
        view.Colour = BrandColour.GreyBorder;
      });

      if (this.modallyPresented)
      {
        var closeButton = this.CreateView<IImageButton>(view =>
        {
          view.BackgroundColour = Colour.Transparent;
          view.Image = Icon.Image("close", 25, Colour.White);

          view.Actioned += this.CloseButtonTapped;
        });

        this.NavigationItem.LeftBarButtonItem = new XBarButtonItem()
        {
          CustomView = closeButton
        };
      }

      AddSubviewsNative();
      ConfigureConstraintsNative();
    }

    public override void OnViewAppearedShared(bool animated)
    {
      base.OnViewAppearedShared(animated);
      SetupHTMLString();

      AnalyticsHelper.LogScreenView("Page detail - Page ID: " + page.Id);
    }

    private void SetupHTMLString()
    {
      // Replace swaps every occurrence of each placeholder. For example, a template "<div
      // class='{{objectType}}'>{{html}}</div>" with HTMLTemplate "article" and ContentHTML
      // "<p>Hi</p>" gives "<div class='article'><p>Hi</p></div>".
      preparedHTML = AppData.HTMLTemplate;
      preparedHTML = preparedHTML.Replace("{{html}}", page.ContentHTML);
      preparedHTML = preparedHTML.Replace("{{objectType}}", page.HTMLTemplate);
    }

    private void CloseButtonTapped(object sender, EventArgs e)
    {
      // Dismisses only when the page was presented modally.
      if (this != null && this.modallyPresented)
      {
        DismissController(true);
      }
    }

    #endregion

  }
}
