/*
 * Renders the testing step of an expandable step flow. While the step is open, it shows the step's
 * intro text and a continue button. Once the step is done, it shows a completion view with the
 * score. InitialiseViews reads the step's stored points and creates every subview. AddSubviews and
 * SetConstraints then place those views, so InitialiseViews must run before them. The completion
 * view's complete, redo and results buttons, and the continue button, report back through
 * FlowManager.Shared or the SeeResultsActioned callback. UnsubscribeHandlers detaches the four
 * handlers attached in InitialiseViews.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Controllers;
using Pelnetix.Models;
using Pelnetix.Services;
using Microsoft.Extensions.DependencyInjection;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class TestingStepView : ExpandableStepView
    {
        ConstraintLayout layout;
        ILabel title;
        CompletionView completeionView;
        BigButton continuebutton;
        public Action SeeResultsActioned;

        public TestingStepView(Step step) : base(step)
        {
        }

        public override void AddSubviews()
        {
            base.AddSubviews();

            layout = new ConstraintLayout(Context) { Id = GenerateViewId() };

            // The layout holds only the title and the continue button. The completion view goes
            // into the separate completion container below.
            layout.AddViews(title.AsNative(), continuebutton.AsNative());

            containerView.AsNative<XContainerView>().AddView(layout, FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
            completionContainerView.AsNative<XContainerView>().AddView(completeionView, FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);

            // Clipping is turned off on both the layout and the container so child content can
            // draw beyond their bounds.
            layout.SetClipChildren(false);
            layout.SetClipToPadding(false);
            layout.ClipToOutline = false;
            containerView.AsNative<XContainerView>().SetClipChildren(false);
            containerView.AsNative<XContainerView>().SetClipToPadding(false);
            containerView.AsNative<XContainerView>().ClipToOutline = false;
        }

        public override void SetConstraints()
        {
            base.SetConstraints();

            ConstraintSet set = new ConstraintSet();
            var parent = layout;

            set.Connect(title.AsNative().Id, (int)ConstraintSet.Top, parent.Id, (int)ConstraintSet.Top, Constants.Padding);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(title.AsNative().Id, ViewGroup.LayoutParams.WrapContent);

            set.Connect(continuebutton.AsNative().Id, (int)ConstraintSet.Top, title.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(continuebutton.AsNative().Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left);
            set.Connect(continuebutton.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right);
            // The button hangs below the title and is pinned to the parent bottom. It is fixed at
            // 58dp tall, so the title's wrapped height drives the layout height.
            set.Connect(continuebutton.AsNative().Id, (int)ConstraintSet.Bottom, parent.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.ConstrainHeight(continuebutton.AsNative().Id, 58.dp());

            set.ApplyTo(parent);
        }

        void SetupViewsNative()
        {
            title = this.CreateView<ILabel>((label) =>
            {
                label.Font = BrandFont.MuliSemiBold(16);
                label.TextColour = BrandColour.Stone3;
                label.VerticalGravity = VerticalGravity.Middle;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.LineTruncationMode = LineTruncation.End;
                
                // The intro is set as HTML, so markup in Step.Intro is rendered rather than shown
                // as text.
                label.SetHTMLText(Step.Intro);
            });
        }

        int _points;
        public int Points
        {
            get
            {
                return _points;
            }
            set
            {
                _points = value;
            }
        }

        public int CorrectAnswerCount
        {
            get
            {
                // Scales the module count by the fraction of the step's points earned, truncating
                // toward zero. For example, 5 modules with Points 30 out of Step.Points 50 gives 5
                // × 0.6 = 3.
                return (int)(Step.Modules.Count() * ((float)Points / (float)Step.Points));
            }
        }

        List<IQuestion> _answeredQuestions;
        public List<IQuestion> AnsweredQuestions
        {
            get
            {
                return _answeredQuestions;
            }
            set
            {
                _answeredQuestions = value;
                // A non-null list shows the "See your results" button on the completion view. Null
                // hides it by clearing the title.
                completeionView.SubtitleButtonTitle = value != null ? "See your results" : null;
            }
        }

        public override StepType StepType
        {
            get
            {
                return StepType.Test;
            }
        }

        public override void InitialiseViews()
        {
            base.InitialiseViews();

            // Points is read once, here, from the user's stored quest steps, and this relies on an
            // entry existing for Step.ID. CalculatedPoints and CorrectAnswerCount both depend on
            // this value.
            Points = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == Step.ID).Points;

            SetupViewsNative();

            // The subtitle is computed from the points read just above. AnimateCompletionScore
            // recomputes it later.
            completeionView = new CompletionView(ScoreViewStyle.Reward, true)
            {
                Step = Step,
                PossibleScore = Step.Points,
                Subtitle = $"You answered {CorrectAnswerCount} out of {Step.Modules.Count()} questions correctly",
                MainButtonTitle = "Start Mission",
                RedoButtonTitle = "Revisit testing",
                LowerSubtitle = "Ready to put your learning into action?",
                StepType = StepType,
                AnimationName = "completion_medal"
            };
            completeionView.CompleteActioned += StepCompleted;
            completeionView.RedoActioned += RedoActioned;
            completeionView.SubtitleButtonActioned += SeeYourResultsActioned;

            continuebutton = this.CreateView<BigButton>((view) =>
            {
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Text = "CONTINUE TESTING";
                view.Actioned += ContinueActioned;
            });
        }

        void StepCompleted(object sender, EventArgs e)
        {
            // Completing the test also opens the mission step, in that order.
            FlowManager.Shared.ExpandableStateChanged(StepType.Test, ExpandableStepState.Complete);
            FlowManager.Shared.ExpandableStateChanged(StepType.Mission, ExpandableStepState.InProgress);
        }

        void RedoActioned(object sender, EventArgs e)
        {
            var settingsStore = App.Instance.ServiceProvider.GetRequiredService<ISettings>();
            var reattempts = settingsStore.QuestStepsReattempts;
            // Tracks which set of reattempt questions a retry uses. The first redo stores 0. Later
            // redos count up and wrap back to 0 once the count passes the last index. With 3
            // reattempt questions, the value cycles 0, 1, 2, 0.
            if (settingsStore.QuestStepsReattempts.TryGetValue(Step.ID, out var reattempt))
            {
                reattempts[Step.ID] = reattempt + 1;
                if (Step.Modules[0].ReattemptQuestions.Count() - 1 < reattempts[Step.ID])
                {
                    reattempts[Step.ID] = 0;
                }
            }
            else
            {
                reattempts.Add(Step.ID, 0);
            }
            // The dictionary is assigned back so the setting is stored with the updated count.
            settingsStore.QuestStepsReattempts = reattempts;
            var service = FlowManager.Shared;
            service.ExpandableStateChanged(StepType, ExpandableStepState.InProgress);
        }

        void SeeYourResultsActioned(object sender, EventArgs e)
        {
            SeeResultsActioned?.Invoke();
        }

        public override void AnimateCompletionScore(bool existingPoints)
        {
            if (existingPoints)
            {
                // Pre-existing scores come straight from stored user data. A new score comes from
                // CalculatedPoints, which is the Points value captured at initialisation.
                completeionView.Score = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == Step.ID).Points;
            }
            else
            {
                completeionView.Score = CalculatedPoints();
            }

            // The subtitle is refreshed here because the correct-answer count follows Points.
            completeionView.Subtitle = $"You answered {CorrectAnswerCount} out of {Step.Modules.Count()} questions correctly";
            completeionView.UpdateUIBasedOnScore();

            // if the points are pre-existing, we don't want to animate the filled colour in. We want that view to simply appear filled.
            completeionView.AnimateScore(!existingPoints, true);
        }

        void ContinueActioned(object sender, EventArgs e)
        {
            // Continuing simply puts the test step back in progress, with no change to the
            // reattempt count.
            FlowManager.Shared.ExpandableStateChanged(StepType, ExpandableStepState.InProgress);
        }

        public override void UnsubscribeHandlers()
        {
            completeionView.CompleteActioned -= StepCompleted;
            completeionView.RedoActioned -= RedoActioned;
            completeionView.SubtitleButtonActioned -= SeeYourResultsActioned;
            continuebutton.Actioned -= ContinueActioned;
        }

        public override int CalculatedPoints()
        {
            return Points;
        }

        public override void HideCompletionViews()
        {
            completeionView.HideViews();
        }
    }
}
