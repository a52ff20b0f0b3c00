/*
 * Android view for one mission step in an expandable step flow. It shows the step's intro text, a
 * "More info" link that reveals fuller content, a ring with the time left until the user's quest
 * step finishes, one action view per module and a "MARK COMPLETE" button. A separate completion
 * view shows the points earned and offers reflection or redo. InitialiseViews creates the score,
 * completion, action and button views, and InitViewsNative creates the two labels; AddSubviews
 * needs all of these, and SetConstraints then positions them within the layout that AddSubviews
 * builds. Button taps do not change the view directly: they report state changes to
 * FlowManager.Shared. Points scale with how many modules have logged user actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Views;
using static Pelnetix.Extensions;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Controllers;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Colour = WelbeBex.Xplat.UI.Colour;
using View = Android.Views.View;
using Pelnetix.Models;
namespace Pelnetix.Views
{
    public class MissionStepView : ExpandableStepView
    {
        ConstraintLayout layout;
        Android.Widget.LinearLayout actionViewsContainer;
        Android.Widget.LinearLayout container;
        ILabel description;
        ILabel moreInfoLabel;
        ITextButton moreInfoButton;
        /// <summary>
        /// Placed in completionContainerView rather than the main layout; it holds the awarded
        /// score and the reflection and redo buttons.
        /// </summary>
        CompletionView completeionView;
        /// <summary>
        /// Shows the fraction of the mission's time that is left, not points.
        /// </summary>
        ScoreView scoreView;
        /// <summary>
        /// One view per module, in Step.Modules order; found later by module ID or by reflection
        /// parent IDs.
        /// </summary>
        List<ActionView> actionViews;
        BigButton completeButton;
        public event EventHandler MyNotesActioned;
        private bool AnimationStarted; // If not, animation can happen twice on motion swipe through carrousel

        public MissionStepView(Step step) : base(step)
        {

        }

        public override StepType StepType => StepType.Mission;

        /// <summary>
        /// Creates the views that AddSubviews later attaches. ReloadScoreValues writes to both
        /// scoreView and completeionView, so both must be assigned before it runs.
        /// </summary>
        public override void InitialiseViews()
        {
            base.InitialiseViews();
            moreInfoButton = CreateView<ITextButton>(this, (label) =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.Actioned += MoreInfoActioned;
                label.BorderColour = Colour.Transparent;
                label.BackgroundColour = Colour.Transparent;
                label.HighlightedBackgroundColour = Colour.Transparent;
                label.HighlightedTextColour = BrandColour.Stone3.WithAlpha(0.5);
                label.TextColour = BrandColour.Stone3;
                label.SetUnderlinedAttributedButtonText("More info", BrandColour.Stone3, BrandColour.Stone3.WithAlpha(0.5));
            });

            completeionView = new CompletionView(ScoreViewStyle.Reward, true)
            {
                Step = Step,
                PossibleScore = Step.Points,
                Title = "Well done!",
                MainButtonTitle = "START REFLECTION",
                RedoButtonTitle = "Revisit mission",
                AnimationName = "completion_medal",
                StepType = StepType
            };
            // These two subscriptions and the more-info one are removed again in
            // UnsubscribeHandlers.
            completeionView.CompleteActioned += StepCompleted;
            completeionView.RedoActioned += RedoActioned;
            scoreView = new ScoreView(ScoreViewStyle.TimeRemaining);
            ReloadScoreValues();

            var questStep = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == Step.ID);

            actionViews = new List<ActionView>();
            var modules = Step.Modules;
            foreach (var module in modules)
            {
                var view = new ActionView(module);
                view.BackgroundColour = BrandColour.Stone5;
                actionViews.Add(view);
                // A user action belongs to this module when its ParentId equals the string form of
                // one of the module's reflection Ids. Modules with no match keep HasLoggedAction
                // false.
                List<UserReflection> userActions = App.UserData.UserActions.Where(r => module.Reflections.Any(re => re.Id.ToString() == r.ParentId)).ToList();
                if (userActions != null && userActions.Count() > 0)
                {
                    view.UserReflections = userActions.ToList();
                    view.HasLoggedAction = true;
                }
                // Re-raises the action view's notes tap with the action view as sender, so
                // listeners can tell which module was tapped.
                view.MyNotesActioned += (object sender, EventArgs e) => MyNotesActioned?.Invoke(sender, e);
            }
            completeButton = CreateView<BigButton>(this, (view) =>
            {
                view.Text = "MARK COMPLETE";
                view.Style = ButtonStyle.FilledElectricWithShadow;
                view.Actioned += CompleteActioned;
            });
        }
        /// <summary>
        /// Needs a quest step in App.UserData with this Step.ID, because its FinishDate is read
        /// without a null check. Example: finish is 1 day 6 hours away and Step.Days is 3, so 1440
        /// + 360 = 1800 minutes remain out of 4320, and Score is about 0.42. Seconds are dropped.
        /// </summary>
        void ReloadScoreValues()
        {
            var step = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == Step.ID);
            DateTime start = step.FinishDate;
            DateTime end = DateTime.Now;
            // FinishDate minus now, so the interval is positive while the mission is running and
            // negative after it ends.
            TimeSpan timeInterval = start.Subtract(end);
            int minutesRemaining = timeInterval.Days * 24 * 60 + timeInterval.Hours * 60 + timeInterval.Minutes;
            // After the end, the count is clamped to 0, which gives a score of 0 and the "has
            // ended" text.
            minutesRemaining = minutesRemaining > 0 ? minutesRemaining : 0;
            var value = minutesRemaining;
            int totalMissionTime = Step.Days * 24 * 60;
            scoreView.Score = value / (float)totalMissionTime;
            // The display text is built from the raw interval, not from the clamped minute count.
            scoreView.Value = $"{Extensions.GetRemainingTimeValue(timeInterval)} {Extensions.GetRemainingTimeLabelFormatted(timeInterval).ToUpper()}";
            scoreView.Units = value > 0 ? "This mission\nends in:" : "This mission has ended";
            var modules = Step.Modules;
            // Starts at the module count and drops by one for each module with at least one logged
            // action. Example: 4 modules with 3 logged leaves 1, giving "You completed 3 out of 4
            // actions". If every module is logged, the subtitle is empty.
            int actionsToSeeCompleted = modules.Count();
            foreach (var module in modules)
            {
                if (module.Reflections.Any(r => App.UserData.UserActions.Any(ur => ur.ParentId == r.Id.ToString())))
                    actionsToSeeCompleted--;
            }
            if(actionsToSeeCompleted == 0)
            {
                completeionView.Subtitle = "";
            }
            else
            {
                completeionView.Subtitle = $"You completed {modules.Count() - actionsToSeeCompleted} out of {modules.Count()} actions";
            }
        }


        /// <summary>
        /// Tapping the main button only asks the flow to move this step to CompleteExpanded.
        /// </summary>
        void CompleteActioned(object sender, EventArgs e)
        {
            FlowManager.Shared.ExpandableStateChanged(this.StepType, ExpandableStepState.CompleteExpanded);
        }
        void RedoActioned(object sender, EventArgs e)
        {
            FlowManager.Shared.ExpandableStateChanged(this.StepType, ExpandableStepState.InProgress);

        }
        /// <summary>
        /// Marks this mission Complete first, then puts the Reflection step in progress.
        /// </summary>
        void StepCompleted(object sender, EventArgs e)
        {
            FlowManager.Shared.ExpandableStateChanged(this.StepType, ExpandableStepState.Complete);
            FlowManager.Shared.ExpandableStateChanged(StepType.Reflection, ExpandableStepState.InProgress);
        }
        void MoreInfoActioned(object sender, EventArgs e)
        {
            ShowMoreInfoNative();
        }
        /// <summary>
        /// When existingPoints is true, the score is the points already saved on the user's quest
        /// step, which must exist. Otherwise it is computed from the logged actions. The subtitle
        /// and time values are refreshed after the animation starts.
        /// </summary>
        public override void AnimateCompletionScore(bool existingPoints)
        {
            if(existingPoints)
            {
                completeionView.Score = App.UserData.QuestSteps.FirstOrDefault(q => q.ID == Step.ID).Points;
            }
            else
            {
                completeionView.Score = CalculatedPoints();
            }
            completeionView.AnimateScore(!existingPoints, true);
            ReloadScoreValues();
            completeionView.UpdateUIBasedOnScore();
        }
        /// <summary>
        /// An empty or null list is ignored. Otherwise the first action view whose module owns any
        /// of the reflections' parent IDs gets its list replaced. This expects such a view to
        /// exist.
        /// </summary>
        public void ActionLogged(List<UserReflection> reflections)
        {
            if(reflections == null || !reflections.Any())
            {
                return;
            }
            ActionView view = actionViews.FirstOrDefault(v => v.Module.Reflections.Any(r => reflections.Any(re => re.ParentId == r.Id.ToString())));
            view.UserReflections = reflections;
            view.HasLoggedAction = true;
        }
        public void ActionDeleted(Module module)
        {
            // Matches by module ID, then clears that module's reflections and logged flag.
            ActionView view = actionViews.FirstOrDefault(v => v.Module.ID == module.ID);
            view.UserReflections = new List<UserReflection>();
            view.HasLoggedAction = false;
        }
        public void UpdateNote(ActionNoteEventArgs args)
        {
            // Here the note's ParentId is compared with the module ID, not with reflection IDs as
            // in InitialiseViews. The note is treated as an update only for the Update note type.
            var actionview = actionViews.FirstOrDefault(v => v.Module.ID == args.UserNote.ParentId);
            actionview.UpdateNote(args.actionNoteType == ActionNoteType.Update);
        }
        /// <summary>
        /// MaximumLines 0 with no truncation lets both HTML labels grow to fit their full text. The
        /// description shows Step.Intro and moreInfoLabel shows Step.Content.
        /// </summary>
        public override void InitViewsNative()
        {
            base.InitViewsNative();
            description = CreateView<ILabel>(this, (label) =>
            {
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.SetHTMLText( Step.Intro);
                label.LineTruncationMode = LineTruncation.None;
            });
            moreInfoLabel = CreateView<ILabel>(this, (label) =>
            {
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.SetHTMLText(Step.Content);
                label.LineTruncationMode = LineTruncation.None;
            });

        }

        /// <summary>
        /// Builds the view tree. A ConstraintLayout fills containerView and holds the labels, the
        /// score container, the action list and the button. Generated IDs let the ConstraintSet in
        /// SetConstraints refer to each child.
        /// </summary>
        public override void AddSubviews()
        {
            base.AddSubviews();
            layout = new ConstraintLayout(Context);
            layout.Id = View.GenerateViewId();
            container = new Android.Widget.LinearLayout(App.Activity);
            container.Orientation = Android.Widget.Orientation.Vertical;
            container.Id = View.GenerateViewId();
            actionViewsContainer = new Android.Widget.LinearLayout(Context);
            actionViewsContainer.Orientation = Android.Widget.Orientation.Vertical;
            actionViewsContainer.Id = View.GenerateViewId();
            // The score ring is a fixed 164dp square, centred in a vertical container.
            container.AddView(scoreView.AsNative(), 164.dp(), 164.dp(), (confiq) => confiq.Gravity = GravityFlags.CenterHorizontal);
            layout.AddViews(
                description.AsNative(),moreInfoButton.AsNative(),
                container, actionViewsContainer, completeButton.AsNative(), moreInfoLabel.AsNative());
            containerView.AsNative().AddView(layout, -1, -1);
            // In Android layout params, -1 means match the parent and -2 means wrap the content,
            // so each action view is full width and as tall as it needs, with a top gap between
            // views.
            foreach(var view in actionViews.ToArray())
            {
                actionViewsContainer.AddView(view, -1, -2, (config) =>
                {
                    config.TopMargin = Constants.Padding2;
                });
            }
            // The completion view fills its own container, apart from the main layout.
            completionContainerView.AsNative().AddView(completeionView, -1, -1);
        }

        /// <summary>
        /// Sets up a vertical chain inside the layout: description, then the more-info button,
        /// score container, action list and complete button. The button is pinned to the layout's
        /// bottom at a fixed 58dp height. moreInfoLabel takes the same slot below the description
        /// as the button but starts hidden.
        /// </summary>
        public override void SetConstraints()
        {
            base.SetConstraints();
            var set = new ConstraintSet();
            set.Connect(description.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.Padding);
            set.Connect(description.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            set.Connect(description.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(description.AsNative().Id, ConstraintSet.WrapContent);
            set.Connect(moreInfoButton.AsNative().Id, (int)ConstraintSet.Top, description.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(moreInfoButton.AsNative().Id, (int)ConstraintSet.Left, description.AsNative().Id, (int)ConstraintSet.Left);
            set.ConstrainHeight(moreInfoButton.AsNative().Id, ConstraintSet.WrapContent);
            set.Connect(moreInfoLabel.AsNative().Id, (int)ConstraintSet.Top, description.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(moreInfoLabel.AsNative().Id, (int)ConstraintSet.Left, description.AsNative().Id, (int)ConstraintSet.Left);
            set.Connect(moreInfoLabel.AsNative().Id, (int)ConstraintSet.Right, description.AsNative().Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(moreInfoLabel.AsNative().Id, ConstraintSet.WrapContent);
            set.Connect(container.Id, (int)ConstraintSet.Top, moreInfoButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.ConstrainWidth(container.Id, ConstraintSet.MatchParent);
            set.Connect(actionViewsContainer.Id, (int)ConstraintSet.Top, container.Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(actionViewsContainer.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            set.Connect(actionViewsContainer.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(actionViewsContainer.Id, ConstraintSet.WrapContent);

            set.Connect(completeButton.AsNative().Id, (int)ConstraintSet.Top, actionViewsContainer.Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(completeButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            set.Connect(completeButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            set.Connect(completeButton.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.ConstrainHeight(completeButton.AsNative().Id, 58.dp());
            set.ApplyTo(layout);
            // The label is hidden after the constraints are applied, so its slot is kept ready for
            // ShowMoreInfoNative.
            moreInfoLabel.AsNative().Visibility = ViewStates.Gone;
        }
        /// <summary>
        /// Swaps the button for the full-content label. The score container was anchored to the
        /// now-hidden button, so its top is cleared and re-anchored below the label. Clone keeps
        /// every other connection. Nothing in this class hides the label again.
        /// </summary>
        private void ShowMoreInfoNative()
        {
            moreInfoButton.AsNative().Visibility = ViewStates.Gone;
            moreInfoLabel.AsNative().Visibility = ViewStates.Visible;
            var set = new ConstraintSet();
            set.Clone(layout);
            set.Clear(container.Id, (int)ConstraintSet.Top);
            set.Connect(container.Id, (int)ConstraintSet.Top, moreInfoLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.ApplyTo(layout);
        }
        
        /// <summary>
        /// Removes the handlers added to the completion view and the more-info button in
        /// InitialiseViews.
        /// </summary>
        public override void UnsubscribeHandlers()
        {
            completeionView.CompleteActioned -= StepCompleted;
            completeionView.RedoActioned -= RedoActioned;
            moreInfoButton.Actioned -= MoreInfoActioned;
        }

        /// <summary>
        /// Uses integer division. Example: 100 points, 3 actions and 2 logged gives 100 / 3 = 33,
        /// times 2 = 66, while all 3 logged returns the full 100 rather than 99. With no action
        /// views, 0 logged equals the count of 0, so the full Step.Points is returned.
        /// </summary>
        public override int CalculatedPoints()
        {
            var completedActions = actionViews.Where(a => a.HasLoggedAction).Count();
            int points = 0;
            if(completedActions > 0)
            {
                points = (Step.Points / actionViews.Count()) * completedActions;
            }
            if(completedActions == actionViews.Count())
            {
                return Step.Points;
            }
            return points;
        }
        /// <summary>
        /// Refreshes the time values on every call but starts the ring animation only once per view
        /// instance.
        /// </summary>
        public void AnimateScore()
        {
            ReloadScoreValues();
            if (AnimationStarted == true)
                return;
            AnimationStarted = true;
            scoreView.StartAnimation(false, false);
        }
        public override void HideCompletionViews()
        {
            completeionView.HideViews();
        }
    }
}
