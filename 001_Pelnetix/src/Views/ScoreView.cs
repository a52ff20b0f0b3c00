/*
 * Builds a score badge on Android: a ring-shaped progress bar behind a constraint layout that
 * holds a value label, a units label, an optional Lottie animation, percentage labels and a tick
 * badge. The constructor builds the shared widgets, adds the ring, creates the native layouts,
 * nests the views and then applies the constraints for the chosen ScoreViewStyle. Callers set
 * Score, Value, Units, PrimaryColour and AnimationName, then call StartAnimation. StartAnimation
 * fills the ring, then either counts the value up straight away or first shows a completion
 * percentage. After that it may show a tick, then reveals the value through timed callbacks.
 * Value, Units and PrimaryColour re-run UpdateUI, which resizes the units font and re-applies the
 * container constraints.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Com.Airbnb.Lottie;
using Pelnetix.Services;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using System.IO;

namespace Pelnetix.Views
{

    /// <summary>
    /// Score badge whose subviews and constraints depend on the ScoreViewStyle passed at
    /// construction; the style cannot change afterwards because every branch reads it only while
    /// building.
    /// </summary>
    public class ScoreView : XContainerView
    {
        Android.Widget.ProgressBar progressBar;
        Activity Activity;
        ConstraintLayout layout;
        ConstraintLayout container;
        ConstraintSet containerConstraints;
        Drawable progressDrawable;
        LottieAnimationView animView;
        public IImageView tickView;
        public IContainerView tickViewContainer;
        public ILabel percentLabel;
        public ILabel completionPercentageLabel;
        private ScoreViewStyle Style;

        /// <summary>
        /// Fraction of completion; multiplying by 100 gives the ring progress and the counted
        /// percentage.
        /// </summary>
        private float _score;

        /// <summary>
        /// The order matters. CreateSubviews must create the labels before AddSubviewsNative nests
        /// them. The ring is added before the layout, so it is drawn beneath the labels.
        /// Constraints can only be applied once every view sits in its parent with an id.
        /// </summary>
        public ScoreView(ScoreViewStyle style) : base(App.Activity)
        {
            Style = style;
            Activity = App.Activity;
            CreateSubviews();
            SetupProgressDrawable();
            CreateSubviewsNative();
            AddSubviewsNative();
            ConfigureConstraints();
        }

        /// <summary>
        /// Takes the progress bar out of the background_ring layout resource and restyles it with
        /// this view's own drawables.
        /// </summary>
        void SetupProgressDrawable()
        {
            var inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            // Inflated with no root, so the bar gets no layout parameters from a parent here; they
            // are supplied by the AddView call below.
            var view = inflater.Inflate(Resource.Layout.background_ring, null);
            progressBar = view.FindViewById<Android.Widget.ProgressBar>(Resource.Id.progressBar);
            // Kept in a field so UpdateUINative can tint the filled part with PrimaryColour later.
            progressDrawable = Context.GetDrawable(Resource.Drawable.prefs_rounded_solid_bg) ;
            progressBar.Background = Context.GetDrawable(Resource.Drawable.prefs_rounded_3_bg);
            progressBar.ProgressDrawable = progressDrawable;

            // Android refuses to add a view that already has a parent, so the bar is detached from
            // the inflated layout before it is added to this view.
            if (progressBar.Parent is ViewGroup parent)
                parent.RemoveView(progressBar);

            // In Android layout parameters -1 means match parent, so the ring fills this view and
            // is centred.
            AddView(progressBar,-1, -1, (config) =>
            {
                config.Gravity = GravityFlags.Center;
            });
        }

        /// <summary>
        /// Creates the two nested constraint layouts and the Lottie view. Generated ids are needed
        /// because ConstraintSet addresses views only by id.
        /// </summary>
        void CreateSubviewsNative()
        {
           
            layout = new ConstraintLayout(Activity);
            layout.Id = View.GenerateViewId();
            // Clipping is turned off here, on the container and on this view itself, so children
            // can draw past their parent's bounds.
            layout.SetClipChildren(false);

            container = new ConstraintLayout(Activity);
            container.Id = View.GenerateViewId();
            container.SetClipChildren(false);
            // -2 is wrap content, so the container is sized by its children while the constrained
            // flags keep it within the outer layout.
            container.LayoutParameters = new ConstraintLayout.LayoutParams(-2, -2)
            {
                ConstrainedWidth = true,
                ConstrainedHeight = true,
            };

            animView = new LottieAnimationView(Context);
            // The animation loops for as long as it is shown.
            animView.Loop(true);

            SetClipChildren(false);
        }

        /// <summary>
        /// Nests the views by style: every style gets the value and units labels, Reward adds the
        /// animation and both percentage labels, and RewardNoRing adds only the animation.
        /// </summary>
        void AddSubviewsNative()
        {
            container.AddViews(
                valueLabel.AsNative(),
                unitsLabel.AsNative());
            if (Style == ScoreViewStyle.Reward)
            {

                container.AddViews(
                    animView,
                    percentLabel.AsNative(),
                    completionPercentageLabel.AsNative());
            }

            if(Style == ScoreViewStyle.RewardNoRing)
            {


                container.AddViews(
                    animView);
            }

            // The tick badge sits beside the container in the outer layout, not inside it, so it
            // can be centred over the whole view.
            layout.AddViews(
                container,
                tickViewContainer.AsNative(),
                tickView.AsNative());

            AddView(layout, -1, -1);

            // Outside TimeRemaining the value label has a coloured background, so its corners are
            // rounded with a 5 dp outline.
            if(Style != ScoreViewStyle.TimeRemaining)
            {
                valueLabel.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(DroidExtensions.dp(5));
                valueLabel.AsNative().ClipToOutline = true;
            }

        }

        /// <summary>
        /// Centres the container and the tick badge in the outer layout, then builds the
        /// style-specific containerConstraints, which UpdateUINative keeps and edits later.
        /// </summary>
        void ConfigureConstraints()
        {
            var constraints = new ConstraintSet();

            constraints.ConstrainHeight(container.Id, ConstraintSet.WrapContent);
            constraints.ConstrainWidth(container.Id, ConstraintSet.WrapContent);



            constraints.Connect(container.Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            constraints.Connect(container.Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);
            constraints.Connect(container.Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start);
            constraints.Connect(container.Id, ConstraintSet.End, layout.Id, ConstraintSet.End);

            // The tick container is pinned on all four sides, so it is centred in the outer
            // layout.
            constraints.Connect(tickViewContainer.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            constraints.Connect(tickViewContainer.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start);
            constraints.Connect(tickViewContainer.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End);
            constraints.Connect(tickViewContainer.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);


            // Padding2 on each side insets the tick image from its coloured backing.
            constraints.Connect(tickView.AsNative().Id, ConstraintSet.Top, tickViewContainer.AsNative().Id, ConstraintSet.Top, Constants.Padding2);
            constraints.Connect(tickView.AsNative().Id, ConstraintSet.Start, tickViewContainer.AsNative().Id, ConstraintSet.Start, Constants.Padding2);
            constraints.Connect(tickView.AsNative().Id, ConstraintSet.End, tickViewContainer.AsNative().Id, ConstraintSet.End, Constants.Padding2);
            constraints.Connect(tickView.AsNative().Id, ConstraintSet.Bottom, tickViewContainer.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);

            constraints.ApplyTo(layout);

            // Both start as Gone, so the badge takes no space until ShowTickViewSequence makes it
            // visible.
            tickView.AsNative().Visibility = ViewStates.Gone;
            tickViewContainer.AsNative().Visibility = ViewStates.Gone;

            // Kept as a field rather than a local so UpdateUINative can change the bottom edge and
            // apply the set again.
            containerConstraints = new ConstraintSet();
            // TimeRemaining stacks the units above the value, both 150 dp wide; no animation is
            // placed.
            if (Style == ScoreViewStyle.TimeRemaining)
            {
                containerConstraints.Connect(unitsLabel.AsNative().Id, ConstraintSet.Top, container.Id, ConstraintSet.Top);
                containerConstraints.ConstrainHeight(unitsLabel.AsNative().Id, ConstraintSet.WrapContent);
                containerConstraints.ConstrainWidth(unitsLabel.AsNative().Id, DroidExtensions.dp(150));
                containerConstraints.Connect(valueLabel.AsNative().Id, ConstraintSet.Top, unitsLabel.AsNative().Id, ConstraintSet.Bottom);
                containerConstraints.Connect(valueLabel.AsNative().Id, ConstraintSet.Bottom, container.Id, ConstraintSet.Bottom);
                containerConstraints.ConstrainHeight(valueLabel.AsNative().Id, ConstraintSet.WrapContent);
                containerConstraints.ConstrainWidth(valueLabel.AsNative().Id, DroidExtensions.dp(150));
            }

            // Reward stacks a 75 dp animation, the 60 dp value label 8 dp below it and the units
            // beneath. The large percentage and its caption are centred over the same area, and
            // StartAnimation fades between the two groups.
            if (Style == ScoreViewStyle.Reward)
            {

                containerConstraints.Connect(animView.Id, ConstraintSet.Top, container.Id, ConstraintSet.Top);
                containerConstraints.CenterHorizontally(animView.Id, container.Id);
                containerConstraints.ConstrainWidth(animView.Id, DroidExtensions.dp(75));
                containerConstraints.ConstrainHeight(animView.Id, DroidExtensions.dp(75));

                containerConstraints.Connect(valueLabel.AsNative().Id, ConstraintSet.Top, animView.Id, ConstraintSet.Bottom, DroidExtensions.dp(8));

                containerConstraints.CenterHorizontally(valueLabel.AsNative().Id, container.Id);
                containerConstraints.ConstrainWidth(valueLabel.AsNative().Id, DroidExtensions.dp(60));
                containerConstraints.ConstrainHeight(valueLabel.AsNative().Id, ConstraintSet.WrapContent);

                containerConstraints.Connect(unitsLabel.AsNative().Id, ConstraintSet.Top, valueLabel.AsNative().Id, ConstraintSet.Bottom);
                containerConstraints.Connect(unitsLabel.AsNative().Id, ConstraintSet.Bottom, container.Id, ConstraintSet.Bottom);                
                containerConstraints.ConstrainWidth(unitsLabel.AsNative().Id, ConstraintSet.WrapContent);
                containerConstraints.ConstrainHeight(unitsLabel.AsNative().Id, ConstraintSet.WrapContent);
                containerConstraints.CenterHorizontally(unitsLabel.AsNative().Id, valueLabel.AsNative().Id);
                                

                containerConstraints.CenterVertically(percentLabel.AsNative().Id, container.Id);
                containerConstraints.CenterHorizontally(percentLabel.AsNative().Id, container.Id);
                containerConstraints.ConstrainHeight(percentLabel.AsNative().Id, ConstraintSet.WrapContent);
                containerConstraints.ConstrainWidth(percentLabel.AsNative().Id, ConstraintSet.WrapContent);

                containerConstraints.Connect(completionPercentageLabel.AsNative().Id, ConstraintSet.Top, percentLabel.AsNative().Id, ConstraintSet.Bottom);
                containerConstraints.CenterHorizontally(completionPercentageLabel.AsNative().Id, percentLabel.AsNative().Id);
                // The caption is tied to the container bottom with Padding, which keeps the
                // centred percentage group inside the container.
                containerConstraints.Connect(completionPercentageLabel.AsNative().Id, ConstraintSet.Bottom, container.Id, ConstraintSet.Bottom, Pelnetix.Constants.Padding);
                containerConstraints.ConstrainHeight(completionPercentageLabel.AsNative().Id, ConstraintSet.WrapContent);
                containerConstraints.ConstrainWidth(completionPercentageLabel.AsNative().Id, ConstraintSet.WrapContent);

            }
            else if(Style == ScoreViewStyle.RewardNoRing)
            {
                containerConstraints.Connect(animView.Id, ConstraintSet.Top, container.Id, ConstraintSet.Top);
                containerConstraints.CenterHorizontally(animView.Id, container.Id);
                containerConstraints.ConstrainWidth(animView.Id, DroidExtensions.dp(90));
                containerConstraints.ConstrainHeight(animView.Id, DroidExtensions.dp(90));

                containerConstraints.Connect(valueLabel.AsNative().Id, ConstraintSet.Top, animView.Id, ConstraintSet.Bottom, DroidExtensions.dp(8));

                containerConstraints.CenterHorizontally(valueLabel.AsNative().Id, container.Id);
                containerConstraints.ConstrainWidth(valueLabel.AsNative().Id, DroidExtensions.dp(60));
                containerConstraints.ConstrainHeight(valueLabel.AsNative().Id, ConstraintSet.WrapContent);

                containerConstraints.Connect(unitsLabel.AsNative().Id, ConstraintSet.Top, valueLabel.AsNative().Id, ConstraintSet.Bottom);
                containerConstraints.Connect(unitsLabel.AsNative().Id, ConstraintSet.Bottom, container.Id, ConstraintSet.Bottom);                
                containerConstraints.ConstrainWidth(unitsLabel.AsNative().Id, ConstraintSet.WrapContent);
                containerConstraints.ConstrainHeight(unitsLabel.AsNative().Id, ConstraintSet.WrapContent);
                containerConstraints.CenterHorizontally(unitsLabel.AsNative().Id, valueLabel.AsNative().Id);

            }
            // Styles with no branch above apply an empty set, so their labels keep only their
            // default placement in the container.
            containerConstraints.ApplyTo(container);

            
        }

        /// <summary>
        /// The tick backing gets a corner radius of half this view's height each time layout runs.
        /// The radius has to follow the size, so it cannot be set at construction.
        /// </summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            tickViewContainer.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(Height / 2);
            tickViewContainer.AsNative().ClipToOutline = true;
        }

        /// <summary>
        /// Reads Lottie/{name}.json from the app assets and loads it into the looping animation
        /// view.
        /// </summary>
        async void SetupAnimationNative(string name)
        {
            try
            {
                using (var stream = new StreamReader(Application.Context.Assets.Open($"Lottie/{name}.json")))
                {
                    var json = await stream.ReadToEndAsync();
                    animView.SetAnimationFromJson(json, name);

                }

            }
            catch (Exception e)
            {
                // A missing or unreadable asset is only logged, and execution goes on to the play
                // call below.
                Log.Debug($"Failed to load Lottie animation '{name}'.", e);
            }


            // Called whether or not the load succeeded, once the awaited read has finished or
            // failed.
            animView.PlayAnimation();
        }
        /// <summary>
        /// Counts the first run of digits in Value up from zero over 1000 ms and keeps the text
        /// around it. For example, Value "250 pts" becomes prefix "" and suffix " pts", and the
        /// label shows "0 pts" up to "250 pts". The score argument acts only as a gate: nothing
        /// happens when it is zero or less, and the target number comes from the text.
        /// </summary>
        void AnimateScoreNumber(int score)
        {
            if (score > 0)
            {
                var regex = new Regex(@"\d+");
                var match = regex.Match(Value);
                var fullText = Value;
                // When Value holds no digits the label is left unchanged.
                if (match.Success)
                {
                    var number = int.Parse(match.Value);
                    // Only the matched run is replaced. The text before and after it is kept as is.
                    var prefix = fullText.Substring(0, match.Index);
                    var nonNumeric = fullText.Substring(match.Index + match.Length);
                    var animator = ValueAnimator.OfInt(0, number);
                    animator.SetDuration(1000);
                    // Each frame rebuilds the whole label text from the captured prefix and
                    // suffix.
                    animator.Update += (sender, e) => valueLabel.Text = $"{prefix}{e.Animation.AnimatedValue}{nonNumeric}";

                    animator.Start();
                }
            }
        }

        /// <summary>
        /// Fills the ring from 0 to the rounded percentage over 1000 ms. Math.Round rounds halves
        /// to even, so a score of 0.756 targets 76 and 0.125 targets 12.
        /// </summary>
        void AnimateProgress()
        {
            var animator = ValueAnimator.OfInt(0, (int)Math.Round(_score * 100));
            animator.SetDuration(1000);
            animator.Update += (sender, e) => progressBar.Progress = (int)e.Animation.AnimatedValue;

            animator.Start();
        }

        /// <summary>
        /// Reapplies the colour and the ring visibility, and moves the container's bottom edge to
        /// the lowest label that is visible.
        /// </summary>
        void UpdateUINative()
        {
            // SrcAtop tints only the drawn pixels of the fill drawable with PrimaryColour.
            progressDrawable.SetColorFilter(PrimaryColour, PorterDuff.Mode.SrcAtop);
            progressBar.Visibility = Style != ScoreViewStyle.RewardNoRing? ViewStates.Visible:ViewStates.Gone;
            // Whitespace-only units count as empty: the units label is removed from layout and the
            // bottom is tied to the value label.
            if(string.IsNullOrWhiteSpace(unitsLabel.Text))
            {

                // The old bottom connection is cleared first, so the new one replaces it instead
                // of adding to it.
                containerConstraints.Clear(container.Id, ConstraintSet.Bottom);
                containerConstraints.Connect(container.Id, ConstraintSet.Bottom, valueLabel.AsNative().Id, ConstraintSet.Bottom);
                containerConstraints.ApplyTo(container);
                unitsLabel.AsNative().Visibility = ViewStates.Gone;
            }
            else
            {
                containerConstraints.Clear(container.Id, ConstraintSet.Bottom);
                containerConstraints.Connect(container.Id, ConstraintSet.Bottom, unitsLabel.AsNative().Id, ConstraintSet.Bottom);
                containerConstraints.ApplyTo(container);
                unitsLabel.AsNative().Visibility = ViewStates.Visible;
            }

            
        }
        

        /// <summary>
        /// Starts the reveal. The percentage-first path runs only when both flags are true;
        /// otherwise the percentage labels are hidden and the value counts up at once. The
        /// non-short-circuit &amp; still evaluates both flags, which are plain bools.
        /// </summary>
        public void StartAnimation(bool updatingScore, bool showsCompletionPercentageFirst = false)
        {
            // For example, a score of 0.8 gives 80; this number is passed on to the value counter
            // and gates it.
            var scoreInt = (int)Math.Round(_score * 100);
            if (Style != ScoreViewStyle.RewardNoRing)
            {
                AnimateProgress();

            }
            if (showsCompletionPercentageFirst & updatingScore)
            {

                // The value group is faded out but stays in layout, so ShowCompletionSequence can
                // fade it back in without moving anything.
                animView.Alpha = 0;
                valueLabel.AsNative().Alpha = 0;
                unitsLabel.AsNative().Alpha = 0;

                // Truncates instead of rounding, so 0.999 shows "99".
                percentLabel.Text = $"{(int)(Score * 100)}";
                percentLabel.IsHidden = false;
                percentLabel.AsNative().Alpha = 1;
                tickView.AsNative().Alpha = 0;
                tickViewContainer.AsNative().Alpha = 0;
                completionPercentageLabel.Text = preCompletionText;
                completionPercentageLabel.AsNative().Alpha = 1;

                // A score of exactly 1 gets the tick before the value; any other score goes
                // straight to the animated completion sequence.
                Async.DoAfter(1.5, () =>
                {
                    if (Score == 1)
                    {
                        ShowTickViewSequence(scoreInt);
                    }
                    else
                    {
                        ShowCompletionSequence(scoreInt, true);
                    }
                });

            }
            else
            {
                percentLabel.AsNative().Alpha = 0;
                completionPercentageLabel.AsNative().Alpha = 0;
                AnimateScoreNumber(scoreInt);
            }
        }

        /// <summary>
        /// Shows the tick badge and recolours the percentage labels, then fades the tick in over
        /// 500 ms and out again after a further 500 ms delay. It then hands over to
        /// ShowCompletionSequence with zero-length fades.
        /// </summary>
        private void ShowTickViewSequence(int score)
        {

            tickView.AsNative().Visibility = ViewStates.Visible;
            tickViewContainer.AsNative().Visibility = ViewStates.Visible;
            percentLabel.TextColour = BrandColour.Electric;
            completionPercentageLabel.TextColour = BrandColour.Electric;
            SoundsManager.Instance.PlaySound("check_chime");
            // The fade-out is started from the end action, so it only begins after the 500 ms
            // fade-in has finished.
            tickView.AsNative().Animate().Alpha(1f).SetDuration(500).WithEndAction(new Java.Lang.Runnable(() =>
            {
                tickView.AsNative().Animate().Alpha(0f).SetDuration(500).SetStartDelay(500);
            })).Start();
            tickViewContainer.AsNative().Animate().Alpha(1f).SetDuration(500).WithEndAction(new Java.Lang.Runnable(() =>
            {
                tickViewContainer.AsNative().Animate().Alpha(0f).SetDuration(500).SetStartDelay(500);

            })).Start();


            // With animated false the percentage labels vanish at once, because the tick badge has
            // already drawn attention.
            Async.DoAfter(1, () =>
            {
                ShowCompletionSequence(score, false);
            });

        }

        /// <summary>
        /// Restores the resting colours, fades the percentage labels out, and after the
        /// Async.DoAfter delay of 0.5 fades the value group in, plays a chime and counts the value
        /// up. With animated false every fade has a duration of 0 and completes at once.
        /// </summary>
        private void ShowCompletionSequence(int score, bool animated = true)
        {
            percentLabel.TextColour = BrandColour.Stone2;
            // Matches the units colour set in CreateSubviews, so the tick sequence does not leave
            // a colour change behind.
            unitsLabel.TextColour = Style != ScoreViewStyle.TimeRemaining ? BrandColour.Stone2 : BrandColour.Stone1;
            completionPercentageLabel.TextColour = BrandColour.Stone2;
            var duration = animated ? 500 : 0;
            percentLabel.AsNative().Animate().Alpha(0).SetDuration(duration).Start();
            completionPercentageLabel.AsNative().Animate().Alpha(0).SetDuration(duration).Start();
            Async.DoAfter(0.5, () =>
            {
                valueLabel.AsNative().Animate().Alpha(1).SetDuration(duration).Start();
                unitsLabel.AsNative().Animate().Alpha(1).SetDuration(duration).Start();
                animView.Animate().Alpha(1).SetDuration(duration).Start();
                SoundsManager.Instance.PlaySound("completion_chime");
                AnimateScoreNumber(score);
            });



        }

        // Mark: - Public

        public string AnimationName
        {
            // Write-only; each assignment starts a new asset load and playback.
            set
            {
                SetupAnimationNative(value);
            }
        }

        /// <summary>
        /// Plain storage with no UI update; the value is only read when StartAnimation runs.
        /// </summary>
        public float Score
        {
            get { return _score; }
            set
            {
                _score = value;
            }
        }

        /// <summary>
        /// Both text setters call UpdateUI, so the units font and the container's bottom edge
        /// follow every change of text.
        /// </summary>
        public string Value { get { return valueLabel.Text; } set { valueLabel.Text = value; UpdateUI(); } }

        public string Units { get { return unitsLabel.Text; } set { unitsLabel.Text = value; UpdateUI(); } }

        /// <summary>
        /// Default tint for the ring until a caller sets PrimaryColour.
        /// </summary>
        private Colour _primaryColour = BrandColour.Yellow2;

        public Colour PrimaryColour
        {
            get { return _primaryColour; }
            set
            {
                _primaryColour = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Caption shown under the large percentage during the percentage-first reveal.
        /// </summary>
        public string preCompletionText = "% COMPLETE";

        public ILabel valueLabel;
        public ILabel unitsLabel;

        /// <summary>
        /// Builds the cross-platform widgets before any native layout exists. Fonts and colours
        /// depend on the style: TimeRemaining gets larger orange value text on a transparent
        /// background, and other styles get white text on Electric.
        /// </summary>
        void CreateSubviews()
        {

            unitsLabel = CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.Text = "";
                // This font only lasts until the first UpdateUI, which replaces it with MuliLight
                // at 12 or 14.
                view.Font = Style != ScoreViewStyle.TimeRemaining ? BrandFont.MuliRegular(10) : BrandFont.MuliLight(12);
                view.TextColour = Style != ScoreViewStyle.TimeRemaining ? BrandColour.Stone2 : BrandColour.Stone1;
                view.HorizontalGravity = HorizontalGravity.Center;
            });

            valueLabel = CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.Text = "";
                view.Font = Style != ScoreViewStyle.TimeRemaining ? BrandFont.MuliBold(16) : BrandFont.MuliExtraBold(20);
                view.TextColour = Style != ScoreViewStyle.TimeRemaining ? Colour.White : BrandColour.Orange2;
                view.BackgroundColour = Style != ScoreViewStyle.TimeRemaining ? BrandColour.Electric : Colour.Transparent;
                view.HorizontalGravity = HorizontalGravity.Center;
            });


            completionPercentageLabel = CreateView<ILabel>(view =>
            {
                view.MaximumLines = 1;
                view.Text = "";
                view.Font = BrandFont.MuliRegular(12);
                view.TextColour = BrandColour.Stone2;
                view.HorizontalGravity = HorizontalGravity.Center;
            });


            percentLabel = CreateView<ILabel>(view =>
            {
                // Starts hidden; StartAnimation unhides it only on the percentage-first path.
                view.IsHidden = true;
                view.MaximumLines = 1;
                view.Text = "";
                view.Font = BrandFont.MuliBold(50);
                view.TextColour = BrandColour.Stone2;
                view.HorizontalGravity = HorizontalGravity.Center;
            });

            tickView = CreateView<IImageView>(view =>
            {
                // White tick over the Electric backing of tickViewContainer.
                view.Image = Image.FromBundle("tick_large").TintedImage(Colour.White);
                view.ScaleMode = ImageScaleMode.ScaleToFit;
                view.IsHidden = true;

            });
            tickViewContainer = CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.Electric;
                view.IsHidden = true;

            });


        }

        /// <summary>
        /// Shrinks the units text when the value is long: "12,345" has 6 characters and gets size
        /// 12, while "1,234" gets 14. It then reapplies the native state.
        /// </summary>
        void UpdateUI()
        {

            var unitsFontSize = Value.Length >= 6 ? 12 : 14;
            unitsLabel.Font = BrandFont.MuliLight(unitsFontSize);
            UpdateUINative();

        }
    }
}
