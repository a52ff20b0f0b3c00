/*
 * Builds a screen that shows the user's points, a leaderboard summary and a list of points history
 * entries that can be expanded or collapsed. When the view loads, it creates the cross-platform
 * views first. It then wraps them in a native ConstraintLayout inside a NestedScrollView, chains
 * them from top to bottom with a ConstraintSet, and fills the history list. The steps must run in
 * that order, because the constraints and the history fill use the layout and historyStack fields
 * that AddSubviewsNative creates. The history list is rebuilt from scratch on each Show More or
 * Show Less tap, listing either all entries or at most eight.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Views.ViewGroup.LayoutParams;

namespace Pelnetix.Controllers
{
    public class PointsBalanceController : ViewController
    {
        private ConstraintLayout layout;
        private NestedScrollView scrollView;
        private LinearLayout historyStack;
        private ILabel title;
        private UserPointsView pointsView;

        private ILabel historyTitle;

        private ITextButton showMoreButton;
        
        public PointsBalanceController()
        {

        }
        
        /// <summary>
        /// The shared views must exist before AddSubviewsNative calls AsNative on them. The native
        /// containers must exist before constraints are applied or rows are added to historyStack.
        /// </summary>
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            CreateViewsShared();

            AddSubviewsNative();

            ConfigureConstraintsNative();
            
            // Passing false caps the first display at eight entries, which matches shouldShowMore
            // starting as true and the button reading "Show More".
            PopulateHistoryStack(false);
        }

        private void CreateViewsShared()
        {
            View.BackgroundColour = BrandColour.Blank;

            title = this.CreateView<ILabel>(
                view =>
                {
                    view.Font = BrandFont.MuliBold(24);
		            view.MaximumLines = 0;
                    view.HorizontalGravity = HorizontalGravity.Start;
                    view.TextColour = BrandColour.FieldTextDark;
                    view.Text = "Your points balance";
                });

            pointsView = this.CreateView<UserPointsView>(
                view =>
                {
                    view.MonthlyPoints = $"{App.UserData.Leaderboard.Points}";
                    view.TotalPoints = $"{App.UserData.Points}";
                    view.UpperTitles = App.UserData.Leaderboard.Message;
                    view.TellMeMore += () =>
                    {
                        // If no page with this id is found, the tap does nothing.
                        if (AppData.Pages.FirstOrDefault(p => p.Id == "91") is Page page)
                        {
                            var pageDetail = new NavigationController(new PageDetailController(page, true));
                            NavigationController.PresentController(pageDetail, true, null);
                        }
                    };

                    // A leaderboard position of 1 means the user is the leader, so the lower title
                    // reads "YOU!!" instead of the leader's name.
                    var isUser = App.UserData.Leaderboard.Pos == 1;
                    view.LowerTitle = isUser ? "YOU!!" : $"{App.UserData.Leaderboard.Leader}";

                    // The animation depends on both the user's percentile and whether they lead,
                    // and it plays with an empty completion callback.
                    var animationName = App.UserData.Leaderboard.Percentile.AnimationNameForPercentile(isUser);

                    view.PlayAnimation(animationName, true, () => { });
                    // Fireworks play only while this flag is false. Setting it straight afterwards
                    // stops later loads of this screen from playing them again.
                    if (Settings.DidPlayInitialSound == false) {
                        view.PlayFireworks();
                        Settings.DidPlayInitialSound = true;
                    }
                });

            historyTitle = this.CreateView<ILabel>(
                view =>
                {
                    view.Font = BrandFont.MuliBold(24);
                    view.MaximumLines = 0;
                    view.HorizontalGravity = HorizontalGravity.Start;
                    view.TextColour = BrandColour.FieldTextDark;
                    view.Text = "History";
                });

            showMoreButton = this.CreateView<ITextButton>(
                label =>
                {
                    label.Font = BrandFont.MuliRegular(16);
                    label.BorderColour = Colour.Transparent;
                    label.BackgroundColour = Colour.Transparent;
                    label.HighlightedBackgroundColour = Colour.Transparent;
                    label.HighlightedTextColour = BrandColour.Stone3.WithAlpha(0.5);
                    label.TextColour = BrandColour.Stone3;
                    label.SetUnderlinedAttributedButtonText("Show More", label.TextColour, label.TextColour.WithAlpha(0.5));
                    // Example: shouldShowMore starts true, so the first tap lists every entry,
                    // flips the flag to false and relabels the button "Show Less". The next tap
                    // lists at most eight entries, flips the flag back to true and shows "Show
                    // More". The button stays visible even when there are fewer than eight
                    // entries.
                    label.Actioned += (s, e) =>
                    {
                        PopulateHistoryStack(shouldShowMore);
                        shouldShowMore = !shouldShowMore;
                        label.SetUnderlinedAttributedButtonText(shouldShowMore ? "Show More" : "Show Less", label.TextColour,
                            label.TextColour.WithAlpha(0.5));
                    };
                });
        }

        private void AddSubviewsNative()
        {
            layout = new ConstraintLayout(Activity);
            // Generated ids are required because ConstraintSet refers to views only by id. The
            // history stack and the shared views' native views are looked up the same way.
            layout.Id = Android.Views.View.GenerateViewId();

            scrollView = new NestedScrollView(Activity);
            scrollView.Id = Android.Views.View.GenerateViewId();

            historyStack = new LinearLayout(Activity);
            historyStack.Id = Android.Views.View.GenerateViewId();
            historyStack.Orientation = Orientation.Vertical;
            layout.AddViews(
                title.AsNative(),
                pointsView.AsNative(),
                historyTitle.AsNative(),
                historyStack,
                showMoreButton.AsNative());
            
            // Putting the whole constraint layout inside the scroll view makes the heading, points
            // view and history scroll together as one page.
            scrollView.AddView(layout, MatchParent, MatchParent);
            View.AddView(scrollView, MatchParent, MatchParent);
            
            // Turning off clipping on both containers lets child views draw beyond their own
            // bounds.
            layout.SetClipChildren(false);
            scrollView.SetClipChildren(false);
        }

        private void ConfigureConstraintsNative()
        {
            var constraints = new ConstraintSet();
            // The title is pinned to the top, left and right with Padding2. Each later view hangs
            // below the one before it with Padding, which forms one vertical chain.
            constraints.Connect(title.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            constraints.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);
            
            constraints.Connect(pointsView.AsNative().Id, (int)ConstraintSet.Top, title.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(pointsView.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            constraints.Connect(pointsView.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            constraints.ConstrainHeight(pointsView.AsNative().Id, ConstraintSet.WrapContent);
            
            constraints.Connect(historyTitle.AsNative().Id, (int)ConstraintSet.Top, pointsView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(historyTitle.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            constraints.Connect(historyTitle.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            constraints.ConstrainHeight(historyTitle.AsNative().Id, ConstraintSet.WrapContent);

            // The history stack's height wraps its rows, so it grows or shrinks each time
            // PopulateHistoryStack swaps the entries.
            constraints.Connect(historyStack.Id, (int)ConstraintSet.Top, historyTitle.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(historyStack.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            constraints.Connect(historyStack.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            constraints.ConstrainHeight(historyStack.Id, ConstraintSet.WrapContent);
            
            constraints.Connect(showMoreButton.AsNative().Id, (int)ConstraintSet.Top, historyStack.Id, (int)ConstraintSet.Bottom, Constants.PaddingHalfed);
            constraints.Connect(showMoreButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            // Tying the button's bottom to the layout's bottom closes the vertical chain and
            // leaves PaddingDoubled below it. The button has only a left constraint and a wrapped
            // width, so it sits left-aligned.
            constraints.Connect(showMoreButton.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.PaddingDoubled);
            constraints.ConstrainHeight(showMoreButton.AsNative().Id, ConstraintSet.WrapContent);
            constraints.ConstrainWidth(showMoreButton.AsNative().Id, ConstraintSet.WrapContent);
            
            // ApplyTo has to run after AddViews, because the ConstraintSet can only lay out views
            // that are already children of the layout.
            constraints.ApplyTo(layout);
        }

        /// <summary>
        /// This holds the showAll argument that the next button tap will pass. It is true while the
        /// list is collapsed.
        /// </summary>
        private bool shouldShowMore = true;

        private void PopulateHistoryStack(bool showAll)
        {
            var history = App.UserData.PointsHistory;
            var views = new List<PointsHistoryView>();
            // Example: with 20 history entries, showAll false gives 8 rows and true gives 20. With
            // 5 entries, either value gives 5 rows.
            for (var i = 0; i < (showAll ? history.Length : history.Length < 8 ? history.Length : 8); i++)
            {
                var item = new PointsHistoryView(history[i]);
                views.Add(item);
            }

            PopulateHistoryStackNative(views);
        }

        private void PopulateHistoryStackNative(List<PointsHistoryView> views)
        {
            // Clearing the stack first stops repeated toggles from stacking duplicate rows on top
            // of earlier ones.
            historyStack.RemoveAllViews();
            foreach (var view in views)
            {
                // Each row fills the stack's width, wraps its own height and keeps a bottom margin
                // of Padding, so rows are spaced evenly.
                historyStack.AddView(view, MatchParent, WrapContent, (LinearLayout.LayoutParams layout) =>
                {
                    layout.BottomMargin = Constants.Padding;
                });
            }
        }
    }
}
