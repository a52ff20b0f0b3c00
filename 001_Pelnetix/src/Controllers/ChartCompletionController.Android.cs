/*
 * Builds the Android view tree for the chart completion screen and runs its fade-in reveals.
 * OnViewLoadedNative adds the shared views made in SetupViews to a ConstraintLayout inside a
 * NestedScrollView. It then stacks them top to bottom: title, chart with a circular white
 * backdrop, subtitle, achievement and continue button. The shared controller calls the reveal
 * methods. The whole view fades in on load, and the achievement and continue button start Gone and
 * fully transparent until they are shown and faded in over 500 ms.
 */
using System;
using Android.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
    public partial class ChartCompletionController : ViewController
    {
        /// <summary>
        /// Root of the content; its generated Id is the anchor for every parent-relative constraint
        /// in ConfigureConstraintsNative.
        /// </summary>
        AndroidX.ConstraintLayout.Widget.ConstraintLayout layout;
        AndroidX.Core.Widget.NestedScrollView scrollView;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
            // Order matters: ConstraintSet.ApplyTo only affects views that are already children of
            // layout, so AddSubviews must run before the constraints are applied.
            AddSubviews();
            ConfigureConstraintsNative();
        }

        /// <summary>
        /// Uses the views that SetupViews creates, so those must exist before this runs; each goes
        /// into layout, layout goes into the scroll view, and the scroll view fills the
        /// controller's root view.
        /// </summary>
        public void AddSubviews()
        {
            layout = new AndroidX.ConstraintLayout.Widget.ConstraintLayout(App.Activity);
            // A generated Id is needed because every constraint refers to the parent by Id.
            layout.Id = Android.Views.View.GenerateViewId();

            scrollView = new AndroidX.Core.Widget.NestedScrollView(Activity);
            // Stretches the layout to at least the screen height, so the continue button's bottom
            // constraint reaches the bottom of the screen even when the content is short.
            scrollView.FillViewport = true;

            layout.AddViews(title.AsNative(), chartBackground.AsNative(), chartView, subtitle.AsNative(), continueButton.AsNative(), achievementView.AsNative());

            scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            View.AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            // Makes a tap anywhere on the content call ContinueActioned, the same handler as the
            // continue button, including before the button has been revealed.
            layout.Clickable = true;
            layout.Click += (s, e) => ContinueActioned(this, EventArgs.Empty);
        }

        public void ConfigureConstraintsNative()
        {
            // Each view's top is pinned to the bottom of the view above it, forming a vertical
            // column; left and right are pinned to layout with side padding, so widths follow the
            // screen.
            var constraints = new AndroidX.ConstraintLayout.Widget.ConstraintSet();
            var parent = layout;

            constraints.Connect(title.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, Constants.PaddingDoubled * 2);
            constraints.Connect(title.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Left, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Left, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Right, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Right, Constants.Padding2);
            constraints.ConstrainHeight(title.AsNative().Id, ViewGroup.LayoutParams.WrapContent);


            constraints.Connect(chartView.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, title.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(chartView.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Left, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Left);
            constraints.Connect(chartView.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Right, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Right);
            // The chart is a fixed 318dp square, centred horizontally because both its left and
            // right edges are pinned to the parent with no margin.
            constraints.ConstrainHeight(chartView.Id, 318.dp());
            constraints.ConstrainWidth(chartView.Id, 318.dp());

            // Centred on the chart at the same 318dp size, so it sits exactly behind it; it was
            // added before the chart in AddSubviews, so it is drawn underneath.
            constraints.CenterHorizontally(chartBackground.AsNative().Id, chartView.Id);
            constraints.CenterVertically(chartBackground.AsNative().Id, chartView.Id);
            constraints.ConstrainHeight(chartBackground.AsNative().Id, 318.dp());
            constraints.ConstrainWidth(chartBackground.AsNative().Id, 318.dp());


            constraints.Connect(subtitle.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, chartView.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Left, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Left, Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Right, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Right, Constants.Padding2);
            constraints.ConstrainHeight(subtitle.AsNative().Id, ViewGroup.LayoutParams.WrapContent);

            constraints.Connect(achievementView.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, subtitle.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(achievementView.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Left, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Left, Constants.Padding2);
            constraints.Connect(achievementView.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Right, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Right, Constants.Padding2);
            constraints.ConstrainHeight(achievementView.AsNative().Id, ViewGroup.LayoutParams.WrapContent);

            // With its top tied to achievementView and its bottom to layout, the 58dp button is
            // centred in the space between them; when achievementView is Gone it collapses, so the
            // button's top anchor falls just below the subtitle.
            constraints.Connect(continueButton.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(continueButton.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Left, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Left, Constants.Padding2);
            constraints.Connect(continueButton.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Right, layout.Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Right, Constants.Padding2);
            constraints.Connect(continueButton.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Top, achievementView.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintSet.Bottom, Constants.Padding);
            constraints.ConstrainHeight(continueButton.AsNative().Id, 58.dp());

            constraints.ApplyTo(parent);

            // Both start hidden and transparent, so RevealContinueButtonNative and
            // RevealAchievementNative can fade them in from zero.
            continueButton.AsNative().Visibility = Android.Views.ViewStates.Gone;
            continueButton.AsNative().Alpha = 0;

            // Gone rather than Invisible when there is no achievement, so it takes no space in the
            // column.
            achievementView.AsNative().Visibility = ShowsAchievement ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            achievementView.AsNative().Alpha = 0;

            // A corner radius of half the 318dp side, together with ClipToOutline, clips the
            // square background to a circle; the outline also shapes its elevation shadow.
            chartBackground.AsNative().OutlineProvider = new Views.RoundedCornerOutlineProvider(318.dp() / 2);
            chartBackground.AsNative().Elevation = 10.dp();
            chartBackground.AsNative().ClipToOutline = true;

            // A lower elevation would draw the chart beneath its 10dp backdrop; at equal
            // elevation, child order keeps the chart, added later, on top.
            chartView.AsNative().Elevation = 10.dp();
        }

        void AnimateViewNative()
        {
            // Fades the root view from the zero alpha set in SetupViews to fully opaque over 500
            // ms.
            View.Animate().SetDuration(500).Alpha(1).Start();
        }

        void RevealAchievementNative()
        {
            // Reapplies visibility from ShowsAchievement before fading in from the zero alpha set
            // in ConfigureConstraintsNative; the shared code calls this only when an achievement
            // exists, so here it becomes Visible.
            achievementView.AsNative().Visibility = ShowsAchievement ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            achievementView.AsNative().Animate().SetDuration(500).Alpha(1).Start();
            Pelnetix.Services.SoundsManager.Instance.PlaySound("certificate_reveal");
        }

        void RevealContinueButtonNative()
        {
            // Visibility must leave Gone first, otherwise the alpha animation would run on a view
            // that is not drawn.
            continueButton.AsNative().Visibility = Android.Views.ViewStates.Visible;
            continueButton.AsNative().Animate().SetDuration(500).Alpha(1).Start();
        }
    }
}
