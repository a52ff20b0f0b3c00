/*
 * Builds an Android screen listing the user's badges under a title and subtitle, with a "What are
 * these?" text button between the subtitle and the list. OnViewLoadedShared creates the
 * cross-platform views and attaches a BadgesDetailBinder to the collection. OnViewLoadedNative
 * then places those views in a ConstraintLayout inside a NestedScrollView, so CreateViews must run
 * first. Each time OnViewAppearedShared runs, it logs a screen view and, if a target position was
 * passed to the constructor, scrolls there after a short delay. The button looks up a content page
 * by id and presents it in a new navigation controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;
using Newtonsoft.Json;
using Debug = System.Diagnostics.Debug;
using AndroidX.RecyclerView.Widget;

namespace Pelnetix.Controllers
{
    public partial class BadgesController
    {
        private ConstraintLayout layout;
        private NestedScrollView scrollView;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
            AddSubviewsNative();
            ConfigureConstraintsNative();
        }

        private void AddSubviewsNative()
        {
            layout = new ConstraintLayout(Activity);
            layout.Id = Android.Views.View.GenerateViewId();
            scrollView = new NestedScrollView(Activity);
            scrollView.Id = Android.Views.View.GenerateViewId();
            
            // The order of views added here does not set their position on screen; the constraints
            // below do that.
            layout.AddViews(title.AsNative(), subtitle.AsNative(), whatAreTheseButton.AsNative(), badgesCollectionView.AsNative());
            scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            View.AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            
            // Child clipping is turned off at all three levels, so badge items can draw past the
            // collection's and the scroll view's bounds.
            badgesCollectionView.AsNative<XCollectionView>().SetClipChildren(false);
            layout.SetClipChildren(false);
            scrollView.SetClipChildren(false);
        }

        /// <summary>
        /// Builds a vertical chain: title, subtitle, button, then the collection, which is pinned
        /// to the layout's bottom so the content sets the scrollable height. Each view's top is
        /// joined to the bottom of the view above it with a Padding2 gap.
        /// </summary>
        private void ConfigureConstraintsNative()
        {
            var constraints = new ConstraintSet();
            constraints.Connect(title.AsNative().Id, (int) ConstraintSet.Top, layout.Id, (int) ConstraintSet.Top,
                Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int) ConstraintSet.Right, layout.Id, (int) ConstraintSet.Right,
                Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left,
                Constants.Padding2);
            constraints.ConstrainHeight(title.AsNative().Id, ViewGroup.LayoutParams.WrapContent);
            
            constraints.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Top, title.AsNative().Id,
                (int) ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Right, layout.Id, (int) ConstraintSet.Right,
                Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left,
                Constants.Padding2);
            constraints.ConstrainHeight(subtitle.AsNative().Id, ViewGroup.LayoutParams.WrapContent);
            
            constraints.Connect(whatAreTheseButton.AsNative().Id, (int) ConstraintSet.Top, subtitle.AsNative().Id,
                (int) ConstraintSet.Bottom, Constants.Padding2);
            // The button is pinned only on the left and has no right constraint, so it keeps its
            // text width and sits left-aligned instead of stretching across.
            constraints.Connect(whatAreTheseButton.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left,
                Constants.Padding2);
            constraints.ConstrainHeight(whatAreTheseButton.AsNative().Id, ViewGroup.LayoutParams.WrapContent);
                
            constraints.Connect(badgesCollectionView.AsNative().Id, (int) ConstraintSet.Top, whatAreTheseButton.AsNative().Id,
                (int) ConstraintSet.Bottom, Constants.Padding2);
            // The collection spans the full width with no side margin, unlike the text views above
            // it.
            constraints.Connect(badgesCollectionView.AsNative().Id, (int) ConstraintSet.Right, layout.Id, (int) ConstraintSet.Right);
            constraints.Connect(badgesCollectionView.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left);
            constraints.Connect(badgesCollectionView.AsNative().Id, (int) ConstraintSet.Bottom, layout.Id, (int) ConstraintSet.Bottom);
            constraints.ConstrainHeight(badgesCollectionView.AsNative().Id, ViewGroup.LayoutParams.WrapContent);

            constraints.ApplyTo(layout);
        }

        private void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }
    }

    public partial class BadgesController : ViewController
    {
        private ILabel title;
        private ILabel subtitle;
        private ITextButton whatAreTheseButton;
        private ICollectionView badgesCollectionView;
        private ICollectionViewLayout badgesCollectionLayout;
        private BadgesDetailBinder badgesBinder;
        /// <summary>
        /// When set, the position's Row is passed to SmoothScrollTo as a vertical offset in the
        /// scroll view. For example, a Row of 400 scrolls the content down by 400 units; null means
        /// no scroll.
        /// </summary>
        private Position? scrollsToPosition;

        public BadgesController(Position? scrollsToPosition = null) : base()
        {
            this.scrollsToPosition = scrollsToPosition;
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            CreateViews();
        }
        
        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            // The screen view is logged under the fixed name "Badges".
            AnalyticsHelper.LogScreenView("Badges");

            // Scrolling is delayed by 0.25 seconds so the wrap-content table has been laid out; if
            // it ran straight away, the content might not yet be tall enough to reach the offset.
            if (scrollsToPosition != null)
                Async.DoAfter(0.25, () => scrollView.SmoothScrollTo(0, scrollsToPosition.Value.Row));
        }

        private void CreateViews()
        {
            View.BackgroundColour = BrandColour.Blank;
            title = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliBold(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "My badges";
            });
            subtitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(16);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "These are the badges you earned by completing mini quests.";
            });
            whatAreTheseButton = this.CreateView<ITextButton>(label =>
            {
                label.Font = BrandFont.MuliRegular(16);
                // Normal and highlighted colours match, and the border and backgrounds are
                // transparent, so the button looks like a plain link whether or not it is pressed.
                label.TextColour = BrandColour.Orange1;
                label.Actioned += WhatAreTheseActioned;
                label.BorderColour = Colour.Transparent;
                label.BackgroundColour = Colour.Transparent;
                label.HighlightedBackgroundColour = Colour.Transparent;
                label.HighlightedTextColour = BrandColour.Orange1;
                // The text is drawn underlined in brand orange; the second colour is the same
                // orange at half opacity, cast to an Android colour.
                label.SetUnderlinedAttributedButtonText("What are these?", BrandColour.Orange1,
                    (Android.Graphics.Color) BrandColour.Orange1.WithAlpha(0.5));
            });
            
            badgesCollectionLayout = new VerticalTableLayout(null)
            {
                InteritemSpacing = 12,
                LineSpacing = 12
            };
            badgesCollectionView = this.CreateView<XCollectionView>(cv =>
            {
                cv.BackgroundColour = Colour.Transparent;
                cv.Layout = badgesCollectionLayout;
                cv.WrapContent = true;
            });
            
            // The user's badges are copied into a new list, so the binder works on the badges as
            // they were when the view loaded.
            var badges = new List<Badge>(App.UserData.Badges);
            badgesBinder = new BadgesDetailBinder(badges);
            badgesBinder.ResetSelections();
            // Any row action reloads the whole collection, so the binder's changed state is
            // redrawn.
            badgesBinder.RowActioned += (_, _) => badgesCollectionView.Reload();
            badgesCollectionView.Adapter = new XCollectionViewAdapter(badgesBinder);
        }

        /// <summary>
        /// Looks up the page with id "104" among the app's pages. If no page matches, the tap does
        /// nothing. If one matches, it is wrapped in a new NavigationController and presented from
        /// this controller's navigation controller, so it gets its own navigation stack.
        /// </summary>
        private void WhatAreTheseActioned(object sender, EventArgs e)
        {
            var page = AppData.Pages.FirstOrDefault(p => p.Id == "104");
            if (page != null)
            {
                var nav = new NavigationController(new PageDetailController(page, true));
                NavigationController.PresentController(nav);
            }
        }
    }
}
