/*
 * Shows the user's top five and bottom five strengths on one review screen, with a TOP/BOTTOM tab
 * bar that switches which five a shared collection view lists. The views are built in SetupViews
 * when the view loads. AddSubviews then places them in a ConstraintLayout inside the scroll view,
 * and ConfigureConstraintsNative stacks them vertically. The two button handlers either pop this
 * screen or push the reflections step, passing on the same strength IDs and mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
    public class SelfAwarenessStrengthsReviewController : SkillsQuestStepBaseController
    {
        private ConstraintLayout layout;
        /// <summary>
        /// Whether the flow has an extra step. It raises the step count from 2 to 3 and shifts this
        /// screen from step 1 to step 2.
        /// </summary>
        private bool existingResultsMode;

        /// <summary>
        /// The full ordered list of strength IDs. It is kept so it can be handed on unchanged to
        /// the next controller.
        /// </summary>
        private List<string> strengthsIds;
        private List<Strength> topStrengths;
        private List<Strength> bottomStrengths;

        private XLabel reviewDescription;
        private ILabel progressBarTitle;
        private ProgressBar progressBar;
        private ILabel reviewTitle;
        private MaterialTabBar reviewTabBar;
        private ICollectionView strengthsReviewCollectionView;
        private ICollectionViewLayout strengthsReviewCollectionLayout;
        private StrengthsReviewBinder strengthsReviewBinder;
        private BigButton nextButton;
        private BigButton backButton;

        public override StepType StepType => StepType.Mission;
        
        /// <summary>
        /// The progress title and bar both divide by this, so it must stay at least the value
        /// passed to UpdateProgressBar.
        /// </summary>
        private int totalSteps => existingResultsMode ? 3 : 2;

        public SelfAwarenessStrengthsReviewController(List<string> strengthsIds, bool existingResultsMode, Step step, Colour colour) : base(step, colour)
        {
            this.strengthsIds = strengthsIds;
            // The first five IDs become the top strengths, mapped to AppData entries in the same
            // order. An ID with no matching entry becomes a null element rather than being
            // dropped.
            topStrengths = strengthsIds.Take(5).Select(s => AppData.Strengths.FirstOrDefault(str => str.ID == s)).ToList();
            // The last five IDs become the bottom strengths. With fewer than ten IDs the two lists
            // overlap: for example, seven IDs give top = IDs 1–5 and bottom = IDs 3–7.
            bottomStrengths = strengthsIds.TakeLast(5).Select(s => AppData.Strengths.FirstOrDefault(str => str.ID == s)).ToList();

            this.existingResultsMode = existingResultsMode;
        }

        public override void AddSubviews()
        {
            base.AddSubviews();

            // A fresh ID is generated so the ConstraintSet connections below can refer to this
            // layout as the parent.
            layout = new ConstraintLayout(Activity);
            layout.Id = View.GenerateViewId();

            // Every view here is created in SetupViews, so SetupViews must already have run or
            // these calls hit null fields. The order of the views here does not decide their
            // on-screen position; the constraints do.
            layout.AddViews(progressBarTitle.AsNative(),
                progressBar,
                reviewTitle.AsNative(),
                reviewTabBar.AsNative(),
                strengthsReviewCollectionView.AsNative(),
                reviewDescription.AsNative(),
                backButton, nextButton);

            // In Android layout params, -1 is match-parent width and -2 is wrap-content height, so
            // the scroll view can scroll when the content is taller than the screen.
            scrollView.AddView(layout, -1, -2);
        }

        public override void ConfigureConstraintsNative()
        {
            base.ConfigureConstraintsNative();

            var set = new ConstraintSet();

            var parent = layout;

            // Each view's top is tied to the bottom of the view above. The resulting vertical
            // order is: progress title, progress bar, review title, description, tab bar, list,
            // Next, Back.
            set.Connect(progressBarTitle.AsNative().Id, (int) ConstraintSet.Top, parent.Id, (int) ConstraintSet.Top, Constants.Padding);
            set.Connect(progressBarTitle.AsNative().Id, (int) ConstraintSet.Start, parent.Id, (int) ConstraintSet.Start, Constants.Padding);
            set.Connect(progressBarTitle.AsNative().Id, (int) ConstraintSet.End, parent.Id, (int) ConstraintSet.End, Constants.Padding);
            set.ConstrainHeight(progressBarTitle.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(progressBar.Id, (int) ConstraintSet.Top, progressBarTitle.AsNative().Id, (int) ConstraintSet.Bottom, 5.dp());
            set.Connect(progressBar.Id, (int) ConstraintSet.Start, parent.Id, (int) ConstraintSet.Start, Constants.Padding);
            set.Connect(progressBar.Id, (int) ConstraintSet.End, parent.Id, (int) ConstraintSet.End, Constants.Padding);
            set.ConstrainHeight(progressBar.Id, 6.dp());

            set.Connect(reviewTitle.AsNative().Id, (int) ConstraintSet.Top, progressBar.Id, (int) ConstraintSet.Bottom, Constants.Padding);
            set.Connect(reviewTitle.AsNative().Id, (int) ConstraintSet.Start, parent.Id, (int) ConstraintSet.Start, Constants.Padding);
            set.Connect(reviewTitle.AsNative().Id, (int) ConstraintSet.End, parent.Id, (int) ConstraintSet.End, Constants.Padding);
            set.ConstrainHeight(reviewTitle.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(reviewDescription.AsNative().Id, (int) ConstraintSet.Top, reviewTitle.AsNative().Id, (int) ConstraintSet.Bottom, Constants.Padding);
            set.Connect(reviewDescription.AsNative().Id, (int) ConstraintSet.Start, parent.Id, (int) ConstraintSet.Start, Constants.Padding);
            set.Connect(reviewDescription.AsNative().Id, (int) ConstraintSet.End, parent.Id, (int) ConstraintSet.End, Constants.Padding);
            set.ConstrainHeight(reviewDescription.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(reviewTabBar.AsNative().Id, (int) ConstraintSet.Top,
                reviewDescription.AsNative().Id, (int) ConstraintSet.Bottom, Constants.Padding);
            // The tab bar and the list connect to the parent edges with no margin, so they span
            // the full width. The other views are inset by Constants.Padding.
            set.Connect(reviewTabBar.AsNative().Id, (int) ConstraintSet.Start, parent.Id, (int) ConstraintSet.Start);
            set.Connect(reviewTabBar.AsNative().Id, (int) ConstraintSet.End, parent.Id, (int) ConstraintSet.End);
            set.ConstrainHeight(reviewTabBar.AsNative().Id, 48.dp());

            set.Connect(strengthsReviewCollectionView.AsNative().Id, (int) ConstraintSet.Top, reviewTabBar.AsNative().Id, (int) ConstraintSet.Bottom, Constants.Padding);
            set.Connect(strengthsReviewCollectionView.AsNative().Id, (int) ConstraintSet.Start, parent.Id, (int) ConstraintSet.Start);
            set.Connect(strengthsReviewCollectionView.AsNative().Id, (int) ConstraintSet.End, parent.Id, (int) ConstraintSet.End);
            // Wrap-content height lets the list grow to show all its rows; the outer scroll view
            // handles any overflow.
            set.ConstrainHeight(strengthsReviewCollectionView.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(nextButton.AsNative().Id, (int) ConstraintSet.Top, strengthsReviewCollectionView.AsNative().Id, (int) ConstraintSet.Bottom, Constants.Padding);
            set.Connect(nextButton.AsNative().Id, (int) ConstraintSet.Start, parent.Id, (int) ConstraintSet.Start, Constants.Padding);
            set.Connect(nextButton.AsNative().Id, (int) ConstraintSet.End, parent.Id, (int) ConstraintSet.End, Constants.Padding);
            set.ConstrainHeight(nextButton.AsNative().Id, 58.dp());
            
            set.Connect(backButton.AsNative().Id, (int) ConstraintSet.Top, nextButton.AsNative().Id, (int) ConstraintSet.Bottom, 10.dp());
            set.Connect(backButton.AsNative().Id, (int) ConstraintSet.Start, parent.Id, (int) ConstraintSet.Start, Constants.Padding);
            set.Connect(backButton.AsNative().Id, (int) ConstraintSet.End, parent.Id, (int) ConstraintSet.End, Constants.Padding);
            // Only the Back button is pinned to the parent's bottom. This closes the vertical
            // chain so the wrap-content layout measures to the full stack.
            set.Connect(backButton.AsNative().Id, (int) ConstraintSet.Bottom, parent.Id, (int) ConstraintSet.Bottom, Constants.Padding);
            set.ConstrainHeight(backButton.AsNative().Id, 58.dp());

            set.ApplyTo(layout);
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            SetupViews();
        }
        
        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            // This runs on every appearance, including a return from the next screen, so the
            // screen view can be logged more than once per visit.
            AnalyticsHelper.LogScreenView("SA - strengths overview");
        }
        
        private void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }

        private void SetupViews()
        {
            progressBarTitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliSemiBold(12);
                view.MaximumLines = 1;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone2;
            });

            progressBar = this.CreateView<ProgressBar>(pb =>
            {
                pb.BackgroundColour = BrandColour.Sky5;
                pb.BarBackgroundColour = BrandColour.Electric;
            });
            
            reviewTitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliExtraBold(20);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Stone1;
                view.Text = "Review your super powers";
            });

            reviewDescription = this.CreateView<XLabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(16);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Stone2;
                view.Text = "Now let’s focus on your top 5 and bottom 5 strengths in more detail. Do you think they describe you well? Are there any surprises?";
            });

            strengthsReviewCollectionLayout = new VerticalTableLayout(null);
            strengthsReviewCollectionView = this.CreateView<XCollectionView>(cv =>
            {
                cv.BackgroundColour = Colour.Transparent;
                cv.Layout = strengthsReviewCollectionLayout;
                cv.WrapContent = true;
            });

            // The binder starts with the top strengths, matching the TOP tab at index 0, so the
            // first display needs no tab change.
            strengthsReviewBinder = new StrengthsReviewBinder(topStrengths);
            strengthsReviewBinder.RowActioned += (sender, e) =>
            {
                // Any row action reloads the whole collection rather than a single row.
                strengthsReviewCollectionView.Reload();
            };
            strengthsReviewCollectionView.Adapter = new XCollectionViewAdapter(strengthsReviewBinder);

            reviewTabBar = this.CreateView<MaterialTabBar>((MaterialTabBar view) =>
            {
                view.Items = new[] { "TOP", "BOTTOM" };
                view.SelectedItemTintColour = BrandColour.Orange1;
                view.UnSelectedItemTintColour = BrandColour.Stone3;
                view.TintColour = BrandColour.Orange1;
                view.BottomLineColour = BrandColour.Stone3;

                view.SegmentChanged += this.SegmentChanged;
            });

            nextButton = this.CreateView<BigButton>(view =>
            {
                view.Text = "NEXT";
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += this.NextActioned;
            });
            
            backButton = this.CreateView<BigButton>(view =>
            {
                view.Text = "Back";
                view.Style = ButtonStyle.FilledWhite;
                view.Actioned += this.BackActioned;
            });

            // With existing results this screen is step 2 of 3; otherwise it is step 1 of 2.
            UpdateProgressBar(existingResultsMode ? 2 : 1);
        }

        private void SegmentChanged(object sender, TabBarItemSelectedEventArgs e)
        {
            // Sort out views
            SwitchToMode(e.Index == 0 ? StrengthType.Top : StrengthType.Bottom);
        }

        private void SwitchToMode(StrengthType mode)
        {
            switch (mode)
            {
                case StrengthType.Top:
                    // The binder's list reference is swapped rather than copied, so later changes
                    // to topStrengths or bottomStrengths show through the binder.
                    strengthsReviewBinder.strengths = topStrengths;
                    break;
                case StrengthType.Bottom:
                    strengthsReviewBinder.strengths = bottomStrengths;
                    break;
            }

            // The collection view gets an array snapshot of the list the binder now holds. This
            // keeps the view's items and the binder's rows the same.
            var toAdd = strengthsReviewBinder.strengths.ToArray();

            strengthsReviewCollectionView.Update(toAdd, () =>
            {
            }, true);
        }
        
        private void BackActioned(object sender, EventArgs e)
        {
            // The null-conditional call skips the pop when there is no navigation controller.
            NavigationController?.PopController(true);
        }

        private void NextActioned(object sender, EventArgs e)
        {
            // The next step receives the full ID list and the same mode, so its step numbering
            // follows from the same flag.
            var nextController = new SelfAwarenessReflectionsController(strengthsIds, existingResultsMode, step, themeColour);
            NavigationController.PushController(nextController, true);
        }

        private void UpdateProgressBar(int toStep)
        {
            // Progress is a fraction between 0 and 1. For example, toStep 2 with totalSteps 3
            // gives about 0.667, and toStep 1 with totalSteps 2 gives 0.5. The float cast stops
            // integer division from truncating the result to 0.
            progressBar.Progress = (float) toStep / totalSteps;
            progressBarTitle.Text = $"STEP {toStep} OUT OF {totalSteps}";
        }
    }
}
