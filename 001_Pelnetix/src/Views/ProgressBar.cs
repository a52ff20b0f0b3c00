/*
 * Draws a bar whose inner child view widens to a fraction of the bar's width. Each Progress set
 * animates that width over 300 ms from the previously set value, and the rounded outline rebuilt
 * on layout clips the bar to a pill shape.
 */
using System;

using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class ProgressBar : XContainerView
    {
        public ProgressBar(Context context) : base(context)
        {
            Initialise();
            // Starts the child at zero width, since progress is still zero, and at full height via
            // -1.
            AddView(loadingView.AsNative(), (int)(Progress * Width), -1);
            ClipToOutline = true;
        }

        /// <summary>
        /// Last applied progress; the next animation starts from it.
        /// </summary>
        private float maxProgress;

        private void ReloadUINative()
        {
            var values = (progress <= maxProgress) ? new[] { maxProgress, progress } : new[] { maxProgress, Progress };
            maxProgress = Progress;
            var animator = ValueAnimator.OfFloat(values);
            animator.SetDuration(300);
            animator.Update += (sender, e) => {
                var value = (float)animator.AnimatedValue;
                var layoutParams = loadingView.AsNative().LayoutParameters;
                // Example: a value of 0.5 on a 400 px bar gives 200 px.
                var width = value * Width;
                layoutParams.Width = (int)width;
                loadingView.AsNative().LayoutParameters = layoutParams;
            };
            animator.Start();
        }

        private IContainerView loadingView;

        private float progress;

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            // Half the height as radius makes semicircular ends; it is rebuilt on each layout
            // because Height may change.
            OutlineProvider = new RoundedCornerOutlineProvider(Height / 2);
        }

        private void Initialise()
        {
            loadingView = this.CreateView<IContainerView>(view => { });
        }

        /// <summary>
        /// Colours the filled portion.
        /// </summary>
        public Colour BarBackgroundColour
        {
            get => loadingView.BackgroundColour;
            set => loadingView.BackgroundColour = value;
        }

        public float Progress
        {
            get => progress;
            set
            {
                progress = value;
                ReloadUINative();
            }
        }
    }
}
