/*
 * Shows a rounded, raised info card with a Lottie animation icon at left, a description label, and
 * an optional underlined, tappable subtitle under the label. The constructor hides the icon at
 * scale 0 and the label at alpha 0, and lays out the card with the subtitle Gone. Configure stores
 * the config, starts loading the animation JSON from assets without waiting, sets the text, shows
 * and re-anchors the subtitle when one is given, and after 0.3 seconds calls PlayAnimation.
 * PlayAnimation grows the icon, then fades in the label and plays the animation, clipped to a
 * frame range when both frames are set. Taps on the subtitle are raised again as SubtitleActioned.
 */
using System;
using System.IO;
using Android.Runtime;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Com.Airbnb.Lottie;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Java.Lang;
using Android.Widget;

namespace Pelnetix.Views
{
    public class DashboardInfoView : XContainerView
    {
        /// <summary>
        /// Raised with this card as sender and EventArgs.Empty each time the subtitle button is
        /// actioned.
        /// </summary>
        public event EventHandler SubtitleActioned;

        private LottieAnimationView animationView;
        private ConstraintLayout constraintLayout;
        /// <summary>
        /// Stays null until Configure; SetAnimation and PlayAnimation both read it, so Configure
        /// must run before either.
        /// </summary>
        private Config config;
        private ILabel label;
        private ITextButton subtitle;

