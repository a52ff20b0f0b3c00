/*
 * Builds a screen that offers two routes to a survey: buying an in-app product that unlocks it
 * inside the app, or opening a registration web page. OnViewLoadedShared creates the labels and
 * buttons, and OnViewLoadedNative stacks them in a vertical layout inside a scroll view.
 * OnAfterViewLoadedShared then wires the button and purchase events and starts RefreshAsync, which
 * fetches the product price to label and enable the purchase button. A successful purchase hands
 * this controller to the callback given at construction, while every other purchase outcome only
 * stops the spinner.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using Pelnetix.Models;
using Pelnetix.Services;
using Pelnetix.Views;
using WelbeBex.Graphics;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Controllers
{
    public class SurveyIntroController : ViewController
    {
        #region Private fields

        private ScrollView scrollView;
        private LinearLayout contentStack;

        /// <summary>
        /// The quest and level are read only by TrackAnalytics, to fill in the analytics event
        /// properties.
        /// </summary>
        private Quest quest;
        private Level level;

        /// <summary>
        /// Called with this controller once a purchase succeeds, so the caller decides what happens
        /// next, such as showing the survey or dismissing this screen.
        /// </summary>
        private Action<SurveyIntroController> inAppSurveyPurchased;

        private XBarButtonItem closeButton;
        private Label headingLabel;
        private Label appTitleLabel;
        private Label appExplanationLabel;
        private BigButton appButton;
        private XSpinner appLoadingIndicator;
        private Label websiteTitleLabel;
        private Label websiteExplanationLabel;
        private BigButton websiteButton;

        #endregion

        #region Creating views

        /// <summary>
        /// Every view added here is assigned in OnViewLoadedShared, so that method must already
        /// have run, or AddView receives null fields.
        /// </summary>
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
            scrollView = new ScrollView(Activity);
            contentStack = new LinearLayout(Activity);
            contentStack.Orientation = Android.Widget.Orientation.Vertical;
            // The numeric sizes are Android layout constants: -1 is MATCH_PARENT and -2 is
            // WRAP_CONTENT, so this label fills the width and is as tall as its text.
            contentStack.AddView(headingLabel, -1, -2, config =>
            {
                config.LeftMargin = 24.dp();
                config.TopMargin = 40.dp();
                config.RightMargin = 24.dp();
            });
            contentStack.AddView(appTitleLabel, -1, -2, config =>
            {
                config.LeftMargin = 24.dp();
                config.TopMargin = 30.dp();
                config.RightMargin = 24.dp();
            });
            contentStack.AddView(appExplanationLabel, -1, -2, config =>
            {
                config.LeftMargin = 24.dp();
                config.TopMargin = 12.dp();
                config.RightMargin = 24.dp();
            });
            // The buttons get a fixed 58dp height instead of wrapping their content, while still
            // filling the width inside the 24dp side margins.
            contentStack.AddView(appButton, -1, 58.dp(), config =>
            {
                config.LeftMargin = 24.dp();
                config.TopMargin = 12.dp();
                config.RightMargin = 24.dp();
            });
            // The spinner wraps its own size and is centred horizontally, so it has no side
            // margins.
            contentStack.AddView(appLoadingIndicator, -2, -2, config =>
            {
                config.TopMargin = 12.dp();
                config.Gravity = Android.Views.GravityFlags.CenterHorizontal;
            });
            contentStack.AddView(websiteTitleLabel, -1, -2, config =>
            {
                config.LeftMargin = 24.dp();
                config.TopMargin = 30.dp();
                config.RightMargin = 24.dp();
            });
            contentStack.AddView(websiteExplanationLabel, -1, -2, config =>
            {
                config.LeftMargin = 24.dp();
                config.TopMargin = 12.dp();
                config.RightMargin = 24.dp();
            });
            contentStack.AddView(websiteButton, -1, 58.dp(), config =>
            {
                config.LeftMargin = 24.dp();
                config.TopMargin = 12.dp();
                config.RightMargin = 24.dp();
                // Only the last view has a bottom margin, which leaves 24dp of space under the
                // website button when the stack is scrolled to the end.
                config.BottomMargin = 24.dp();
            });
            scrollView.AddView(contentStack, -1, -2, config =>
            {
            });
            // The scroll view wraps its height and the content stack inside it wraps too, so
            // scrolling starts only once the stack is taller than the screen.
            View.AddView(scrollView, -1, -2, config =>
            {
            });
        }
        
        /// <summary>
        /// The three arguments are only stored here; the views are built later by the lifecycle
        /// hooks.
        /// </summary>
        public SurveyIntroController(Quest quest, Level level, Action<SurveyIntroController> inAppSurveyPurchased)
        {
            this.quest = quest;
            this.level = level;
            this.inAppSurveyPurchased = inAppSurveyPurchased;
        }

        /// <summary>
        /// appButton gets no text here, because RefreshAsync sets it to a loading, unavailable or
        /// price label once product data is known.
        /// </summary>
        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            closeButton = new XBarButtonItem { Title = Strings.AlertButtonLabelClose };
            NavigationItem.RightBarButtonItem = closeButton;
            headingLabel = this.CreateView<Label>(view =>
            {
                view.Text = Strings.SurveyIntroControllerHeadingLabel;
                view.Font = BrandFont.MuliBold(24);
                view.TextColour = BrandColour.TitleText;
                view.MaximumLines = 0;
                view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Center;
            });
            appTitleLabel = this.CreateView<Label>(view =>
            {
                view.Text = Strings.SurveyIntroControllerAppTitleLabel;
                view.Font = BrandFont.MuliBold(18);
                view.TextColour = BrandColour.TitleText;
                view.MaximumLines = 0;
                view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Center;
            });
            appExplanationLabel = this.CreateView<Label>(view =>
            {
                view.Text = Strings.SurveyIntroControllerAppExplanationLabel;
                view.Font = BrandFont.MuliRegular(16);
                view.TextColour = BrandColour.NormalText;
                view.MaximumLines = 0;
                view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Center;
            });
            appButton = this.CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.MaximumLines = 0;
            });
            appLoadingIndicator = this.CreateView<XSpinner>(view =>
            {
                view.Colour = BrandColour.Orange1;
            });
            websiteTitleLabel = this.CreateView<Label>(view =>
            {
                view.Text = Strings.SurveyIntroControllerWebsiteTitleLabel;
                view.Font = BrandFont.MuliBold(18);
                view.TextColour = BrandColour.TitleText;
                view.MaximumLines = 0;
                view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Center;
            });
            websiteExplanationLabel = this.CreateView<Label>(view =>
            {
                view.Text = Strings.SurveyIntroControllerWebsiteExplanationLabel;
                view.Font = BrandFont.MuliRegular(16);
                view.TextColour = BrandColour.NormalText;
                view.MaximumLines = 0;
                view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Center;
            });
            websiteButton = this.CreateView<BigButton>(view =>
            {
                view.Text = Strings.SurveyIntroControllerWebsiteButton;
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.MaximumLines = 0;
            });
        }

        public override void OnAfterViewLoadedShared()
        {
            base.OnAfterViewLoadedShared();
            // Each handler added here is removed in OnViewUnloadedShared, and the two lists must
            // stay matched: an event left subscribed keeps a reference to this controller and
            // would run handlers against an unloaded screen.
            this.closeButton.Actioned += this.CloseButtonOnActioned;
            this.appButton.Actioned += this.AppButtonOnActioned;
            this.websiteButton.Actioned += this.WebsiteButtonOnActioned;
            this.IAPManager.PurchaseInProgress += this.IAPManagerOnPurchaseInProgress;
            this.IAPManager.PurchaseSuccessful += this.IAPManagerOnPurchaseSuccessful;
            this.IAPManager.PurchaseFailed += this.IAPManagerOnPurchaseFailed;
            this.IAPManager.PurchaseCancelled += this.IAPManagerOnPurchaseCancelled;
            this.IAPManager.TransactionFailed += this.IAPManagerOnTransactionFailed;
            // RefreshAsync is started without being awaited, so the load hook returns while the
            // product fetch runs.
            RefreshAsync();
        }

        public override void OnViewUnloadedShared()
        {
            base.OnViewUnloadedShared();
            this.closeButton.Actioned -= this.CloseButtonOnActioned;
            this.appButton.Actioned -= this.AppButtonOnActioned;
            this.websiteButton.Actioned -= this.WebsiteButtonOnActioned;
            this.IAPManager.PurchaseInProgress -= this.IAPManagerOnPurchaseInProgress;
            this.IAPManager.PurchaseSuccessful -= this.IAPManagerOnPurchaseSuccessful;
            this.IAPManager.PurchaseFailed -= this.IAPManagerOnPurchaseFailed;
            this.IAPManager.PurchaseCancelled -= this.IAPManagerOnPurchaseCancelled;
            this.IAPManager.TransactionFailed -= this.IAPManagerOnTransactionFailed;
        }

        /// <summary>
        /// Updates the purchase button from the store's product list, and the button stays disabled
        /// until a matching product with a price is found.
        /// </summary>
        private async Task RefreshAsync()
        {
            this.appButton.Text = Strings.SurveyIntroControllerAppButtonLoading;
            this.appButton.Enabled = false;
            this.appLoadingIndicator.Start();
            // Starting from an empty array means a failed fetch falls through to the unavailable
            // case below instead of leaving products null.
            IIAPManager.Product[] products = new IIAPManager.Product[0];
            try
            {
                products = await this.IAPManager.GetAvailableProducts();                
            }
            catch (Exception ex)
            {
                // The error is only logged; no product is found, so the user sees the unavailable
                // label.
                this.Log.Error("Failed to fetch IAP product data.", ex);
            }
            this.appLoadingIndicator.Stop();
            // This identifier must match the one passed to Purchase in AppButtonOnActioned, or the
            // shown price and the purchased product can differ.
            IIAPManager.Product? appProduct = products.FirstOrDefault(p =>
                p.Identifier == "au.com.pelnetix.consumable.via_survey");
            // Example: if the fetch throws or returns products without this identifier, the button
            // shows the unavailable text and stays disabled.
            if (appProduct == null)
            {
                this.appButton.Text = Strings.SurveyIntroControllerAppButtonUnavailable;
                this.appButton.Enabled = false;
            }
            else
            {
                // The product's Price is substituted into the localized button format string, and
                // only then does the button become tappable.
                this.appButton.Text = string.Format(Strings.SurveyIntroControllerAppButton, appProduct.Price);
                this.appButton.Enabled = true;
            }
        }

        #endregion
        #region Local functions

        /// <summary>
        /// A helper method which simply tracks standard analytics related to beginning this mission
        /// </summary>
        private void TrackAnalytics()
        {
            // Track analytics (Mixpanel)
            Mixpanel.Instance.Track("Quest Level Mission Started", new {
                OS = App.Instance.OperatingSystemName,
                DistinctId = Mixpanel.Instance.DistinctId,
                QuestId = this.quest.ID,
                QuestTitle = this.quest.Title,
                LevelId = this.level.ID,
                LevelTitle = this.level.Title,
                MissionId = this.level.Steps[2].ID
            });
        }

        /// <summary>
        /// A helper method which notifies the parent that the in-app survey has been purchased
        /// </summary>
        private void OpenInAppSurvey()
        {
            // The callback comes from the constructor and is invoked without a null check, so
            // callers must always supply one.
            this.inAppSurveyPurchased(this);
        }
        #endregion
        #region Event handlers

        /// <summary>
        /// The spinner is only ever stopped here, when the store reports that the purchase is no
        /// longer in progress; AppButtonOnActioned starts it.
        /// </summary>
        private void IAPManagerOnPurchaseInProgress(object? sender, IIAPManager.PurchaseProgressEventArgs e)
        {
            Async.DoOnMain(() =>
            {
                if (!e.IsInProgress)
                {
                    this.appLoadingIndicator.Stop();
                }
            });
        }

        /// <summary>
        /// Like every IAP handler here, the view work is passed to Async.DoOnMain instead of
        /// running directly in the event handler.
        /// </summary>
        private void IAPManagerOnPurchaseSuccessful(object? sender, IIAPManager.PurchaseEventArgs e)
        {
            // Show the in-app survey
            Async.DoOnMain(() =>
            {
                this.appLoadingIndicator.Stop();
                // The spinner is stopped before the callback runs, so it is already halted if the
                // caller dismisses or replaces this screen.
                this.OpenInAppSurvey();
            });
        }

        /// <summary>
        /// A failed purchase, a cancellation and a transaction failure are all handled the same
        /// way: the spinner stops and the app button keeps its price label.
        /// </summary>
        private void IAPManagerOnPurchaseFailed(object? sender, Exception e)
        {
            Async.DoOnMain(() => { this.appLoadingIndicator.Stop(); });
        }

        private void IAPManagerOnPurchaseCancelled(object? sender, EventArgs e)
        {
            Async.DoOnMain(() => { this.appLoadingIndicator.Stop(); });
        }

        private void IAPManagerOnTransactionFailed(object? sender, Exception e)
        {
            Async.DoOnMain(() => { this.appLoadingIndicator.Stop(); });
        }

        /// <summary>
        /// Closing simply dismisses this controller; no purchase or analytics event is recorded.
        /// </summary>
        private void CloseButtonOnActioned(object? sender, EventArgs e)
        {
            this.DismissController(true, null);
        }

        private void AppButtonOnActioned(object? sender, EventArgs e)
        {
            // The spinner starts before the purchase request and is stopped by whichever purchase
            // event arrives next.
            this.appLoadingIndicator.Start();
            this.IAPManager.Purchase("au.com.pelnetix.consumable.via_survey", null);
        }
        private void WebsiteButtonOnActioned(object? sender, EventArgs e)
        {
            // The page opens outside the app, and the event tracked afterwards needs level.Steps
            // to hold at least three entries, since the third step's ID is sent as the mission.
            App.Instance.OpenExternalUrl("https://www.viacharacter.org/account/register");
            // Track analytics (Mixpanel)
            this.TrackAnalytics();
        }

        #endregion
    }
}
