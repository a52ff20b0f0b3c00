/*
 * Draws one step as a collapsible row on Android. The row has a title, a points caption, a dot or
 * tick icon, an optional vertical side line and two content areas: one for the step's actions and
 * one shown once the step is complete. The constructor builds the row in a fixed order:
 * InitialiseViews creates the controls, AddSubviews puts them in one ConstraintLayout,
 * SetConstraints positions them and ConfigureViewsNative sets their starting visibility. Each
 * assignment to ViewState redraws the row through UpdateUI. Taps on the header are passed on
 * through ExpandActioned, and subclasses supply the step-specific content.
 */
using System;
using Android.Content;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Controllers;
using Pelnetix.Models;
using System.Linq;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    /// <summary>
    /// The four build methods are virtual and are called from this constructor, so a subclass
    /// override runs before the subclass's own constructor body and cannot rely on fields that body
    /// sets.
    /// </summary>
    public abstract class ExpandableStepView : XContainerView
    {
        /// <summary>
        /// The single direct child of this view, and the parent that every constraint refers to by
        /// Id; it stays null until AddSubviews runs.
        /// </summary>
        private ConstraintLayout layout;

        /// <summary>
        /// Must be set before InitialiseViews, because the title and points labels read Title and
        /// Points while they are created.
        /// </summary>
        public Step Step;
        private ExpandableStepState _viewState;
        /// <summary>
        /// Setting this always calls UpdateUI, even when the value has not changed; until it is
        /// first assigned, the row keeps the look set by the constructor.
        /// </summary>
        public ExpandableStepState ViewState
        {
            get => _viewState;
            set
            {
                _viewState = value;
                UpdateUI();
            }
        }

        protected ILabel stepTitle;
        protected XControl topArea;
        protected ILabel pointsTitle;
        protected ILabel completionPointsTitle;
        protected IImageView stepIcon;
        protected IContainerView sideLine;
        protected IContainerView containerView, completionContainerView;

        /// <summary>
        /// Read during construction (InitialiseViews and ConfigureViewsNative), so an override must
        /// return a value that does not depend on subclass constructor state.
        /// </summary>
        public virtual bool HasSideLine { get; } = true;

        /// <summary>
        /// Raised with this view as the sender when the header area is actioned; the view does not
        /// change ViewState itself, so a subscriber has to do that.
        /// </summary>
        public event EventHandler ExpandActioned;

        /// <summary>
        /// The order matters: controls must exist before AddSubviews adds them, and the layout must
        /// have its Id before SetConstraints refers to it.
        /// </summary>
        public ExpandableStepView(Step step) : base(App.Activity)
        {
            Step = step;
            InitialiseViews();
            AddSubviews();
            SetConstraints();
            ConfigureViewsNative();
        }

        /// <summary>
        /// Empty hook called first inside InitialiseViews, before any of the base controls exist.
        /// </summary>
        public virtual void InitViewsNative() { }

        public virtual void AddSubviews()
        {
            // The generated Id lets the ConstraintSet name the layout as the parent edge for every
            // child.
            layout = new ConstraintLayout(Context);
            layout.Id = GenerateViewId();
            // topArea is added last, so it is drawn over the title and icon and receives touches
            // in the area it covers before them.
            layout.AddViews(stepTitle.AsNative(), pointsTitle.AsNative(),
                completionPointsTitle.AsNative(),
                stepIcon.AsNative(), sideLine.AsNative(),
                containerView.AsNative(), completionContainerView.AsNative(),
                topArea.AsNative());

            AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            // Clipping is turned off at every level (the layout, the completion container and this
            // view), because any single ancestor that still clipped would cut off content drawn
            // past its bounds.
            layout.SetClipChildren(false);
            layout.SetClipToPadding(false);
            layout.ClipToOutline = false;
            completionContainerView.AsNative<XContainerView>().SetClipChildren(false);
            completionContainerView.AsNative<XContainerView>().SetClipToPadding(false);
            completionContainerView.AsNative<XContainerView>().ClipToOutline = false;
            SetClipChildren(false);
            SetClipToPadding(false);
            ClipToOutline = false;
        }

        public virtual void SetConstraints()
        {
            ConstraintSet set = new ConstraintSet();

            //Top area
            set.Connect(topArea.AsNative().Id, (int)ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            set.Connect(topArea.AsNative().Id, (int)ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            set.Connect(topArea.AsNative().Id, (int)ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            // The tap area spans the full width, from the top down to the bottom of the step
            // title, so it covers the whole header row.
            set.Connect(topArea.AsNative().Id, (int)ConstraintSet.Bottom, stepTitle.AsNative().Id, ConstraintSet.Bottom);

            //Step icon constrained with padding of 2 left
            set.Connect(stepIcon.AsNative().Id, (int)ConstraintSet.Top, layout.Id, ConstraintSet.Top, 4.dp());
            // The 24dp-wide icon runs from Padding2−1dp to Padding2+23dp, which puts its centre at
            // Padding2+11dp.
            set.Connect(stepIcon.AsNative().Id, (int)ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2 - 1.dp());
            set.ConstrainHeight(stepIcon.AsNative().Id, ConstraintSet.WrapContent);
            set.ConstrainWidth(stepIcon.AsNative().Id, 24.dp());

            //We want to connect line top to the bottom of white and also line to left of white
            set.Connect(sideLine.AsNative().Id, (int)ConstraintSet.Top, stepIcon.AsNative().Id, ConstraintSet.Bottom, 8.dp());
            // The 1dp line occupies Padding2+10dp to Padding2+11dp, so it sits on the icon's
            // centre line, running from 8dp below the icon to the layout's bottom.
            set.Connect(sideLine.AsNative().Id, (int)ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2 + (10.dp()));
            set.Connect(sideLine.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);
            set.ConstrainWidth(sideLine.AsNative().Id, 1.dp());

            //Step title
            set.Connect(stepTitle.AsNative().Id, (int)ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            set.Connect(stepTitle.AsNative().Id, (int)ConstraintSet.Left, stepIcon.AsNative().Id, ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(stepTitle.AsNative().Id, ConstraintSet.WrapContent);
            set.ConstrainWidth(stepTitle.AsNative().Id, ConstraintSet.WrapContent);

            //Completion points title (purple bit); full point bit is in container so can animate easily
            set.Connect(completionPointsTitle.AsNative().Id, (int)ConstraintSet.Top, stepTitle.AsNative().Id, ConstraintSet.Top, 0); //Centred to title vertically
            // Top and bottom are tied to the title's top and bottom, which centres this fixed
            // 84×28dp pill on the title row.
            set.Connect(completionPointsTitle.AsNative().Id, (int)ConstraintSet.Bottom, stepTitle.AsNative().Id, ConstraintSet.Bottom, 0);
            set.Connect(completionPointsTitle.AsNative().Id, (int)ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(completionPointsTitle.AsNative().Id, 28.dp());
            set.ConstrainWidth(completionPointsTitle.AsNative().Id, 84.dp());

            //Points title 12 points
            set.Connect(pointsTitle.AsNative().Id, (int)ConstraintSet.Top, stepTitle.AsNative().Id, ConstraintSet.Bottom, 0);
            set.Connect(pointsTitle.AsNative().Id, (int)ConstraintSet.Left, stepIcon.AsNative().Id, ConstraintSet.Right, Constants.Padding2);
            set.Connect(pointsTitle.AsNative().Id, (int)ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(pointsTitle.AsNative().Id, ConstraintSet.WrapContent);

            //Container view contains the action items
            set.Connect(containerView.AsNative().Id, (int)ConstraintSet.Top, stepTitle.AsNative().Id, ConstraintSet.Bottom,
                Constants.Padding);
            set.Connect(containerView.AsNative().Id, (int)ConstraintSet.Left, pointsTitle.AsNative().Id, ConstraintSet.Left);
            set.Connect(containerView.AsNative().Id, (int)ConstraintSet.Right, pointsTitle.AsNative().Id, ConstraintSet.Right);
            set.Connect(containerView.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);
            set.ConstrainHeight(containerView.AsNative().Id, ConstraintSet.WrapContent);

            //Completion view is the area that replaces the container when complete
            set.Connect(completionContainerView.AsNative().Id, (int)ConstraintSet.Top, stepTitle.AsNative().Id, ConstraintSet.Bottom,
                5.dp());
            set.Connect(completionContainerView.AsNative().Id, (int)ConstraintSet.Left, pointsTitle.AsNative().Id, ConstraintSet.Left);
            set.Connect(completionContainerView.AsNative().Id, (int)ConstraintSet.Right, pointsTitle.AsNative().Id, ConstraintSet.Right);
            set.Connect(completionContainerView.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);
            set.ConstrainHeight(completionContainerView.AsNative().Id, ConstraintSet.WrapContent);

            set.ApplyTo(layout);
        }

        /// <summary>
        /// Sets Gone, not just hidden, so a hidden container takes no space. It runs after
        /// UpdateUI's IsHidden changes for the same state. A state not listed here leaves
        /// visibility as it was.
        /// </summary>
        private void UpdateUINative()
        {
            switch (ViewState)
            {
                case ExpandableStepState.Locked:
                case ExpandableStepState.NotStarted:
                    containerView.AsNative().Visibility = ViewStates.Gone;
                    completionContainerView.AsNative().Visibility = ViewStates.Gone;
                    break;
                case ExpandableStepState.InProgress:
                    containerView.AsNative().Visibility = ViewStates.Visible;
                    completionContainerView.AsNative().Visibility = ViewStates.Gone;
                    break;
                // Complete collapses both containers, so only the header row and the score pill
                // remain.
                case ExpandableStepState.Complete:
                    containerView.AsNative().Visibility = ViewStates.Gone;
                    completionContainerView.AsNative().Visibility = ViewStates.Gone;
                    break;
                case ExpandableStepState.CompleteExpanded:
                    containerView.AsNative().Visibility = ViewStates.Gone;
                    completionContainerView.AsNative().Visibility = ViewStates.Visible;
                    break;
                case ExpandableStepState.InProgressCollapsed:
                    containerView.AsNative().Visibility = ViewStates.Gone;
                    completionContainerView.AsNative().Visibility = ViewStates.Gone;
                    break;
            }
        }

        /// <summary>
        /// Sets the starting look before any ViewState is assigned. The completion pill gets 5dp
        /// rounded corners, and ClipToOutline makes its background follow that shape.
        /// </summary>
        private void ConfigureViewsNative()
        {
            containerView.AsNative().Visibility = ViewStates.Gone;
            sideLine.AsNative().Visibility = HasSideLine ? ViewStates.Visible : ViewStates.Gone;
            completionContainerView.AsNative().Visibility = ViewStates.Gone;       
            completionPointsTitle.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(5.dp());
            completionPointsTitle.AsNative().ClipToOutline = true;          
        }

        public virtual StepType StepType { get; }

        public virtual void InitialiseViews()
        {
            InitViewsNative();

            // The title text comes from Step at creation time; it is not refreshed if Step.Title
            // later changes.
            stepTitle = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliSemiBold(20);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Centre;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.Text = Step.Title;
            });

            pointsTitle = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliSemiBold(14);
                label.TextColour = BrandColour.Stone3;
                label.VerticalGravity = VerticalGravity.Centre;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                // For example, a step worth 12 shows "12 POINTS".
                label.Text = $"{Step.Points} POINTS";
            });

            // No text is set here; UpdateUI fills it in only in the two complete states.
            completionPointsTitle = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Centre;
                label.HorizontalGravity = HorizontalGravity.Centre;
                label.MaximumLines = 1;
                label.BackgroundColour = BrandColour.Stone4;
            });

            stepIcon = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFit;
                view.Image = Image.FromBundle("dot");
            });

            // UpdateUI never touches the side line, so whether it shows is fixed when the view is
            // built.
            sideLine = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.GreyBorder;
                view.IsHidden = !HasSideLine;
            });

            // Both containers start empty; subclasses fill them with their own content.
            containerView = this.CreateView<IContainerView>(view =>
            {
            });

            completionContainerView = this.CreateView<IContainerView>(view =>
            {
            });

            topArea = this.CreateView<XControl>(view =>
            {
                // Forwards the tap with this view as the sender, so a subscriber can tell which
                // step row was tapped.
                view.Actioned += (s, e) => ExpandActioned?.Invoke(this, EventArgs.Empty);
            });
        }

        private void UpdateUI()
        {
            // Taken from the first QuestSteps entry whose ID matches this step. It is looked up on
            // every state change, although only the two complete states use it.
            var userScore = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == Step.ID).Points;
            // Title and points colours mark progress: Stone4 when locked or not started, Stone1 in
            // progress and Stone2 when complete. The icon likewise moves from a plain dot, to a
            // dot tinted Electric, to a tick.
            switch (ViewState)
            {
                case ExpandableStepState.Locked:
                case ExpandableStepState.NotStarted:
                    stepIcon.Image = Image.FromBundle("dot");
                    containerView.IsHidden = true;
                    completionContainerView.IsHidden = true;
                    pointsTitle.IsHidden = false;
                    completionPointsTitle.IsHidden = true;
                    pointsTitle.TextColour = BrandColour.Stone4;
                    stepTitle.TextColour = BrandColour.Stone4;
                    break;
                case ExpandableStepState.InProgress:
                    stepIcon.Image = Image.FromBundle("dot").TintedImage(BrandColour.Electric);
                    containerView.IsHidden = false;
                    completionContainerView.IsHidden = true;
                    pointsTitle.IsHidden = false;
                    completionPointsTitle.IsHidden = true;
                    pointsTitle.TextColour = BrandColour.Stone1;
                    stepTitle.TextColour = BrandColour.Stone1;
                    break;
                case ExpandableStepState.Complete:
                    stepIcon.Image = Image.FromBundle("tick");
                    containerView.IsHidden = true;
                    completionContainerView.IsHidden = true;
                    pointsTitle.IsHidden = true;
                    completionPointsTitle.IsHidden = false;
                    // For example, 8 points earned on a 12-point step shows "8/12".
                    completionPointsTitle.Text = $"{userScore}/{Step.Points}";
                    pointsTitle.TextColour = BrandColour.Stone2;
                    stepTitle.TextColour = BrandColour.Stone2;
                    break;
                // This differs from Complete only in showing the completion container.
                case ExpandableStepState.CompleteExpanded:
                    stepIcon.Image = Image.FromBundle("tick");
                    containerView.IsHidden = true;
                    completionContainerView.IsHidden = false;
                    pointsTitle.IsHidden = true;
                    completionPointsTitle.IsHidden = false;
                    completionPointsTitle.Text = $"{userScore}/{Step.Points}";
                    pointsTitle.TextColour = BrandColour.Stone2;
                    stepTitle.TextColour = BrandColour.Stone2;
                    break;
                // This differs from InProgress only in hiding the action container.
                case ExpandableStepState.InProgressCollapsed:
                    stepIcon.Image = Image.FromBundle("dot").TintedImage(BrandColour.Electric);
                    containerView.IsHidden = true;
                    completionContainerView.IsHidden = true;
                    pointsTitle.IsHidden = false;
                    completionPointsTitle.IsHidden = true;
                    pointsTitle.TextColour = BrandColour.Stone1;
                    stepTitle.TextColour = BrandColour.Stone1;
                    break;
            }

            // Run last so native visibility matches the IsHidden values set above.
            UpdateUINative();
        }

        /// <summary>
        /// None of these four is called in this class; subclasses implement them, and callers
        /// decide when they run.
        /// </summary>
        public abstract void AnimateCompletionScore(bool isUserPoints);
        public abstract int CalculatedPoints();
        public abstract void UnsubscribeHandlers();
        public abstract void HideCompletionViews();
    }
}
