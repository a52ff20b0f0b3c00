/*
 * Builds the Android "Redeem" screen: a scrollable page with a title, a description, a "How it
 * works" link, a list of offer cards and a tappable terms line. The shared load step creates the
 * cross-platform views, and the native load step wraps them in a ConstraintLayout inside a
 * NestedScrollView and positions them with one ConstraintSet. The native steps read fields the
 * shared steps assign, so the views must exist before AddSubviewsNative runs. After loading, a
 * binder fills the list from AppData.Offers. Tapping a card opens an email draft to that offer's
 * address, and the links open content pages looked up by id.
 */
using System;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using System.Linq;
using Android.Content;
using Newtonsoft.Json;
using droid = Android.Views;

namespace Pelnetix.Controllers
{
    public class RedeemController : ViewController
    {
        #region Views

        /// <summary>
        /// Root of the positioned content; its generated id is the parent anchor for every
        /// constraint below.
        /// </summary>
        private ConstraintLayout layout;
        /// <summary>
        /// Sole child added to the controller's View, so the whole content column scrolls as one
        /// unit.
        /// </summary>
        private NestedScrollView scrollView;

        /// <summary>
        /// A tappable text which brings the user to the terms and conditions page.
        /// </summary>
        private ILabel termsCondsLabel;
        
        private ILabel title;
        private ILabel subtitle;
        
        /// <summary>
        /// A tappable text which brings the user to the HowItWorksPage.
        /// </summary>
        private ITextButton howItWorksButton;
        
        /// <summary>
        /// Where the cards for the Redeem screen are placed. 
        /// </summary>
        private ICollectionView redeemCollectionView;

        private ICollectionViewLayout redeemCollectionLayout;

        #endregion
        
        /// <summary>
        /// Created in OnAfterViewLoadedShared; OnViewUnloadedShared assumes it is set when it
        /// detaches the RedeemActioned handler.
        /// </summary>
        private RedeemBinder redeemBinder;

        #region Life Cycle
        
        /// <summary>
        /// Called when the view has been loaded on the device
        /// </summary>
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
        
            // Adding the views must come before ConfigureConstraintsNative, because a
            // ConstraintSet only applies to views that are already children of the layout.
            AddSubviewsNative();
        
            ConfigureConstraintsNative();
        }

