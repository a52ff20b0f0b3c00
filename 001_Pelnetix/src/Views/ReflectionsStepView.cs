/*
 * Builds the reflection step of an expandable step flow: an HTML intro label above a continue
 * button in a ConstraintLayout, plus a completion view placed in a separate completion container.
 * InitialiseViews has to run before AddSubviews and SetConstraints, since those read the label,
 * button and completion fields it creates. The button and completion events each report a state
 * for the Reflection step type to FlowManager.Shared, and UnsubscribeHandlers detaches them.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Controllers;
using Pelnetix.Models;
using Pelnetix.Services;
using WelbeBex.Graphics;
using WelbeBex.Graphics.Icons.MaterialDesign;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using R = Pelnetix.Resource;

namespace Pelnetix.Views
{
    public class ReflectionsStepView : ExpandableStepView
    {
		ConstraintLayout layout;
		ILabel title;
		CompletionView completeionView;
        BigButton continuebutton;

        public ReflectionsStepView(Step step) : base(step) 
		{
		}
        /// <summary>
        /// Called from InitialiseViews; the label text is the step's Intro rendered as HTML.
        /// </summary>
        private void SetupViewsNative()
        {
			title = this.CreateView<ILabel>(label =>
			{
				label.Font = BrandFont.MuliSemiBold(16f);
				label.TextColour = BrandColour.Stone3;
				label.VerticalGravity = VerticalGravity.Center;
				label.HorizontalGravity = HorizontalGravity.Left;
				label.MaximumLines = 0;
				label.SetHTMLText(Step.Intro);
				label.LineTruncationMode = LineTruncation.None;
			});
        }

        public override void AddSubviews()
        {
			base.AddSubviews();

			// The layout gets a generated Id because SetConstraints connects the children to it by
			// Id.
			layout = new ConstraintLayout(Context);
			layout.Id = ConstraintLayout.GenerateViewId();
            // Disabling clipping lets children draw beyond the layout bounds; the container is set
            // the same way so nothing is cut off one level up.
            layout.SetClipChildren(false);
            layout.AddViews(title.AsNative(), continuebutton.AsNative());

            containerView.AsNative<XContainerView>().AddView(layout, ConstraintLayout.LayoutParams.MatchParent, ConstraintLayout.LayoutParams.MatchParent);
            containerView.AsNative<XContainerView>().SetClipChildren(false);
            // The completion view sits in its own container rather than in the constraint layout.
            this.completionContainerView.AsNative<XContainerView>().AddView(completeionView, ConstraintLayout.LayoutParams.MatchParent, ConstraintLayout.LayoutParams.MatchParent);
        }
		
		public override void SetConstraints()
		{
            base.SetConstraints();
			// The title is pinned to the top with Padding and stretched across. The button sits
			// Padding2 below it and is pinned to the bottom with Padding. The layout's height is
			// therefore Padding + title + Padding2 + 58dp + Padding, and none of this takes effect
			// until ApplyTo.
			var constraints = new ConstraintSet();

			constraints.Connect(title.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding);
			constraints.Connect(title.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
			constraints.Connect(title.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
			constraints.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

			constraints.Connect(continuebutton.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
			constraints.Connect(continuebutton.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
			constraints.Connect(continuebutton.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
			constraints.Connect(continuebutton.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding);
			constraints.ConstrainHeight(continuebutton.AsNative().Id, 58.dp());

			constraints.ApplyTo(layout);
		}

		public override bool HasSideLine { get { return false; } }
		public override StepType StepType { get { return StepType.Reflection; } }
		
		public override void InitialiseViews()
		{
			base.InitialiseViews();
            SetupViewsNative();
            // The button is created after the label and wired to ContinueActioned here.
            continuebutton = this.CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Text = "CONTINUE REFLECTION";
                view.Actioned += ContinueActioned;
            });

            // PossibleScore uses the same Step.Points value that CalculatedPoints returns.
            completeionView = new CompletionView(ScoreViewStyle.RewardNoRing, false)
			{
				Step = Step,
				PossibleScore = Step.Points,
				Title = "Well done!",
				AnimationName = "completion_medal",
				MainButtonTitle = "COMPLETE LEVEL",
				Subtitle = "Summary reflection complete!",
				RedoButtonTitle = "Revisit reflection",
				StepType = StepType
			};
			completeionView.CompleteActioned += StepCompleted;
			completeionView.RedoActioned += RedoActioned;
		}

        /// <summary>
        /// Continue and redo both move the step back to InProgress, and only the completion button
        /// reports Complete.
        /// </summary>
        private void ContinueActioned(object sender, EventArgs e)
        {
			FlowManager.Shared.ExpandableStateChanged(StepType, ExpandableStepState.InProgress);
        }

        private void StepCompleted(object sender, EventArgs e)
		{
            FlowManager.Shared.ExpandableStateChanged(StepType, ExpandableStepState.Complete);
        }

        private void RedoActioned(object sender, EventArgs e)
		{
            FlowManager.Shared.ExpandableStateChanged(StepType, ExpandableStepState.InProgress);
        }

		public override void AnimateCompletionScore(bool isUserPoints)
		{
            // Replayed points come from the stored quest step with the same ID. A fresh score uses
            // CalculatedPoints and plays the chime, and only that case passes true as
            // AnimateScore's first argument.
            if (isUserPoints) completeionView.Score = App.UserData.QuestSteps.FirstOrDefault(q => q.ID == Step.ID).Points;
            else
            {
                completeionView.Score = CalculatedPoints();
                SoundsManager.Instance.PlaySound("completion_chime");
            }
            completeionView.AnimateScore(!isUserPoints, false);
		}

		/// <summary>
		/// Detaches exactly the three handlers attached in InitialiseViews.
		/// </summary>
		public override void UnsubscribeHandlers()
		{
			completeionView.CompleteActioned -= StepCompleted;
			completeionView.RedoActioned -= RedoActioned;
            continuebutton.Actioned -= ContinueActioned;
		}

		/// <summary>
		/// The score is fixed at the step's points and does not depend on anything entered.
		/// </summary>
		public override int CalculatedPoints()
		{
			return Step.Points;
		}

		public override void HideCompletionViews()
		{
			completeionView.HideViews();
		}
	}
}