        public DashboardInfoView(Android.Content.Context context) : base(context)
        {
            Initialise();

            animationView = new LottieAnimationView(Context);
            // A zero-duration scale to 0 hides the icon at once, so PlayAnimation can grow it from
            // nothing.
            animationView.Animate().ScaleX(0f).ScaleY(0f).SetDuration(0).Start();

            // Likewise starts the label fully transparent, ready for the fade in PlayAnimation.
            label.AsNative().Animate().Alpha(0f).SetDuration(0).Start();

            constraintLayout = new ConstraintLayout(context);
            constraintLayout.Id = View.GenerateViewId();
            constraintLayout.Id = View.GenerateViewId();
            AddView(constraintLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            constraintLayout.AddViews(animationView, label.AsNative(), subtitle.AsNative());

            this.AsNative().ClipToOutline = true;
            this.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            this.AsNative().Elevation = 5.dp();

            subtitle.AsNative<XTextButton>().Gravity = GravityFlags.Left; // just in this class

            SetConstraints();
        }

        /// <summary>
        /// Puts a 35dp icon at top left and stretches the label from the icon to the right edge,
        /// tied to both top and bottom; the subtitle is tied only to the sides and bottom until
        /// UpdateUINative gives it a top.
        /// </summary>
        private void SetConstraints()
        {
            var constraintSet = new ConstraintSet();
            var root = constraintLayout;

            // Animation
            constraintSet.Connect(animationView.Id, ConstraintSet.Top, root.Id, ConstraintSet.Top, Constants.Padding);
            constraintSet.Connect(animationView.Id, ConstraintSet.Left, root.Id, ConstraintSet.Left, Constants.Padding);
            constraintSet.ConstrainWidth(animationView.Id, 35.dp());
            constraintSet.ConstrainHeight(animationView.Id, 35.dp());

            // Label
            constraintSet.Connect(label.AsNative().Id, ConstraintSet.Top, root.Id, ConstraintSet.Top, Constants.Padding);
            constraintSet.Connect(label.AsNative().Id, ConstraintSet.Left, animationView.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(label.AsNative().Id, ConstraintSet.Right, root.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(label.AsNative().Id, ConstraintSet.Bottom, root.Id, ConstraintSet.Bottom, Constants.Padding);
            constraintSet.ConstrainHeight(label.AsNative().Id, ConstraintSet.WrapContent);

            // Subtitle
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Left, animationView.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Right, root.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Bottom, root.Id, ConstraintSet.Bottom, Constants.Padding);
            constraintSet.ConstrainHeight(subtitle.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.ApplyTo(root);

            // Set after ApplyTo because ApplyTo also applies each constrained view's visibility
            // from the set, which is visible by default; Gone makes the subtitle take no space.
            subtitle.AsNative().Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Shows the subtitle and stacks it under the label: the label's bottom constraint is
        /// cleared and the subtitle's top is tied to the label's bottom. Visible is set before
        /// Clone so that the cloned set records it and ApplyTo does not hide the subtitle again.
        /// </summary>
        private void UpdateUINative()
        {
            subtitle.AsNative().Visibility = ViewStates.Visible;

            var constraintSet = new ConstraintSet(); 
            constraintSet.Clone(constraintLayout);

            constraintSet.Clear(label.AsNative().Id, ConstraintSet.Bottom);
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Top, label.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
           
            constraintSet.ApplyTo(constraintLayout);
        }

        /// <summary>
        /// async void: the caller resumes at the first await, so exceptions are caught here; for
        /// AnimationName "Star" the asset read is "Lottie/Star.json", and the name is passed on as
        /// Lottie's cache key. A missing asset or bad JSON is only logged, leaving the icon with no
        /// animation.
        /// </summary>
        private async void SetAnimation()
        {
            try
            {
                // using var disposes the reader and the asset stream when the try block ends.
                using var inputStream = new StreamReader(global::Android.App.Application.Context.Assets.Open($"Lottie/{config.AnimationName}.json"));
                var json = await inputStream.ReadToEndAsync();
                animationView.SetAnimationFromJson(json, config.AnimationName);
            }
            catch (System.Exception exception)
            {
                Log.Debug($"Failed to load Lottie animation '{config.AnimationName}'.", exception);
            }
        }

        private void Initialise()
        {
            label = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Fill;
                view.TextColour = BrandColour.Cranberry1;
                view.Font = BrandFont.MuliRegular(16);
            });

            subtitle = this.CreateView<ITextButton>(view =>
            {
                view.TextColour = BrandColour.Cranberry1;
                view.HighlightedTextColour = BrandColour.Cranberry1.WithAlpha(0.5);
                view.HighlightedBackgroundColour = Colour.Transparent;
                view.Font = BrandFont.MuliRegular(16);
                view.BorderWidth = 0;
                view.Actioned += (s, e) =>
                {
                    SubtitleActioned?.Invoke(this, EventArgs.Empty);
                };
            });
        }

        public void Configure(Config config)
        {
            this.config = config;
            // Not awaited, so the text below is set while the JSON may still be loading.
            SetAnimation();
            label.Text = config.Description;

            // With a null Subtitle the subtitle stays Gone and the label keeps filling the card
            // down to its bottom.
            if (config.Subtitle != null)
            {
                // Underlined in the normal text colour, with a half-transparent colour for the
                // highlighted state.
                subtitle.SetUnderlinedAttributedButtonText(config.Subtitle, subtitle.TextColour, subtitle.TextColour.WithAlpha(0.5));
                UpdateUINative();
            }

            // Start animation after this dashboard item has been added into the collection and laid out (i.e. hacky way to make it look better)
            Async.DoAfter(0.3, () =>
            {
                PlayAnimation();
            });

        }

        /// <summary>
        /// Scales the icon to full size over 750ms; the end action then fades the label in over
        /// 750ms and starts the Lottie playback.
        /// </summary>
        public void PlayAnimation()
        {
            animationView.Animate().ScaleX(1f).ScaleY(1f).SetDuration(750).WithEndAction(new Runnable(() =>
            {
                label.AsNative().Animate().Alpha(1f).SetDuration(750).Start();

                // The frame values are strings; AnimationProgressForFrame turns them into a pair
                // of progress values, and without both frames the whole animation plays.
                if (config.StartFrame != null && config.EndFrame != null)
                {
                    var progress = Extensions.AnimationProgressForFrame(animationView, config.StartFrame, config.EndFrame);
                    animationView.SetMinAndMaxProgress(progress.Item1, progress.Item2);
                }

                animationView?.PlayAnimation();
            })).Start();
        }

        /// <summary>
        /// Plain settings passed to Configure; a null Subtitle means no subtitle is shown.
        /// </summary>
        public class Config
        {
            public string AnimationName { get; set; }
            public string Description { get; set; }
            public string Subtitle { get; set; }
            public string StartFrame { get; set; }
            public string EndFrame { get; set; }
        }
    }
}
