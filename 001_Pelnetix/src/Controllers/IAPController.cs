/*
 * Builds and runs the in-app purchase screen, which offers pay-as-you-go unlocks for a level or a
 * mini quest and monthly or annual subscriptions. OnViewLoadedShared creates the views,
 * OnViewLoadedNative lays them out in a vertical stack inside a scroll view, and
 * OnAfterViewLoadedShared wires the button and IAPManager events before the first Refresh. Refresh
 * fetches the product list and shows only the panels that apply to the products returned, the
 * subscriber state and the quest or level passed in. Purchase results arrive through IAPManager
 * events and are shown as alerts on the main thread. The shouldInvokeSuccessfulPurchase flag is
 * what lets Dismiss call the PurchaseSuccessful callback on the way out.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Pelnetix.Models;
using Pelnetix.Services;
using Pelnetix.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Controllers
{
	public class IAPController : ViewController
	{
		/// <summary>
		/// The new modifier hides an inherited member of the same name; this field holds the native
		/// scroll container that wraps contentStack.
		/// </summary>
		private new ScrollView scrollView;
		private LinearLayout contentStack;
		private XLabel termsConditionsLabel;

		/// <summary>
		/// Prefilled is used only when both a quest and a level were supplied; it makes the
		/// pay-as-you-go buttons buy that item directly instead of navigating to a tab.
		/// </summary>
		enum LevelSelectionModeType
		{
			None,
			Prefilled
		}

		readonly LevelSelectionModeType LevelSelectionMode;
		readonly Quest quest;
		readonly Level level;

		readonly bool isModal;

		XLabel titleLabel;

		XLabel paygTitle;
		XLabel paygDescription;
		IAPPanel purchaseLevelPanel;
		IAPPanel purchaseMiniQuestPanel;

		/// <summary>
		/// Both panels are allowed by default; the quest constructor turns exactly one of them off.
		/// </summary>
		readonly bool ShowsMiniQuestPurchasePanel = true;
		readonly bool ShowsLevelPurchasePanel = true;

		XLabel subscriberTitle;
		XLabel subscriberDescription;
		IAPPanel monthlySubscriptionPanel;
		IAPPanel annualSubscriptionPanel;

		XSpinner activityIndicator;
		XLabel loadingProductsErrorLabel;
		XLabel discountDisclaimerLabel;

		BigButton restoreButton;

		XTextButton helpLabel;
		/// <summary>
		/// Created at field initialisation so that OnViewLoadedShared can set its image and
		/// OnAfterViewLoadedShared can attach its handler.
		/// </summary>
		XBarButtonItem closeItem = new XBarButtonItem();

		/// <summary>
		/// Invoked only from Dismiss, and only once shouldInvokeSuccessfulPurchase is set;
		/// OnViewUnloadedShared clears it.
		/// </summary>
		public Action PurchaseSuccessful { get; set; }

		public IAPController(bool isModal = false)
		{
			LevelSelectionMode = LevelSelectionModeType.None;
			this.isModal = isModal;
		}

		public IAPController(Quest quest, Level level, bool isModal = false)
		{
			this.quest = quest;
			this.level = level;
			this.isModal = isModal;

			// A quest without a level, or a level without a quest, falls back to None, so the
			// purchase handlers do nothing and the panels navigate instead.
			LevelSelectionMode = (quest == null || level == null ? LevelSelectionModeType.None : LevelSelectionModeType.Prefilled);

			if (quest != null)
			{
				// A quest with exactly one level is sold as a mini quest, so only that panel
				// shows. For example, a quest with 3 levels shows the level panel and hides the
				// mini quest panel. This runs even when level is null.
				ShowsMiniQuestPurchasePanel = quest.Levels.Count() == 1;
				ShowsLevelPurchasePanel = !ShowsMiniQuestPurchasePanel;
			}
		}

		public override void OnViewLoadedNative()
		{
			base.OnViewLoadedNative();

			// Only the native containers and the terms label are built here. Every other view
			// added below is assigned in OnViewLoadedShared and must already exist when this runs.
			scrollView = new(Activity);
			contentStack = new(Activity);
			contentStack.Orientation = Orientation.Vertical;
			termsConditionsLabel = this.CreateView<XLabel>(view => {
				view.Font = BrandFont.MuliRegular(14f);
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Center;
				view.TextColour = BrandColour.Stone3;
			});
			string termsConditionsAction = "terms & conditions";
			// Pairs the single link phrase with its click action. The phrase must appear word for
			// word in the text passed to SetSpannableTextWithLink, or no span is made.
			Dictionary<string, ClickableSpanAction> termsConditionsLinks = new string[] { termsConditionsAction }
			   .Merge(new ClickableSpanAction(() =>
			   {
				   // On tap, the phrase is briefly drawn at half alpha before
				   // TermsConditionsLabelActioned opens the page.
				   termsConditionsLabel.AsNative<TextView>().HighlightSubstring(termsConditionsAction, termsConditionsLabel.TextColour, termsConditionsLabel.TextColour.WithAlpha(0.5), TermsConditionsLabelActioned);
			   }));
			termsConditionsLabel.SetSpannableTextWithLink("View Pelnetix's terms & conditions of use", BrandColour.Stone3, termsConditionsLinks);

			// The standard gap between sections is twice Padding2. Heading and description pairs
			// use a single Padding2 so that they stay grouped.
			int spacing = Constants.Padding2 * 2;
			// The Android layout constants are -1 for MATCH_PARENT and -2 for WRAP_CONTENT, so
			// panels fill the width while labels wrap their text.
			contentStack.AddView(titleLabel, -2, -2, layout => { });
			contentStack.AddView(paygTitle, -2, -2, layout => { layout.TopMargin = spacing; });
			contentStack.AddView(paygDescription, -2, -2, layout => { layout.TopMargin = Constants.Padding2; });
			contentStack.AddView(purchaseLevelPanel, -1, -2, layout => { layout.TopMargin = spacing; });
			contentStack.AddView(purchaseMiniQuestPanel, -1, -2, layout => { layout.TopMargin = spacing; });
			contentStack.AddView(subscriberTitle, -2, -2, layout => { layout.TopMargin = spacing; });
			contentStack.AddView(subscriberDescription, -2, -2, layout => { layout.TopMargin = Constants.Padding2; });
			contentStack.AddView(monthlySubscriptionPanel, -1, -2, layout => { layout.TopMargin = spacing; });
			contentStack.AddView(annualSubscriptionPanel, -1, -2, layout => { layout.TopMargin = spacing; });
			// The spinner gets a double gap and is centred, because it stands in for the panels
			// while products load.
			contentStack.AddView(activityIndicator, -2, -2, layout => { layout.TopMargin = spacing * 2; layout.Gravity = GravityFlags.CenterHorizontal; });
			contentStack.AddView(discountDisclaimerLabel, -1, -2, layout => { layout.TopMargin = spacing; });
			contentStack.AddView(loadingProductsErrorLabel, -1, -2, layout => { layout.TopMargin = spacing; });
			// The restore button has a fixed height of 58 dp converted to pixels, not a wrapped
			// height.
			contentStack.AddView(restoreButton, -1, 58.dp(), layout => { layout.TopMargin = spacing; });
			// The help text is limited to two lines, and the padding enlarges the bordered,
			// rounded tap area set up in OnViewLoadedShared.
			helpLabel.SetMaxLines(2);
			helpLabel.SetPaddingRelative(Constants.Padding2, Constants.Padding2, Constants.Padding2, Constants.Padding2);
			contentStack.AddView(helpLabel, -1, -2, layout => { layout.LeftMargin = Constants.Padding2; layout.TopMargin = spacing; layout.RightMargin = Constants.Padding2; layout.Gravity = GravityFlags.CenterHorizontal; });
			contentStack.AddView(termsConditionsLabel, -2, -2, layout => { layout.TopMargin = spacing; layout.Gravity = GravityFlags.CenterHorizontal; });

			// The margins go on the stack, not the scroll view, so the content is inset while the
			// scroll view still fills the whole screen.
			scrollView.AddView(contentStack, -1, -2, layout => { layout.SetMargins(Constants.Padding, Constants.Padding, Constants.Padding, Constants.Padding); });
			View.AddView(scrollView, -1, -1, layout => { });
		}

		public override void OnViewLoadedShared()
		{
			base.OnViewLoadedShared();

			closeItem.Image = Icon.Image("close", 25, Colour.White);

			// The close button is shown only when the screen was presented modally; otherwise
			// dismissal is left to the navigation stack.
			if (isModal)
				NavigationItem.RightBarButtonItem = closeItem;

			titleLabel = this.CreateView<XLabel>(view =>
			{
				view.Text = "Upgrade your way";
				view.Font = BrandFont.MuliBold(24f);
				view.TextColour = BrandColour.Stone1;
			});

			// The four IAPPanel instances differ only in Style and button text. Their headings,
			// prices and handlers are filled in by Refresh once products are known.
			purchaseLevelPanel = this.CreateView<IAPPanel>(view =>
			{
				view.Style = IAPPanel.StyleType.LevelStyle;
			});

			purchaseMiniQuestPanel = this.CreateView<IAPPanel>(view =>
			{
				view.Style = IAPPanel.StyleType.MiniQuestStyle;
			});

			monthlySubscriptionPanel = this.CreateView<IAPPanel>(view =>
			{
				view.PurchaseButton.Text = "SUBSCRIBE";
				view.Style = IAPPanel.StyleType.MonthlyStyle;
			});

			annualSubscriptionPanel = this.CreateView<IAPPanel>(view =>
			{
				view.PurchaseButton.Text = "SUBSCRIBE";
				view.Style = IAPPanel.StyleType.YearlyStyle;
			});

			activityIndicator = this.CreateView<XSpinner>(view =>
			{
				view.Colour = BrandColour.Blue1;
			});

			discountDisclaimerLabel = this.CreateView<XLabel>(view =>
			{
				view.Text = "*After the special pricing offer period has passed, regular prices will apply for future renewals.";
				view.Font = BrandFont.MuliMedium(15f);
				view.TextColour = BrandColour.NormalText;
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Center;
				// Hidden until Refresh finds a product with an introductory price.
				view.IsHidden = true;
			});

			loadingProductsErrorLabel = this.CreateView<XLabel>(view =>
			{
				view.Font = BrandFont.MuliRegular(15f);
				view.TextColour = BrandColour.FieldLabel;
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Center;
				// Its text is set only from the exception message when fetching products fails.
				view.IsHidden = true;
			});

			restoreButton = this.CreateView<BigButton>(view =>
			{
				view.Text = "Restore Purchases";
				view.Style = ButtonStyle.FilledOrangeWithShadow;
			});

			helpLabel = this.CreateView<XTextButton>(view =>
			{
				view.SetUnderlinedAttributedButtonText("Need help choosing the best option for you?", BrandColour.Orange1, BrandColour.Orange1.WithAlpha(.5));
				view.Font = BrandFont.MuliBold(14);
				view.TextColour = BrandColour.Orange1;
				view.BackgroundColour = Colour.Transparent;
				view.HighlightedBackgroundColour = Colour.Transparent;
				view.HighlightedTextColour = BrandColour.Orange1;
				view.BorderColour = BrandColour.Orange1;
				view.CornerRadius = 15f;
			});

			paygTitle = this.CreateView<XLabel>(view =>
			{

				view.Font = BrandFont.MuliExtraBold(36);
				view.TextColour = BrandColour.Pepper;
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.Text = "Pay as you go";
			});

			paygDescription = this.CreateView<XLabel>(view =>
			{

				view.Font = BrandFont.MuliBold(16);
				view.TextColour = BrandColour.Pepper;
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.Text = "Buy levels or mini quests as you need them";
			});

			// Its text is set in Refresh, because it depends on whether an introductory offer
			// exists.
			subscriberTitle = this.CreateView<XLabel>(view =>
			{
				view.Font = BrandFont.MuliExtraBold(36);
				view.TextColour = BrandColour.Sky2;
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
			});

			subscriberDescription = this.CreateView<XLabel>(view =>
			{

				view.Font = BrandFont.MuliBold(16);
				view.TextColour = BrandColour.Sky2;
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.Text = "Get access to all quests and levels for as long as you're subscribed";
			});
		}

		public override void OnAfterViewLoadedShared()
		{
			base.OnAfterViewLoadedShared();
			// Every handler added here has a matching removal in OnViewUnloadedShared; keep the
			// two lists in step when adding events.
			monthlySubscriptionPanel.PurchaseButton.Actioned += MonthlySubscriptionButtonOnActioned;
			annualSubscriptionPanel.PurchaseButton.Actioned += AnnualSubscriptionButtonOnActioned;
			restoreButton.Actioned += RestoreButtonOnActioned;
			helpLabel.Actioned += HelpLabelOnActioned;
			closeItem.Actioned += CloseItemOnActioned;

			// IAPManager raises these events for purchases started from this screen. The handlers
			// move work to the main thread before touching the UI.
			IAPManager.PurchaseSuccessful += IAPManager_PurchaseSuccessful;
			IAPManager.PurchaseFailed += IAPManager_PurchaseFailed;
			IAPManager.TransactionFailed += IAPManager_TransactionFailed;
			IAPManager.PurchaseInProgress += IAPManager_PurchaseInProgress;
			// This is an async void call, so it is fire-and-forget: loading continues after this
			// method returns, and the spinner covers the wait.
			Refresh();

		}

		/// <summary>
		/// Set only after a successful purchase, restore or retried refresh. Dismiss reads it to
		/// decide whether to run PurchaseSuccessful.
		/// </summary>
		bool shouldInvokeSuccessfulPurchase;
		public override void OnViewUnloadedShared()
		{
			base.OnViewUnloadedShared();
			monthlySubscriptionPanel.PurchaseButton.Actioned -= MonthlySubscriptionButtonOnActioned;
			annualSubscriptionPanel.PurchaseButton.Actioned -= AnnualSubscriptionButtonOnActioned;
			restoreButton.Actioned -= RestoreButtonOnActioned;
			helpLabel.Actioned -= HelpLabelOnActioned;
			closeItem.Actioned -= CloseItemOnActioned;

			IAPManager.PurchaseSuccessful -= IAPManager_PurchaseSuccessful;
			IAPManager.PurchaseFailed -= IAPManager_PurchaseFailed;
			IAPManager.TransactionFailed -= IAPManager_TransactionFailed;
			IAPManager.PurchaseInProgress -= IAPManager_PurchaseInProgress;
			// Dropping the callback ensures a later Dismiss cannot call into the presenter after
			// unload.
			PurchaseSuccessful = null;
		}

		public override void OnViewAppearingShared(bool animated)
		{
			base.OnViewAppearingShared(animated);

			// IndexOf gives -1 when quest is null or not in AppData.Quests. For example, the third
			// quest (index 2) with level 4 logs "Q3L4: Purchase".
			var questIndex = AppData.Quests.ToList().IndexOf(quest);
			var levelIndex = level?.Number;
			if (levelIndex != null)
			{
				AnalyticsHelper.LogScreenView($"Q{questIndex + 1}L{levelIndex}: Purchase");
			}
			else
			{
				AnalyticsHelper.LogScreenView($"Purchase");
			}
		}

		/// <summary>
		/// Resets the screen to a loading state, awaits the product list, then shows each panel
		/// that a returned product and the constructor flags allow. It runs again after every
		/// successful purchase or restore, so it must leave every view in a consistent state each
		/// time.
		/// </summary>
		async void Refresh()
		{
			purchaseLevelPanel.IsHidden = true;
			purchaseMiniQuestPanel.IsHidden = true;
			subscriberTitle.IsHidden = true;
			subscriberDescription.IsHidden = true;
			paygTitle.IsHidden = true;
			paygDescription.IsHidden = true;
			monthlySubscriptionPanel.IsHidden = true;
			annualSubscriptionPanel.IsHidden = true;
			activityIndicator.Start();
			// Hidden views are given Gone so that they take no space in the LinearLayout. This is
			// done here and again at the end of the method.
			purchaseLevelPanel.Visibility = purchaseLevelPanel.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			purchaseMiniQuestPanel.Visibility = purchaseMiniQuestPanel.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			monthlySubscriptionPanel.Visibility = monthlySubscriptionPanel.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			annualSubscriptionPanel.Visibility = annualSubscriptionPanel.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			activityIndicator.Visibility = activityIndicator.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			loadingProductsErrorLabel.Visibility = loadingProductsErrorLabel.IsHidden ? ViewStates.Gone : ViewStates.Visible;

			subscriberTitle.Text = "Become a subscriber";

			// Starts empty so that a failed fetch still reaches the loop below, which then shows
			// nothing but the error label.
			IIAPManager.Product[] products = new IIAPManager.Product[] { };

			try
			{
				products = await IAPManager.GetAvailableProducts();
				loadingProductsErrorLabel.IsHidden = true;
			}
			catch (Exception e)
			{
				// The exception message is shown to the user as is, below the hidden panels.
				Log.Error("Failed to fetch IAP product data.", e);
				loadingProductsErrorLabel.Text = e.Message;
				loadingProductsErrorLabel.IsHidden = false;
			}

			// True when at least one product has a non-blank introductory price. With an empty
			// array, All returns true, so the offer is false.
			bool limitedTimeSubscriberOffer = !products.All(p => string.IsNullOrWhiteSpace(p.IntroductoryPrice)) ? true : false;
			subscriberTitle.Text = limitedTimeSubscriberOffer ? "Subscribe special offer: Over 70% off" : "Become a subscriber";
			discountDisclaimerLabel.IsHidden = !limitedTimeSubscriberOffer;

			// Products whose GetItem has no value are ignored. Panels with no matching product
			// stay hidden from the reset above.
			foreach (var product in products.Where(p => p.GetItem().HasValue))
			{
				var item = product.GetItem().Value;
				switch (item)
				{
					case IIAPManager.Product.Item.LevelUnlock:
						// The quest constructor may have excluded this panel, so the product is
						// skipped and the panel kept hidden.
						if (!ShowsLevelPurchasePanel)
						{
							purchaseLevelPanel.IsHidden = true;
							break;
						}
						switch (LevelSelectionMode)
						{
							case LevelSelectionModeType.None:
								// Removing one handler and adding the other swaps the button
								// between navigating and buying on each Refresh.
								purchaseLevelPanel.PurchaseButton.Actioned -= PurchaseLevelButtonOnActioned;
								purchaseLevelPanel.PurchaseButton.Actioned += GoToSkillsQuestActioned;
								purchaseLevelPanel.HeadingLabel.Text = product.Title;
								purchaseLevelPanel.PriceLabel.Text = product.Price;
								purchaseLevelPanel.PurchaseButton.Text = "GO TO SKILLS QUEST";
								purchaseLevelPanel.IsHidden = false;
								paygTitle.IsHidden = false;
								paygDescription.IsHidden = false;
								break;


							case LevelSelectionModeType.Prefilled:
								purchaseLevelPanel.PurchaseButton.Actioned += PurchaseLevelButtonOnActioned;
								purchaseLevelPanel.PurchaseButton.Actioned -= GoToSkillsQuestActioned;
								purchaseLevelPanel.HeadingLabel.Text = product.Title;
								purchaseLevelPanel.PriceLabel.Text = product.Price;
								// Prefilled guarantees that level is not null, so its title can be
								// shown on the button.
								purchaseLevelPanel.PurchaseButton.Text = "BUY\n'" + level.Title + "'";
								purchaseLevelPanel.IsHidden = false;
								paygTitle.IsHidden = false;
								paygDescription.IsHidden = false;
								break;
						}
						break;

					case IIAPManager.Product.Item.MiniQuestUnlock:
						if (!ShowsMiniQuestPurchasePanel)
						{
							purchaseMiniQuestPanel.IsHidden = true;
							break;
						}
						switch (LevelSelectionMode)
						{
							case LevelSelectionModeType.None:
								purchaseMiniQuestPanel.PurchaseButton.Actioned -= PurchaseMiniQuestButtonOnActioned;
								purchaseMiniQuestPanel.PurchaseButton.Actioned += GoToMiniQuestsActioned;
								purchaseMiniQuestPanel.HeadingLabel.Text = product.Title;
								purchaseMiniQuestPanel.PriceLabel.Text = product.Price;
								purchaseMiniQuestPanel.PurchaseButton.Text = "GO TO MINI QUESTS";
								purchaseMiniQuestPanel.IsHidden = false;
								paygTitle.IsHidden = false;
								paygDescription.IsHidden = false;
								break;

							case LevelSelectionModeType.Prefilled:
								purchaseMiniQuestPanel.PurchaseButton.Actioned += PurchaseMiniQuestButtonOnActioned;
								purchaseMiniQuestPanel.PurchaseButton.Actioned -= GoToMiniQuestsActioned;
								purchaseMiniQuestPanel.HeadingLabel.Text = product.Title;
								purchaseMiniQuestPanel.PriceLabel.Text = product.Price;
								// Prefilled guarantees that quest is not null.
								purchaseMiniQuestPanel.PurchaseButton.Text = "BUY\n'" + quest.Title + "'";
								purchaseMiniQuestPanel.IsHidden = false;
								paygTitle.IsHidden = false;
								paygDescription.IsHidden = false;
								break;
						}
						break;
					case IIAPManager.Product.Item.MonthlySub:
						monthlySubscriptionPanel.HeadingLabel.Text = product.Title;

						// An existing subscriber sees their current subscription in place of the
						// price, and the buy button is hidden.
						if (App.UserData.Subscriber)
						{
							monthlySubscriptionPanel.PriceLabel.Text = "You already have a " + App.UserData.Subscribtion + " subscription";
							monthlySubscriptionPanel.SetPurchaseButtonHidden(true);
						}
						else
						{
							monthlySubscriptionPanel.PriceLabel.Text = product.Price;
							monthlySubscriptionPanel.SetPurchaseButtonHidden(false);

							// The regular price is struck through and the introductory price shown
							// beside it, only when this product itself has one.
							if (limitedTimeSubscriberOffer && !string.IsNullOrWhiteSpace(product.IntroductoryPrice))
							{
								monthlySubscriptionPanel.PriceLabel.ApplyStrikethrough();
								monthlySubscriptionPanel.SpecialOfferPriceLabel.Text = product.IntroductoryPrice;
								monthlySubscriptionPanel.SpecialOfferDurationLabel.Text = "each month for your first 12 months*";
								monthlySubscriptionPanel.SetSpecialOfferHidden(false);
							}
							else
							{
								// Clearing the text matters because Refresh runs repeatedly and an
								// earlier pass may have filled these labels.
								monthlySubscriptionPanel.SpecialOfferPriceLabel.Text = null;
								monthlySubscriptionPanel.SpecialOfferDurationLabel.Text = null;
								monthlySubscriptionPanel.SetSpecialOfferHidden(true);
							}
						}

						monthlySubscriptionPanel.IsHidden = false;
						// The subscriber heading shows whenever either subscription panel does;
						// since this panel was just shown, this evaluates to false.
						subscriberDescription.IsHidden = monthlySubscriptionPanel.IsHidden && annualSubscriptionPanel.IsHidden;
						subscriberTitle.IsHidden = monthlySubscriptionPanel.IsHidden && annualSubscriptionPanel.IsHidden;
						break;

					case IIAPManager.Product.Item.AnnualSub:
						annualSubscriptionPanel.HeadingLabel.Text = product.Title;

						if (App.UserData.Subscriber)
						{
							annualSubscriptionPanel.PriceLabel.Text = "You already have a " + App.UserData.Subscribtion + " subscription";
							annualSubscriptionPanel.SetPurchaseButtonHidden(true);
						}
						else
						{
							annualSubscriptionPanel.PriceLabel.Text = product.Price;
							annualSubscriptionPanel.SetPurchaseButtonHidden(false);

							if (limitedTimeSubscriberOffer && !string.IsNullOrWhiteSpace(product.IntroductoryPrice))
							{
								annualSubscriptionPanel.PriceLabel.ApplyStrikethrough();
								annualSubscriptionPanel.SpecialOfferPriceLabel.Text = product.IntroductoryPrice;
								annualSubscriptionPanel.SpecialOfferDurationLabel.Text = "for your first year*";
								annualSubscriptionPanel.SetSpecialOfferHidden(false);
							}
							else
							{
								annualSubscriptionPanel.SpecialOfferPriceLabel.Text = null;
								annualSubscriptionPanel.SpecialOfferDurationLabel.Text = null;
								annualSubscriptionPanel.SetSpecialOfferHidden(true);
							}
						}

						annualSubscriptionPanel.IsHidden = false;
						subscriberDescription.IsHidden = monthlySubscriptionPanel.IsHidden && annualSubscriptionPanel.IsHidden;
						subscriberTitle.IsHidden = monthlySubscriptionPanel.IsHidden && annualSubscriptionPanel.IsHidden;
						break;
				}
			}

			// The loop has decided IsHidden for every view, so the spinner stops and each view's
			// Visibility is brought into line with it.
			activityIndicator.Stop();
			purchaseLevelPanel.Visibility = purchaseLevelPanel.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			purchaseMiniQuestPanel.Visibility = purchaseMiniQuestPanel.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			monthlySubscriptionPanel.Visibility = monthlySubscriptionPanel.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			annualSubscriptionPanel.Visibility = annualSubscriptionPanel.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			activityIndicator.Visibility = activityIndicator.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			discountDisclaimerLabel.Visibility = discountDisclaimerLabel.IsHidden ? ViewStates.Gone : ViewStates.Visible;
			loadingProductsErrorLabel.Visibility = loadingProductsErrorLabel.IsHidden ? ViewStates.Gone : ViewStates.Visible;
		}

		/// <summary>
		/// Does nothing in None mode, where Refresh attaches GoToSkillsQuestActioned to this button
		/// instead.
		/// </summary>
		void PurchaseLevelButtonOnActioned(object sender, EventArgs e)
		{
			switch (LevelSelectionMode)
			{
				case LevelSelectionModeType.None:
					break;
				case LevelSelectionModeType.Prefilled:
					// The level ID goes with the level-unlock product so that the purchase can be
					// applied to that level.
					IAPManager.Purchase("au.com.pelnetix.consumable.level_unlock", level.ID);
					break;
			}
		}

		void PurchaseMiniQuestButtonOnActioned(object sender, EventArgs e)
		{
			switch (LevelSelectionMode)
			{
				case LevelSelectionModeType.None:
					break;

				case LevelSelectionModeType.Prefilled:
					// The quest ID goes with the mini quest unlock product; mini quests are whole
					// single-level quests.
					IAPManager.Purchase("au.com.pelnetix.consumable.miniquest_unlock", quest.ID);
					break;
			}
		}

		void GoToSkillsQuestActioned(object sender, EventArgs e)
		{
			// Tab index 1 is selected only after the dismiss animation completes, through the
			// completion callback.
			NavigationController.DismissController(true, () =>
			FlowManager.Shared.SwitchToTabBarChildController(1));
		}

		void GoToMiniQuestsActioned(object sender, EventArgs e)
		{
			// Same as above, but for tab index 2.
			NavigationController.DismissController(true, () =>
			FlowManager.Shared.SwitchToTabBarChildController(2));
		}

		void MonthlySubscriptionButtonOnActioned(object sender, EventArgs e)
		{
			// Subscriptions pass no item ID, because they are not tied to one level or quest.
			IAPManager.Purchase("au.com.pelnetix.subscription.monthly", null);
		}

		void AnnualSubscriptionButtonOnActioned(object sender, EventArgs e)
		{
			IAPManager.Purchase("au.com.pelnetix.subscription.annual", null);
		}

		void RestoreButtonOnActioned(object sender, EventArgs e)
		{
			// The outcome arrives through the PurchaseSuccessful event with IsRestore set, or
			// through a failure event.
			IAPManager.RestorePurchases();
		}

		void HelpLabelOnActioned(object sender, EventArgs e)
		{
			// Looks up a content page by its ID. If no page has that ID, the tap does nothing.
			var page = AppData.Pages.FirstOrDefault(p => p.Id == "17");
			if (page != null)
			{
				var pageController = new PageDetailController(page, true);
				var navigationController = new NavigationController(pageController);
				NavigationController.PresentController(navigationController, true);
			}
		}

		void TermsConditionsLabelActioned()
		{
			// Same lookup as the help link, with a different page ID.
			var page = AppData.Pages.FirstOrDefault(p => p.Id == "6");
			if (page != null)
			{
				var pageController = new PageDetailController(page, true);
				var navigationController = new NavigationController(pageController);
				NavigationController.PresentController(navigationController, true);
			}
		}

		void CloseItemOnActioned(object sender, EventArgs e)
		{
			this.DismissController(true);
		}

		/// <summary>
		/// Shows an in-progress alert, then asks IAPManager to refresh the account. On success it
		/// shows an OK alert and runs completion. On failure, Retry calls this method again with
		/// the same completion, so completion runs at most once, after the first refresh that
		/// succeeds.
		/// </summary>
		async void RetryRefreshingAccountStatus(Action completion)
		{
			new Alert { Title = "Refreshing Account and Quests", Mode = AlertMode.InProgress }.Open(this);
			if (await IAPManager.RefreshAccountStatus())
			{
				new Alert
				{
					Title = "Refresh Succeeded",
					Message = "All done! Everything is now ready. We hope you enjoy using Pelnetix!",
					PrimaryButton = new Alert.Button { Label = Strings.AlertButtonLabelOK, Handler = () => { if (isModal) Dismiss(true); } }
				}.Open(this);

				// completion runs after the alert opens but before the user can tap OK, so the
				// flag it sets is seen by Dismiss.
				completion.Invoke();
			}
			else
			{
				new Alert
				{
					Title = "Transaction Succeeded but Unable To Refresh Account From Server",
					Message = "The transaction was successful but we were unable to refresh your Pelnetix account and quest data from the server. Please try again.",
					PrimaryButton = new Alert.Button { Label = "Retry", Handler = () => { RetryRefreshingAccountStatus(completion); } },
					SecondaryButtons = new Alert.Button[] { "Later" }
				}.Open(this);
			}
		}

		/// <summary>
		/// A purchase that succeeded but whose account refresh failed goes through the retry flow.
		/// A restore gets its own alert. Anything else gets an alert chosen by product ID. Each
		/// path calls Refresh and sets shouldInvokeSuccessfulPurchase, except a plain purchase when
		/// no callback is attached.
		/// </summary>
		void IAPManager_PurchaseSuccessful(object sender, IIAPManager.PurchaseEventArgs e)
		{
			Async.DoOnMain(() =>
			{
				// The store transaction is already complete here; only the account data is stale,
				// so the panels and the callback wait for a successful retry.
				if (!e.DidRefreshSucceed)
				{
					RetryRefreshingAccountStatus(() =>
					{
						Refresh();

						Log.Debug("About to call the PurchaseSuccessful action after refresh succeeded.");
						shouldInvokeSuccessfulPurchase = true;
					});
				}
				else if (e.IsRestore)
				{
					// In modal mode, the OK button goes through Dismiss so that the flag set below
					// can trigger the callback.
					new Alert
					{
						Title = Strings.IAPRestoreSuccessfulAlertTitle,
						Message = Strings.IAPRestoreSuccessfulAlertMessage,
						PrimaryButton = new Alert.Button { Label = Strings.AlertButtonLabelOK, Handler = () => { if (isModal) Dismiss(true); } },
						Mode = AlertMode.Success
					}.Open(this);

					Refresh();

					Log.Debug("About to call the PurchaseSuccessful action after restore succeeded.");
					shouldInvokeSuccessfulPurchase = true;
				}
				else
				{
					// An unknown product ID leaves both strings empty and still opens the success
					// alert.
					string alertTitle = "";
					string alertMessage = "";

					switch (e.ProductID)
					{
						case "au.com.pelnetix.consumable.level_unlock":
							alertTitle = Strings.IAPLevelPurchaseSuccessfulAlertTitle;
							alertMessage = Strings.IAPLevelPurchaseSuccessfulAlertMessage;
							break;

						case "au.com.pelnetix.consumable.miniquest_unlock":
							alertTitle = Strings.IAPMiniQuestPurchaseSuccessfulAlertTitle;
							alertMessage = Strings.IAPMiniQuestPurchaseSuccessfulAlertMessage;
							break;

						case "au.com.pelnetix.subscription.monthly":
						case "au.com.pelnetix.subscription.annual":
							alertTitle = Strings.IAPSubscriptionPurchaseSuccessfulAlertTitle;
							alertMessage = Strings.IAPSubscriptionPurchaseSuccessfulAlertMessage;
							break;

					}

					// Refresh runs before the alert so that the panels are updated, for example to
					// show the subscriber text, by the time the user returns to them.
					Refresh();
					if (PurchaseSuccessful != null)
					{
						Log.Debug("About to call the PurchaseSuccessful action after purchase succeeded.");
						shouldInvokeSuccessfulPurchase = true;
					}
					else
					{
						Log.Debug("PurchaseSuccessful action null (after purchase succeeded).");
					}
					new Alert
					{
						Title = alertTitle,
						Message = alertMessage,
						PrimaryButton = new Alert.Button { Label = Strings.AlertButtonLabelOK, Handler = () => { if (isModal) Dismiss(true); } },
						Mode = AlertMode.Success
					}.Open(this);
				}
			});
		}

		void IAPManager_PurchaseFailed(object sender, Exception e)
		{
			// The failure message comes directly from the exception. The screen stays open, so the
			// user can try again.
			Async.DoOnMain(() => new Alert { Title = Strings.IAPTransactionFailedAlertTitle, Message = e.Message, PrimaryButton = Strings.AlertButtonLabelOK, Mode = AlertMode.Error }.Open(this));
		}

		void IAPManager_TransactionFailed(object sender, Exception e)
		{
			// Handled the same way as PurchaseFailed; only the event raised differs.
			Async.DoOnMain(() => new Alert { Title = Strings.IAPTransactionFailedAlertTitle, Message = e.Message, PrimaryButton = Strings.AlertButtonLabelOK, Mode = AlertMode.Error }.Open(this));
		}

		/// <summary>
		/// The alert opened while in progress is closed through the static Alert.Close when the
		/// same event reports progress has ended.
		/// </summary>
		void IAPManager_PurchaseInProgress(object sender, IIAPManager.PurchaseProgressEventArgs e)
		{
			Async.DoOnMain(() =>
			{
				if (e.IsInProgress)
					new Alert { Title = e.Status, Mode = AlertMode.InProgress }.Open(this);
				else
					Alert.Close();
			});
		}

		/// <summary>
		/// Runs the callback before dismissing, and only when a success path set the flag, so
		/// closing without buying never calls it.
		/// </summary>
		void Dismiss(bool animated)
		{
			if (shouldInvokeSuccessfulPurchase)
				PurchaseSuccessful?.Invoke();

			this.DismissController(animated);
		}


	}
}
