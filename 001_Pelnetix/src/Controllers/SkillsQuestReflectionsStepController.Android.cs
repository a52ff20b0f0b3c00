/*
 * Android layout for the reflection step. It places a title built from step.Intro, a link button,
 * one input view per module and a finish button in a ConstraintLayout inside the scroll view.
 * AddSubviews attaches views that the shared SetupViews has already created.
 * ConfigureConstraintsNative then chains them vertically, with the finish button pinned to the
 * layout's bottom so the content height ends there. While the keyboard is shown, extra bottom
 * padding lets the last inputs scroll above it.
 */
namespace Pelnetix.Controllers
{
    using System.Linq;

    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Text;
    using Android.Text.Style;
    using Android.Views;
    using Android.Widget;

    using AndroidX.ConstraintLayout.Widget;


    using WelbeBex.Xplat.UI;
    using WelbeBex.Xplat.UI.Droid;

    using Pelnetix.Models;
    using Pelnetix.Views;
    using System.Threading;
    using Microsoft.Extensions.Logging;

    public partial class SkillsQuestReflectionsStepController
    {
        ConstraintLayout layout;

        private LinearLayout suggestiveViewsContainer;

        ILabel reflectionTitle;

        /// <summary>
        /// Created anew on each Finish tap and passed to the reflection submission.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Called first from the shared SetupViews, so the title exists before the other views are
        /// created. Its text is parsed as HTML from the step intro.
        /// </summary>
        void SetupViewsNative()
        {
            this.reflectionTitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliExtraBold(20);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.SetHTMLText(this.step.Intro);
                view.LineTruncationMode = LineTruncation.Normal;
            });
        }

        public override void AddSubviews()
        {
           
            base.AddSubviews();

            this.layout = new ConstraintLayout(this.Activity);
            // The layout needs an id because every constraint below refers to it as the parent.
            this.layout.Id = View.GenerateViewId();

            this.suggestiveViewsContainer = new LinearLayout(this.Activity);
            this.suggestiveViewsContainer.Orientation = Orientation.Vertical;

            // The input views are added in list order, which is module order, each with a top
            // margin.
            foreach (var view in this.suggestiveViews.ToArray())
            {
                this.suggestiveViewsContainer.AddView(
                    view,
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent,
                    config =>
                    {
                        config.TopMargin = Constants.Padding;
                    });
            }

            var views = new View[]
            {
                linkButton.AsNative(),
                this.reflectionTitle.AsNative(),
                this.suggestiveViewsContainer,
                this.finishButton,

            };
    
            this.layout.AddViews(views);

            this.scrollView.AddView(this.layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        /// <summary>
        /// Order of the chain: title at the top, link button below it, inputs container below that,
        /// finish button last. The link is anchored only on the left, so it keeps its own width,
        /// while the container spans the full width with no side margins.
        /// </summary>
        public override void ConfigureConstraintsNative()
        {
            base.ConfigureConstraintsNative();

            var constraints = new ConstraintSet();
            
            var root = this.layout;

            constraints.Connect(this.reflectionTitle.AsNative().Id, (int)ConstraintSet.Top, this.layout.Id, (int)ConstraintSet.Top, Constants.Padding);
            constraints.Connect(this.reflectionTitle.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            constraints.Connect(this.reflectionTitle.AsNative().Id, (int)ConstraintSet.Right, this.layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            constraints.ConstrainHeight(this.reflectionTitle.AsNative().Id, ViewGroup.LayoutParams.WrapContent);

            constraints.Connect(this.linkButton.AsNative().Id, (int)ConstraintSet.Top, this.reflectionTitle.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(this.linkButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            constraints.ConstrainHeight(this.linkButton.AsNative().Id, ViewGroup.LayoutParams.WrapContent);

            constraints.Connect(this.suggestiveViewsContainer.Id, (int)ConstraintSet.Top, this.linkButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(this.suggestiveViewsContainer.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            constraints.Connect(this.suggestiveViewsContainer.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            constraints.ConstrainHeight(this.suggestiveViewsContainer.Id, ViewGroup.LayoutParams.WrapContent);

            constraints.Connect(this.finishButton.AsNative().Id, (int)ConstraintSet.Top, this.suggestiveViewsContainer.Id, (int)ConstraintSet.Bottom, 10.dp());
            constraints.Connect(this.finishButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraints.Connect(this.finishButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
            // Pinning the finish button to the bottom makes the wrap-content layout end just below
            // it.
            constraints.Connect(this.finishButton.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.ConstrainHeight(this.finishButton.AsNative().Id, 58.dp());

            // Applying the constraints to root replaces the constraints of the views they name.
            constraints.ApplyTo(root);
        }

        protected override void OnKeyboardVisibilityChanged(bool isVisible)
        {
            base.OnKeyboardVisibilityChanged(isVisible);

            // 200dp of bottom padding while the keyboard is shown lets the lowest views scroll
            // clear of it. RequestLayout re-measures the layout with the new padding.
            this.layout.SetPadding(0, 0, 0, isVisible ? 200.dp() : 0);
            this.layout.RequestLayout();
        }

        private void ScrollToTopNative()
        {
            this.scrollView.SmoothScrollTo(0, 0);
        }
    }
}
