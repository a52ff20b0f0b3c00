/*
 * Builds the Learning step view: an HTML intro label, one ArticleView for each module of the step
 * and a "Complete" button, stacked in a ConstraintLayout inside the inherited container, plus a
 * CompletionView in the completion container. InitViewsNative creates the title, and
 * InitialiseViews creates the button, the article views and the completion view, so both must run
 * before AddSubviews and SetConstraints use those fields. Taps on the button and on the completion
 * view report step states to FlowManager.Shared. Taps on an article are forwarded through the
 * ArticleActioned callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Controllers;
using Pelnetix.Models;
using Pelnetix.Services;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class LearningStepView : ExpandableStepView
    {
        /// <summary>
        /// Plain delegate field that receives the tapped view's Module. It is invoked without a
        /// null check, so it must be assigned before any article can be tapped.
        /// </summary>
        public Action<ArticleActionedEventArgs> ArticleActioned;
        private ILabel title;
        private ConstraintLayout layout;
        private LinearLayout articleViewsContainer;
        private BigButton showDetailsButton;
        private CompletionView completeionView;
        /// <summary>
        /// Filled by InitialiseViews in Step.Modules order, and AddSubviews adds the views to
        /// articleViewsContainer in that same order.
        /// </summary>
        List<ArticleView> articleViews = new List<ArticleView>();
        public LearningStepView(Step step) : base(step) { }

        public override void InitViewsNative()
        {
            base.InitViewsNative();
            title = this.CreateView<ILabel>((ILabel label) =>
            {
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.SetHTMLText(Step.Intro);
                label.LineTruncationMode = LineTruncation.End;
            });
        }
        public override void AddSubviews()
        {
            base.AddSubviews();
            articleViewsContainer = new LinearLayout(this.Context)
            {
                Orientation = Orientation.Vertical,
                Id = Android.Views.View.GenerateViewId()
            };
            // Clipping is turned off on the article container, on this view and on the inherited
            // container, so child views can draw outside their own bounds without being cut off by
            // any of these parents.
            articleViewsContainer.ClipToOutline = false;
            articleViewsContainer.SetClipChildren(false);
            articleViewsContainer.SetClipToPadding(false);
            ClipToOutline = false;
            SetClipChildren(false);
            SetClipToPadding(false);
            containerView.AsNative<XContainerView>().ClipToOutline = false;
            containerView.AsNative<XContainerView>().SetClipChildren(false);
            containerView.AsNative<XContainerView>().SetClipToPadding(false);
            layout = new ConstraintLayout(this.Context);
            layout.Id = Android.Views.View.GenerateViewId();
            // SetConstraints refers to these three children by Id, which is why the container and
            // the layout get generated Ids before this call.
            layout.AddViews(title.AsNative(), articleViewsContainer, showDetailsButton);
            containerView.AsNative<XContainerView>().AddView(layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            // Iterates over a copy of the list, so the loop does not enumerate the live list while
            // views are being added.
            foreach (ArticleView articleVview in articleViews.ToArray())
            {
                articleViewsContainer.AddView(articleVview, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent, (LinearLayout.LayoutParams config) =>
                  {
                      // Every article, including the first, gets Constants.Padding above it. With
                      // two modules the container's height is both article heights plus two
                      // paddings.
                      config.TopMargin = Constants.Padding;
                  });
            }
            // The completion view fills the completion container, which is separate from the
            // layout holding the title, articles and button.
            completionContainerView.AsNative<XContainerView>().AddView(completeionView, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            layout.SetClipChildren(false);
            layout.SetClipToPadding(false);
            layout.ClipToOutline = false;
        }

        public override void SetConstraints()
        {
            base.SetConstraints();
            ConstraintSet constraints = new ConstraintSet();
            // Builds a vertical chain. The title sits Padding below the layout top, the articles
            // sit directly under the title, and the button sits Padding below the articles and
            // Padding above the layout bottom. Each of them spans the layout from left to right.
            constraints.Connect(title.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding);
            constraints.Connect(title.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraints.Connect(title.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraints.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

            constraints.Connect(articleViewsContainer.Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom);
            constraints.Connect(articleViewsContainer.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraints.Connect(articleViewsContainer.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraints.ConstrainHeight(articleViewsContainer.Id, ConstraintSet.WrapContent);

            constraints.Connect(showDetailsButton.Id, ConstraintSet.Top, articleViewsContainer.Id, ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(showDetailsButton.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraints.Connect(showDetailsButton.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraints.Connect(showDetailsButton.Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding);
            // Fixes the button's height at 58 dp, converted to pixels by dp, while the title and
            // the article container wrap their content.
            constraints.ConstrainHeight(showDetailsButton.Id, WelbeBex.Xplat.UI.Droid.DroidExtensions.dp(58));
            // ApplyTo only affects views that are already children of layout, so this method must
            // run after AddSubviews.
            constraints.ApplyTo(layout);
        }
        public override StepType StepType => StepType.Learning;

        public override void InitialiseViews()
        {
            base.InitialiseViews();
            showDetailsButton = this.CreateView<BigButton>((BigButton view) =>
            {
                view.Style = ButtonStyle.FilledElectricWithShadow;
                view.Text = "Complete";
                view.Actioned += CompleteLearningActioned;
            });
            foreach (Module module in Step.Modules)
            {
                ArticleView module_view = this.CreateView<ArticleView>((ArticleView view) =>
                {
                    view.Module = module;
                    // The handler reads view.Module when the tap happens, so the event carries the
                    // module that the view holds at that moment.
                    view.Actioned += (object s, EventArgs e) =>
                    {
                        ArticleActioned(new ArticleActionedEventArgs(view.Module));
                    };
                });
                articleViews.Add(module_view);
            }
            completeionView = new CompletionView(ScoreViewStyle.RewardNoRing, true)
            {
                Step = Step,
                PossibleScore = Step.Points,
                Title = "Learning complete!",
                LowerSubtitle = "Next step. Test your learning to make sure you're ready to put it into practice.",
                MainButtonTitle = "START TESTING",
                RedoButtonTitle = "Revisit learning",
                AnimationName = "completion_medal",
                StepType = StepType
            };
            // UnsubscribeHandlers removes these two subscriptions and the button's Actioned
            // handler.
            completeionView.CompleteActioned += StepCompleted;
            completeionView.RedoActioned += RedoActioned;
        }

        private void RedoActioned(object sender, System.EventArgs e)
        {
            FlowManager.Shared.ExpandableStateChanged(StepType, ExpandableStepState.InProgress);
        }
        private void StepCompleted(object sender, System.EventArgs e)
        {
            FlowManager.Shared.ExpandableStateChanged(StepType, ExpandableStepState.Complete);
            // Marks Learning as Complete first and then opens the Test step as InProgress.
            FlowManager.Shared.ExpandableStateChanged(StepType.Test, ExpandableStepState.InProgress);
        }

        private void CompleteLearningActioned(object sender, System.EventArgs e)
        {
            // Moves Learning to CompleteExpanded, a state distinct from Complete. Complete is set
            // only later, by StepCompleted, when the completion view's main button is used.
            FlowManager.Shared.ExpandableStateChanged(StepType.Learning, ExpandableStepState.CompleteExpanded);
        }

        public override void AnimateCompletionScore(bool isUserPoints)
        {
            if (isUserPoints)
            {
                // Shows the points saved for the quest step with the same ID. This needs a
                // matching entry in App.UserData.QuestSteps, because FirstOrDefault yields null
                // when there is none and reading Points from null throws.
                completeionView.Score = App.UserData.QuestSteps.FirstOrDefault(q => q.ID == Step.ID).Points;
            }
            else
            {
                // Otherwise the score is CalculatedPoints and the chime plays, so the sound occurs
                // only on this branch.
                completeionView.Score = CalculatedPoints();
                SoundsManager.Instance.PlaySound("completion_chime");
            }
            completeionView.AnimateScore(!isUserPoints, false);
        }

        public override void UnsubscribeHandlers()
        {
            completeionView.CompleteActioned -= StepCompleted;
            completeionView.RedoActioned -= RedoActioned;
            showDetailsButton.Actioned -= CompleteLearningActioned;
        }

        public override int CalculatedPoints()
        {
            // Awards the step's full points with no scaling. For example, Step.Points of 50 gives
            // 50.
            return Step.Points;
        }

        public override void HideCompletionViews()
        {
            completeionView.HideViews();
        }
    }
}