        /// <summary>
        /// Initialises any UI properties to be set after the view has loaded.
        /// </summary>
        private void SetupViewsNative()
        {
            // Created here rather than in CreateViews so the label exists before
            // SetAttributedConditionsStringNative attaches its spannable text.
            termsCondsLabel = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(14);
                // Zero is passed as the line limit so the terms text can wrap onto several lines.
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Stone3;
            });
            SetAttributedConditionsStringNative("View Pelnetix's terms & conditions of use", new[] {"terms & conditions"});
        }
        
        /// <summary>
        /// Adds all sub views to this view controller's main view
        /// </summary>
        private void AddSubviewsNative()
        {
            layout = new ConstraintLayout(Activity);
            // A generated id is needed because ConstraintSet links views by id, not by reference.
            layout.Id = droid.View.GenerateViewId();

            scrollView = new NestedScrollView(Activity);
            scrollView.Id = droid.View.GenerateViewId();
            // Expects CreateViews and SetupViewsNative to have assigned all five fields already;
            // this order also sets the order of children in the layout.
            droid.View[] platformViews =
            {
                title.AsNative(), subtitle.AsNative(), howItWorksButton.AsNative(), redeemCollectionView.AsNative(),
                termsCondsLabel.AsNative()
            };
            layout.AddViews(platformViews);
            scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            View.AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // Clipping is turned off on the collection, the layout and the scroll view so content
            // can draw past each parent's bounds without being cut at any of the three levels.
            redeemCollectionView.AsNative<XCollectionView>().SetClipChildren(false);
            layout.SetClipChildren(false);
            scrollView.SetClipChildren(false);
        }

        /// <summary>
        /// Initialises all constraints to position this view controller's sub views.
        /// </summary>
        private void ConfigureConstraintsNative()
        {
            ConstraintSet constraintSet = new ConstraintSet();
            // Title sits at the top, stretched between both sides with Padding2 margins; later
            // views chain downward from it.
            constraintSet.Connect(title.AsNative().Id, (int) ConstraintSet.Top, layout.Id,
                (int) ConstraintSet.Top, Constants.Padding2);
            constraintSet.Connect(title.AsNative().Id, (int) ConstraintSet.Right, layout.Id,
                (int) ConstraintSet.Right, Constants.Padding2);
            constraintSet.Connect(title.AsNative().Id, (int) ConstraintSet.Left, layout.Id,
                (int) ConstraintSet.Left, Constants.Padding2);
            constraintSet.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Top, title.AsNative().Id,
                (int) ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Right, layout.Id,
                (int) ConstraintSet.Right, Constants.Padding2);
            constraintSet.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Left, layout.Id,
                (int) ConstraintSet.Left, Constants.Padding2);
            constraintSet.ConstrainHeight(subtitle.AsNative().Id, ConstraintSet.WrapContent);
            
            // Only the left edge is constrained, so the button keeps its wrapped width and stays
            // at the left instead of stretching.
            constraintSet.Connect(howItWorksButton.AsNative().Id, (int) ConstraintSet.Top, subtitle.AsNative().Id,
                (int) ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.Connect(howItWorksButton.AsNative().Id, (int) ConstraintSet.Left, layout.Id,
                (int) ConstraintSet.Left, Constants.Padding2);
            constraintSet.ConstrainHeight(howItWorksButton.AsNative().Id, ConstraintSet.WrapContent);

            // The collection uses the smaller Padding gap and no side margins, so the cards span
            // the full layout width.
            constraintSet.Connect(redeemCollectionView.AsNative().Id, (int) ConstraintSet.Top,
                howItWorksButton.AsNative().Id, (int) ConstraintSet.Bottom, Constants.Padding);
            constraintSet.Connect(redeemCollectionView.AsNative().Id, (int) ConstraintSet.Right, layout.Id,
                (int) ConstraintSet.Right);
            constraintSet.Connect(redeemCollectionView.AsNative().Id, (int) ConstraintSet.Left, layout.Id,
                (int) ConstraintSet.Left);
            constraintSet.ConstrainHeight(redeemCollectionView.AsNative().Id, ConstraintSet.WrapContent);
            
            constraintSet.Connect(termsCondsLabel.AsNative().Id, (int) ConstraintSet.Top,
                redeemCollectionView.AsNative().Id, (int) ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.Connect(termsCondsLabel.AsNative().Id, (int) ConstraintSet.Right, layout.Id,
                (int) ConstraintSet.Right, Constants.Padding2);
            constraintSet.Connect(termsCondsLabel.AsNative().Id, (int) ConstraintSet.Left, layout.Id,
                (int) ConstraintSet.Left, Constants.Padding2);
            // Binding the last view to the layout's bottom closes the vertical chain, so the
            // column is held from both its top and its bottom.
            constraintSet.Connect(termsCondsLabel.AsNative().Id, (int) ConstraintSet.Bottom, layout.Id,
                (int) ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.ConstrainHeight(termsCondsLabel.AsNative().Id, ConstraintSet.WrapContent);

            // All connections take effect only here; changes to the set after this call are not
            // applied.
            constraintSet.ApplyTo(layout);
        }

        /// <summary>
        /// Sets attributed string action on given label and highlights given links if any
        /// </summary>
        /// <param name="text">Label title text</param>
        /// <param name="links">Link texts</param>
        private void SetAttributedConditionsStringNative(string text, string[] links)
        {
            // One action is built for the one link text passed in; the action and the link are
            // paired when they are merged.
            ClickableSpanAction[] spanActions =
            {
                // Terms & Conditions
                new ClickableSpanAction(() => {
                    string tac = "terms & conditions";
                    // When tapped, the "terms & conditions" substring is redrawn with the label's
                    // colour at half alpha before the page callback runs.
                    void HighlightCallback() {
                        termsCondsLabel
                            .AsNative<Android.Widget.TextView>()
                            .HighlightSubstring(
                                tac, termsCondsLabel.TextColour, termsCondsLabel.TextColour.WithAlpha(0.5), () => {
                                    // If no page has id "6" the tap does nothing and no error is
                                    // shown.
                                    var page = AppData.Pages.FirstOrDefault(p => p.Id == "6");
                                    if (page != null)
                                    {
                                        var pageController = new PageDetailController(page, true);
                                        var navCont = new NavigationController(pageController);
                                        // The page is shown inside its own navigation controller
                                        // rather than pushed onto this screen's stack.
                                        NavigationController.PresentController(navCont, true);
                                    }
                                });
                    }
                    HighlightCallback();
                }),
            };
            // Merge receives the link texts and the actions together, and the combined result is
            // given to SetSpannableTextWithLink with Stone3 as the colour of the plain text.
            var mergedActions = links.Merge(spanActions);
            termsCondsLabel
                .AsNative<Android.Widget.TextView>()
                .SetSpannableTextWithLink(text, BrandColour.Stone3, mergedActions);
        }

        private void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }

        #endregion
        
        public RedeemController() {
        }

        #region Life Cycle

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            
            // SetupViewsNative runs first so termsCondsLabel and its links are ready, then
            // CreateViews creates the remaining views.
            SetupViewsNative();
            CreateViews();
        }
        
        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            // Logged on every appearance, not just the first load, so coming back to this screen
            // counts again.
            AnalyticsHelper.LogScreenView("Redeem");
        }

        #endregion

        /// <summary>
        /// Initialises all of this view controller's views
        /// </summary>
        private void CreateViews()
        {
            // Sets the controller's root background to Blank; the transparent collection lets this
            // colour show through.
            this.View.BackgroundColour = BrandColour.Blank;
            
            title = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliBold(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text =
                    $"Book a coaching session"
                ;
            });
            subtitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(16);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text =
                    $"In addition to the learning and support through the Pelnetix app, we also offer personal one-on-one coaching outside the app to assist with your human skills development.\n\n" +
                    $"Sessions can be via voice, video or text - based chat - whatever suits you.";
            });
            
            howItWorksButton = this.CreateView<ITextButton>(label =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone3;
                label.Actioned += this.HowItWorksActioned;
                label.BorderColour = Colour.Transparent;
                label.BackgroundColour = Colour.Transparent;
                label.HighlightedBackgroundColour = Colour.Transparent;
                label.HighlightedTextColour = BrandColour.Stone2;
                label.SetUnderlinedAttributedButtonText(
                    "How it works", BrandColour.Stone3, BrandColour.Stone3.WithAlpha(0.5));
            });

            // The list scrolls vertically with 12 units between items and between lines; the
            // section inset is 16 on two sides and 0 on the other two.
            redeemCollectionLayout = new VerticalTableLayout(null)
            {
                InteritemSpacing = 12, LineSpacing = 12, SectionInset = new EdgeInsets(16, 0, 16, 0)
            };
            redeemCollectionView = this.CreateView<XCollectionView>(cv =>
            {
                cv.BackgroundColour = Colour.Transparent;
                cv.Layout = redeemCollectionLayout;
                // With WrapContent set, the collection takes the height of its items, which
                // matches its WrapContent height constraint so the outer scroll view does all the
                // scrolling.
                cv.WrapContent = true;
            });
        }

        public override void OnAfterViewLoadedShared()
        {
            base.OnAfterViewLoadedShared();

            // The binder gets a copy of the offers list taken at this moment; later changes to
            // AppData.Offers do not reach it.
            redeemBinder = new(AppData.Offers.ToList());
            redeemBinder.RowActioned += (sender, e) =>
            {
                var args = e as CollectionViewItemEventArgs;
                // The row index is looked up in a fresh list from AppData.Offers, so it only
                // matches the card tapped while that collection keeps the same order and count as
                // when the binder was built.
                var offer = AppData.Offers.ToList()[args.Position.Row];
                // Prefills the email body with the user's name and email followed by empty fields
                // (day/time, format, message) for the user to complete.
                string message = $"Your name: {App.UserData.User.Username}\n" +
                                 $"Your email: {App.UserData.User.Email}\n" +
                                 $"Preferred day/s: and time/s:\n" +
                                 $"Preferred format(chat / phone / video chat):\n" +
                                 $"Message(optional):\n";
                // The offer's email is used as the recipient and its title as the subject.
                App.Instance.OpenEmailComposer(offer.Email, offer.Title, message);
            };
            redeemBinder.RedeemActioned += RedeemBinderOnRedeemActioned;
            redeemCollectionView.Adapter = new XCollectionViewAdapter(redeemBinder);
        }

        public override void OnViewUnloadedShared()
        {
            base.OnViewUnloadedShared();
            // Only RedeemActioned is detached here; the RowActioned lambda stays attached to the
            // binder.
            redeemBinder.RedeemActioned -= RedeemBinderOnRedeemActioned;
        }

        private void RedeemBinderOnRedeemActioned(object sender, Position e)
        {
        }

        private void HowItWorksActioned(object sender, EventArgs e)
        {
            // Works like the terms link but looks up page id "3", and does nothing when that page
            // is not present.
            var page = AppData.Pages.FirstOrDefault(p => p.Id == "3");
            if (page != null)
            {
                var pageController = new PageDetailController(page, true);
                var navCont = new NavigationController(pageController);
                NavigationController.PresentController(navCont, true);
            }
        }
    }
}
