/*
 * Builds the Android view for a mission step in an expandable flow. It shows the step's intro
 * text, a "More info" link that reveals the step content, survey and results buttons and an
 * "already done" link inside a ConstraintLayout, with a completion view in a separate container.
 * The base-class hooks build it in stages: InitViewsNative and InitialiseViews create the views,
 * AddSubviews places them, and SetConstraints lays them out. AddSubviews reads every created view,
 * so both creation hooks must run before it. Taps are passed out through the public Action fields,
 * while completion and redo change step states through FlowManager.Shared.
 */
using System;
using System.Linq;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Controllers;
using Pelnetix.Models;
using Pelnetix.Services;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class SelfAwarenessMissionStepView: ExpandableStepView
    {
        /// <summary>
        /// Parent of the main content; the id generated in AddSubviews is the anchor for the top,
        /// left, right and bottom constraints.
        /// </summary>
        private ConstraintLayout layout;
        private ILabel description;
        
        private ILabel moreInfoLabel;
        private BigButton surveyButton;
        private BigButton seeResultsButton;
        private ITextButton moreInfoButton;
        private ITextButton alreadyDoneButton;

        /// <summary>
        /// Created in InitialiseViews and placed in completionContainerView rather than in layout.
        /// </summary>
        private CompletionView completeionView;
        
        /// <summary>
        /// Each callback is invoked with ?.Invoke, so a tap does nothing while its field is unset.
        /// </summary>
        public Action SurveyActioned;
        public Action EnterResultsActioned;
        public Action AlreadyDoneActioned;

        public SelfAwarenessMissionStepView(Step step) : base(step)
        {
        }

        public override void InitViewsNative()
        {
            base.InitViewsNative();

            // MaximumLines 0 with word wrap lets the label grow to fit Step.Intro, which is
            // rendered as HTML.
            description = this.CreateView((ILabel label) =>
            {
                label.VerticalGravity = VerticalGravity.Middle;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.LineTruncationMode = LineTruncation.Wordwrap;
                label.SetHTMLText(Step.Intro);
            });
            
            // Holds Step.Content. SetConstraints hides it, and ShowMoreInfoNative shows it.
            moreInfoLabel = this.CreateView((ILabel label) =>
            {
                label.VerticalGravity = VerticalGravity.Middle;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.LineTruncationMode = LineTruncation.Wordwrap;
                label.SetHTMLText(Step.Content);
            });
        }
        
        public override void AddSubviews()
        {
            base.AddSubviews();
            
            layout = new ConstraintLayout(Context);
            // A generated id lets the ConstraintSet refer to the layout itself as a parent.
            layout.Id = Android.Views.View.GenerateViewId();
            
            // Every one of these fields is null until InitViewsNative and InitialiseViews have
            // assigned it.
            layout.AddViews(description.AsNative(),moreInfoButton.AsNative(),
                surveyButton.AsNative(),
                seeResultsButton.AsNative(), moreInfoLabel.AsNative(), alreadyDoneButton.AsNative());
            
            // -1 is MATCH_PARENT for both width and height.
            containerView.AsNative<XContainerView>().AddView(layout, -1, -1);
            
            completionContainerView.AsNative<XContainerView>().AddView(completeionView, -1, -1);
        }

        public override void SetConstraints()
        {
            base.SetConstraints();
            
            // The vertical chain is description, then the More info button, then survey, results
            // and the already-done link. The survey and results buttons are 58dp tall with a 10dp
            // gap between them.
            var set = new ConstraintSet();
            
            set.Connect(description.AsNative().Id, (int)ConstraintSet.Top, layout.Id,(int)ConstraintSet.Top, Constants.Padding);
            set.Connect(description.AsNative().Id, (int)ConstraintSet.Left,layout.Id,(int)ConstraintSet.Left);
            set.Connect(description.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(description.AsNative().Id, ConstraintSet.WrapContent);
            
            set.Connect(moreInfoButton.AsNative().Id, (int)ConstraintSet.Top, description.AsNative().Id,(int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(moreInfoButton.AsNative().Id, (int)ConstraintSet.Left, description.AsNative().Id, (int)ConstraintSet.Left);
            set.ConstrainHeight(moreInfoButton.AsNative().Id, ConstraintSet.WrapContent);
            
            // Shares its anchor with moreInfoButton, because only one of the two is visible at a
            // time.
            set.Connect(moreInfoLabel.AsNative().Id, (int)ConstraintSet.Top, description.AsNative().Id,(int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(moreInfoLabel.AsNative().Id, (int)ConstraintSet.Left, description.AsNative().Id, (int)ConstraintSet.Left);
            set.Connect(moreInfoLabel.AsNative().Id, (int)ConstraintSet.Right, description.AsNative().Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(moreInfoLabel.AsNative().Id, ConstraintSet.WrapContent);
            
            // Starts below the More info button, since the label is hidden at first.
            // ShowMoreInfoNative moves this anchor.
            set.Connect(surveyButton.AsNative().Id, (int)ConstraintSet.Top, moreInfoButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.Connect(surveyButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            set.Connect(surveyButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(surveyButton.AsNative().Id, 58.dp());
            
            set.Connect(seeResultsButton.AsNative().Id, (int)ConstraintSet.Top, surveyButton.AsNative().Id, (int)ConstraintSet.Bottom, 10.dp());
            set.Connect(seeResultsButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            set.Connect(seeResultsButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(seeResultsButton.AsNative().Id, 58.dp());
            
            set.Connect(alreadyDoneButton.AsNative().Id, (int)ConstraintSet.Top, seeResultsButton.AsNative().Id, (int)ConstraintSet.Bottom, 10.dp());
            set.Connect(alreadyDoneButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            set.Connect(alreadyDoneButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            // Pinning the last view to the layout bottom closes the chain, so the layout's height
            // follows its content.
            set.Connect(alreadyDoneButton.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            set.ConstrainHeight(alreadyDoneButton.AsNative().Id, ConstraintSet.WrapContent);
            
            set.ApplyTo(layout);
            
            // Set after ApplyTo so the label starts hidden.
            moreInfoLabel.AsNative().Visibility =  Android.Views.ViewStates.Gone;
            
        }
        
        /// <summary>
        /// Hides the link, shows the content and moves the survey button below the label. Without
        /// the move, the survey button would stay under the collapsed link and overlap the newly
        /// shown label.
        /// </summary>
        private void ShowMoreInfoNative()
        {
            moreInfoButton.AsNative().Visibility = Android.Views.ViewStates.Gone;
            moreInfoLabel.AsNative().Visibility =  Android.Views.ViewStates.Visible;
            
            var set = new ConstraintSet();
            // Cloning keeps every existing constraint, so only the survey button's top edge
            // changes.
            set.Clone(layout);
            
            // The old top link to moreInfoButton is cleared before the new one is connected.
            set.Clear(surveyButton.AsNative().Id, (int)ConstraintSet.Top);
            set.Connect(surveyButton.AsNative().Id, (int)ConstraintSet.Top, moreInfoLabel.AsNative().Id, (int)ConstraintSet.Bottom, 
                Constants.Padding2);
            
            set.ApplyTo(layout);
        }
        
        /// <summary>
        /// Passed to the completion view and used as the key for FlowManager state changes.
        /// </summary>
        public override StepType StepType => StepType.Mission;
     
        public override void InitialiseViews()
        {
            base.InitialiseViews();

            surveyButton = this.CreateView((BigButton view) =>
            {
                view.Text = "TAKE THE SURVEY";
                view.Style = ButtonStyle.OutlinedWhite;
               
                // A named handler is used here so UnsubscribeHandlers can remove it.
                view.Actioned += TakeSuveyActioned;
            });
            
            seeResultsButton = this.CreateView((BigButton view) =>
            {
                view.Text = "SEE MY RESULTS";
                view.Style = ButtonStyle.OutlinedWhite;
                view.Actioned += (s, e) => { EnterResultsActioned?.Invoke(); };
                
            });
            
            moreInfoButton = this.CreateView((ITextButton label) =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.Actioned += MoreInfoActioned;
                
                label.BorderColour = WelbeBex.Xplat.UI.Colour.Transparent;
                label.BackgroundColour = WelbeBex.Xplat.UI.Colour.Transparent;
                label.HighlightedBackgroundColour = WelbeBex.Xplat.UI.Colour.Transparent;
                label.HighlightedTextColour = BrandColour.Stone3.WithAlpha(0.5);

                label.TextColour = BrandColour.Stone3;
                label.SetUnderlinedAttributedButtonText("More info", BrandColour.Stone3, (Android.Graphics.Color)BrandColour.Stone3.WithAlpha(0.5));
            });
            
            
            alreadyDoneButton = this.CreateView((ITextButton label) =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.Actioned += (s, e) => AlreadyDoneActioned?.Invoke();
                
                label.BorderColour = WelbeBex.Xplat.UI.Colour.Transparent;
                label.BackgroundColour = WelbeBex.Xplat.UI.Colour.Transparent;
                label.HighlightedBackgroundColour = WelbeBex.Xplat.UI.Colour.Transparent;
                label.HighlightedTextColour = BrandColour.Stone3.WithAlpha(0.5);

                label.TextColour = BrandColour.Stone3;
                label.SetUnderlinedAttributedButtonText("Already have a VIA Character Profile?", BrandColour.Stone3, (Android.Graphics.Color)BrandColour.Stone3.WithAlpha(0.5));
            });
            
            // PossibleScore comes from Step.Points, the same value CalculatedPoints returns.
            completeionView = new CompletionView(ScoreViewStyle.Reward, true)
            {
                Step = Step,
                PossibleScore = Step.Points,
                Title = "Well done!",
                AnimationName = "completion_medal",
                MainButtonTitle = "START REFLECTION",
                RedoButtonTitle = "Revisit mission",
                StepType = StepType,
            };
            
            // Both handlers are removed again in UnsubscribeHandlers.
            completeionView.CompleteActioned += StepCompleted;
            completeionView.RedoActioned += RedoActioned;
            
            
            // Runs last, because it reads seeResultsButton, which is created above.
            UpdateEnterResultsState();
        }

        private void TakeSuveyActioned(object sender, EventArgs e)
        {
            SurveyActioned?.Invoke();
        }

        /// <summary>
        /// Marks this mission Complete first and then sets the Reflection step to InProgress.
        /// </summary>
        private void StepCompleted(object sender, EventArgs e)
        {    
            FlowManager.Shared.ExpandableStateChanged(StepType, ExpandableStepState.Complete);
            FlowManager.Shared.ExpandableStateChanged(StepType.Reflection, ExpandableStepState.InProgress);
        }

        private void RedoActioned(object sender, EventArgs e)
        {
            // Puts the mission back to InProgress so the user can revisit it.
            FlowManager.Shared.ExpandableStateChanged(StepType, ExpandableStepState.InProgress);
        }

        private void MoreInfoActioned(object sender, EventArgs e)
        {
            ShowMoreInfoNative();
        }

        /// <summary>
        /// When isUserPoints is true, it shows the points stored in user data for the quest step
        /// whose ID matches Step.ID, with no sound. Otherwise it shows CalculatedPoints() and plays
        /// the chime. The first AnimateScore argument is true only in the second case.
        /// </summary>
        public override void AnimateCompletionScore(bool isUserPoints)
        {
            if (isUserPoints)
            {
                completeionView.Score = App.UserData.QuestSteps.FirstOrDefault(q => q.ID == Step.ID).Points;
            }
            else
            {
                completeionView.Score = CalculatedPoints();
                SoundsManager.Instance.PlaySound("completion_chime");
            }

            completeionView.AnimateScore(!isUserPoints, false);

        }

        /// <summary>
        /// Removes the four named handlers attached in InitialiseViews.
        /// </summary>
        public override void UnsubscribeHandlers()
        {
            completeionView.CompleteActioned -= StepCompleted;
            completeionView.RedoActioned -= RedoActioned;

            moreInfoButton.Actioned -= MoreInfoActioned;
            surveyButton.Actioned -= TakeSuveyActioned;
        }

        /// <summary>
        /// Public so callers can refresh the button after strengths change. For example, a count of
        /// 0 disables "SEE MY RESULTS" and a count of 1 or more enables it.
        /// </summary>
        public void UpdateEnterResultsState()
        {
            seeResultsButton.Enabled = App.UserData.Strengths.Count() > 0;
        }

        public override int CalculatedPoints()
        {
            // Awards the step's full points with no adjustment.
            return Step.Points;
        }


        public override void HideCompletionViews()
        {
            // Delegates to the completion view, which is the only completion view this step owns.
            completeionView.HideViews();
        }
    }
}
