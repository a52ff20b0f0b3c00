/*
 * Runs a first-launch onboarding screen on Android. An intro Lottie animation and staged captions
 * come first, then a pager of videos with one progress bar per video, and it ends by marking
 * onboarding done and switching the app to sign-up/sign-in. OnViewLoadedShared builds the buttons,
 * labels, bars and videos from AppData.OnboardingItems, and OnViewLoadedNative then places them in
 * a ConstraintLayout and wires each video's progress to its bar. When the view appears,
 * FirstAnimationSequence plays the wave and then the blinking animation while fading in captions,
 * and the first Next press runs SecondAnimationSequence, which reveals the pager and starts the
 * current video through HandlePageChange. Later Next presses advance the pager or dismiss on the
 * last page, Skip dismisses at once, and app foreground and background events restart or pause the
 * current video while the view is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using Com.Airbnb.Lottie;
using Pelnetix.Views;
using Java.Lang;
using Mixpanel;
using WelbeBex.Graphics;
using WelbeBex.Graphics.Icons;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Views.ViewGroup;
using static Android.Widget.FrameLayout;
using static Android.Widget.LinearLayout;
using Object = Java.Lang.Object;
using ProgressBar = Pelnetix.Views.ProgressBar;
using VideoView = Pelnetix.Views.VideoView;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Controllers
{
    public class OnboardingController : ViewController
    {
        #region Native Properties

        private ViewPager pagerView;

        private ConstraintLayout layout;

        private LottieAnimationView animView;

        private XContainerView progressBarsContainer;

        #endregion
        
        #region Shared Properties

        /// <summary>
        /// Parallel to videoViews: bar i shows the progress of video i. Both lists are filled
        /// together in OnViewLoadedShared, one entry per onboarding item, so their counts match and
        /// one index serves both.
        /// </summary>
        private readonly List<ProgressBar> progressBars = new List<ProgressBar>();

        private readonly List<VideoView> videoViews = new List<VideoView>();

        private BigButton nextButton;

        private BigButton skipButton;

        private ILabel title;

        private ILabel subtitle1;

        private ILabel subtitle2;

        #endregion

        #region View Lifecycle

        /// <summary>
        /// Depends on OnViewLoadedShared having run first, since it reads the buttons and labels
        /// and walks progressBars and videoViews. With empty lists the pager gets no pages and the
        /// bar row stays empty.
        /// </summary>
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            // Pager View
            pagerView = new ViewPager(Activity)
            {
                Id = View.GenerateViewId(),
                Adapter = new Adapter(videoViews.ToArray())
            };
            // The adapter holds an array copied by ToArray, so videos added to the list afterwards
            // would not become pages. Each page selection reruns HandlePageChange to finish, reset
            // and play the videos for the new position.
            pagerView.PageSelected += (a, b) => HandlePageChange();

            // Progress Bar Container
            progressBarsContainer = this.CreateView<XContainerView>();
            progressBarsContainer.AsNative().Id = View.GenerateViewId();
            var progressBars1 = new LinearLayout(Activity)
            {
                Orientation = LinearLayout.Horizontal
            };
            // Each bar is 50dp by 4dp and sits in one horizontal row, one bar per video.
            for (var i = 0; i < progressBars.Count; i++)
            {
                progressBars1.AddView(progressBars[i], 50.dp(), 4.dp(), config =>
                {
                    // Gives every bar after the first a 10dp left gap, so three items lay out as
                    // bar, gap, bar, gap, bar, about 170dp in all.
                    if (i > 0)
                    {
                        config.LeftMargin = 10.dp();
                    }
                });
                
                // The index reported back is the one passed to the VideoView constructor, which
                // equals its list position, so the update lands on the paired bar. The write is
                // posted through Async.DoOnMain so the bar is changed on the main thread whatever
                // thread reports progress.
                videoViews[i].ProgressChanged = (index, progress) =>
                {
                    Async.DoOnMain(() =>
                    {
                        progressBars[index].Progress = (float)progress;
                    });
                };
            }

            // -2 and -1 are the Android wrap-content and match-parent sizes, so the row keeps its
            // natural width, fills the container's height and is centred.
            progressBarsContainer.AsNative<FrameLayout>().AddView(progressBars1, -2, -1, config =>
            {
                config.Gravity = GravityFlags.Center;
            });

            // Constraints Layout
            layout = new ConstraintLayout(Activity);
            layout.Id = View.GenerateViewId();

            animView = new LottieAnimationView(App.Activity);
            animView.Id = View.GenerateViewId();

            var views = new View[]
            {
                animView,
                subtitle2.AsNative(),
                subtitle1.AsNative(),
                pagerView,
                progressBarsContainer,
                title.AsNative(),
                nextButton,
                skipButton
            };
            // The views are added before ConfigureConstraintsNative runs, because the
            // ConstraintSet refers to children by the Ids generated above and applies only to
            // children already present.
            layout.AddViews(views);
            View.AddView(layout, -1, -1);
            ConfigureConstraintsNative();
            
            // Pause/Resume
            App.Instance.AppEnteredForeground += InstanceOnAppEnteredForeground;
            App.Instance.AppEnteredBackground += InstanceOnAppEnteredBackground;
        }
        
        /// <summary>
        /// Empties the root view, taking the layout and every child with it, and detaches the
        /// foreground and background handlers added in OnViewLoadedNative.
        /// </summary>
        public override void OnViewUnloadedNative()
        {
            base.OnViewUnloadedNative();

            foreach (var _ in videoViews)
            {
                ((ViewGroup)View).RemoveAllViews();   
            }

            App.Instance.AppEnteredForeground -= InstanceOnAppEnteredForeground;
            App.Instance.AppEnteredBackground -= InstanceOnAppEnteredBackground;
        }
        
        /// <summary>
        /// Builds a bottom-up stack: skip at the bottom, next directly above it, the bar row above
        /// next, and the pager above the bars. The Lottie view fills the space from the top of the
        /// screen down to the pager.
        /// </summary>
        private void ConfigureConstraintsNative()
        {
            var constraints = new ConstraintSet();
            constraints.Connect(skipButton.AsNative().Id, (int)ConstraintAnchor.Bottom, layout.Id, (int)ConstraintAnchor.Bottom, Constants.Padding2);
            constraints.Connect(skipButton.AsNative().Id, (int) ConstraintAnchor.Left, layout.Id, (int) ConstraintAnchor.Left, Constants.PaddingDoubled);
            constraints.Connect(skipButton.AsNative().Id, (int) ConstraintAnchor.Right, layout.Id, (int) ConstraintAnchor.Right, Constants.PaddingDoubled);
            constraints.ConstrainHeight(skipButton.AsNative().Id, 58.dp());

            constraints.Connect(nextButton.AsNative().Id, (int) ConstraintAnchor.Bottom, skipButton.AsNative().Id, (int) ConstraintAnchor.Top);
            constraints.Connect(nextButton.AsNative().Id, (int) ConstraintAnchor.Left, layout.Id, (int) ConstraintAnchor.Left, Constants.PaddingDoubled);
            constraints.Connect(nextButton.AsNative().Id, (int) ConstraintAnchor.Right, layout.Id, (int) ConstraintAnchor.Right, Constants.PaddingDoubled);
            constraints.ConstrainHeight(nextButton.AsNative().Id, 58.dp());
            
            constraints.Connect(progressBarsContainer.Id, (int) ConstraintAnchor.Bottom, nextButton.AsNative().Id, (int) ConstraintAnchor.Top, Constants.Padding2);
            constraints.Connect(progressBarsContainer.Id, (int) ConstraintAnchor.Left, layout.Id, (int) ConstraintAnchor.Left, Constants.PaddingDoubled);
            constraints.Connect(progressBarsContainer.Id, (int) ConstraintAnchor.Right, layout.Id, (int) ConstraintAnchor.Right, Constants.PaddingDoubled);
            constraints.ConstrainHeight(progressBarsContainer.Id, 4.dp());
            
            constraints.Connect(pagerView.Id, (int) ConstraintAnchor.Bottom, progressBarsContainer.Id, (int) ConstraintAnchor.Top, Constants.Padding2);
            constraints.Connect(pagerView.Id, (int) ConstraintAnchor.Left, layout.Id, (int) ConstraintAnchor.Left);
            constraints.Connect(pagerView.Id, (int) ConstraintAnchor.Right, layout.Id, (int) ConstraintAnchor.Right);
            // The pager spans the full width and is as tall as the screen is wide, so on a 1080 px
            // wide screen it is a 1080 by 1080 px square.
            constraints.ConstrainHeight(pagerView.Id, Bootstrapper.HostInfo.ScreenWidthPixels);

            constraints.Connect(animView.Id, (int)ConstraintAnchor.Top, layout.Id, (int)ConstraintAnchor.Top);
            constraints.Connect(animView.Id, (int)ConstraintAnchor.Bottom, pagerView.Id, (int)ConstraintAnchor.Top);
            // The Lottie view is 210dp wide and centred on the pager, between the layout top and
            // the pager top.
            constraints.CenterHorizontally(animView.Id, pagerView.Id);
            constraints.ConstrainWidth(animView.Id, 210.dp());
            
            // The title and subtitle1 share the same anchor, 'Padding2' below the pager top, so
            // they overlap. The animation fades the title out before subtitle1 fades in.
            constraints.Connect(title.AsNative().Id, (int) ConstraintAnchor.Top, pagerView.Id, (int) ConstraintAnchor.Top, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int) ConstraintAnchor.Left, layout.Id, (int) ConstraintAnchor.Left, Constants.Padding);
            constraints.Connect(title.AsNative().Id, (int) ConstraintAnchor.Right, layout.Id, (int) ConstraintAnchor.Right, Constants.Padding);
            constraints.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);
            
            constraints.Connect(subtitle1.AsNative().Id, (int)ConstraintAnchor.Top, pagerView.Id, (int)ConstraintAnchor.Top, Constants.Padding2);
            constraints.Connect(subtitle1.AsNative().Id, (int)ConstraintAnchor.Left, layout.Id, (int)ConstraintAnchor.Left, Constants.Padding);
            constraints.Connect(subtitle1.AsNative().Id, (int)ConstraintAnchor.Right, layout.Id, (int)ConstraintAnchor.Right, Constants.Padding);
            constraints.ConstrainHeight(subtitle1.AsNative().Id, ConstraintSet.WrapContent);

            // Subtitle2 hangs below subtitle1 and follows it whenever subtitle1 moves or changes
            // height.
            constraints.Connect(subtitle2.AsNative().Id, (int)ConstraintAnchor.Top, subtitle1.AsNative().Id, (int)ConstraintAnchor.Bottom, Constants.Padding2);
            constraints.Connect(subtitle2.AsNative().Id, (int)ConstraintAnchor.Left, layout.Id, (int)ConstraintAnchor.Left, Constants.Padding);
            constraints.Connect(subtitle2.AsNative().Id, (int)ConstraintAnchor.Right, layout.Id, (int)ConstraintAnchor.Right, Constants.Padding);
            constraints.ConstrainHeight(subtitle2.AsNative().Id, ConstraintSet.WrapContent);

            constraints.ApplyTo(layout);
        }

        #endregion
        
        #region Native Animations

        private int CurrentPanelNative => pagerView.CurrentItem;

        /// <summary>
        /// Stays false until the first Next press. That press only runs SecondAnimationSequence and
        /// does not move the pager.
        /// </summary>
        private bool firstNextClicked = false;
        
        /// <summary>
        /// Starts with everything but the Lottie view transparent, and the Lottie view enlarged 1.5
        /// times and pushed 300 px down. After the wave animation ends, the title fades in and out
        /// over 600 ms each, then the next button and subtitle1 appear, and then subtitle2.
        /// </summary>
        private void FirstAnimationSequence()
        {
            var initialTranslation = 450;
            animView.ScaleX = 1.5f;
            animView.ScaleY = 1.5f;
            animView.TranslationY = 300;

            pagerView.Alpha = 0;
            progressBarsContainer.Alpha = 0;
            skipButton.Alpha = 0;
            nextButton.Alpha = 0;

            title.AsNative().Alpha = 0;
            subtitle1.AsNative().Alpha = 0;
            subtitle2.AsNative().Alpha = 0;
            nextButton.Alpha = 0;
            
            // The captions are pushed 450 px below their constrained spot only once the wave
            // finishes, so their later animations start from there.
            PlayWaveAnimation(() =>
            {
                title.AsNative().TranslationY = initialTranslation;
                subtitle1.AsNative().TranslationY = initialTranslation;
                subtitle2.AsNative().TranslationY = initialTranslation;
                
                // Switches the Lottie view to its looping second segment before the captions
                // begin, so the blinking continues under them.
                PlayBlinkingAnimation();
                
                var titleAnimation = title.AsNative().Animate();
                titleAnimation.Alpha(1);
                titleAnimation.SetDuration(600);
                titleAnimation.WithEndAction(new Runnable(() =>
                {
                    var titleAnimation2 = title.AsNative().Animate();
                    titleAnimation2.Alpha(0);
                    titleAnimation2.SetDuration(600);
                    titleAnimation2.WithEndAction(new Runnable(() =>
                    {
                        nextButton.AsNative().Animate().Alpha(1).SetDuration(600).Start();
                        subtitle1.AsNative().Animate().Alpha(1).SetDuration(600).Start();
                        var animation2 = subtitle1.AsNative().Animate();
                        // 450 - 50 gives 400, so subtitle1 rises only 50 px from its pushed-down
                        // spot and still ends 400 px below its constraint. Subtitle2 repeats this
                        // once subtitle1 stops.
                        animation2.TranslationY(initialTranslation - 50);
                        animation2.SetDuration(600);
                        animation2.WithEndAction(new Runnable(() =>
                        {
                            subtitle2.AsNative().Animate().Alpha(1).SetDuration(600).Start();
                            subtitle2.AsNative().Animate().TranslationY(initialTranslation - 50).SetDuration(600).Start();
                        }));
                    }));
                }));
            });
        }

        /// <summary>
        /// Removes both subtitles from layout and shrinks the Lottie view from the 1.5 scale set
        /// earlier to 0.75 over 600 ms. Alongside this it bounces vertically from 300 to -50, 25
        /// and then 0 px, taking 300 + 200 + 200 = 700 ms.
        /// </summary>
        private void SecondAnimationSequence()
        {
            subtitle1.AsNative().Visibility = ViewStates.Gone;
            subtitle2.AsNative().Visibility = ViewStates.Gone;
            nextButton.AsNative().Alpha = 0;
            
            animView.Animate().ScaleX(0.75f).SetDuration(600).Start();
            animView.Animate().ScaleY(0.75f).SetDuration(600).Start();
            animView.Animate().TranslationY(-50).SetDuration(300).WithEndAction(new Runnable(() =>
            {
                animView.Animate().TranslationY(25).SetDuration(200).WithEndAction(new Runnable(() =>
                {
                    animView.Animate().TranslationY(0).SetDuration(200).WithEndAction(new Runnable(() =>
                    {
                        pagerView.Animate().Alpha(1).SetDuration(600).Start();
                        progressBarsContainer.Animate().Alpha(1).SetDuration(600).Start();
                        skipButton.Animate().Alpha(1).SetDuration(600).Start();
                        nextButton.Animate().Alpha(1).SetDuration(600).Start();
                        pagerView.Alpha = 1;
                        progressBarsContainer.Alpha = 1;
                        skipButton.Alpha = 1;
                        // Only after the next button's fade ends does HandlePageChange run, so the
                        // first video starts once the pager and controls are visible.
                        nextButton.AsNative().Animate().Alpha(1).SetDuration(600).WithEndAction(new Runnable(() =>
                        {
                            HandlePageChange();
                        }));
                    }));
                }));
            }));
        }

        /// <summary>
        /// With three pages, current 0 or 1 satisfies 2 &gt; current and scrolls on with animation,
        /// while current 2 dismisses onboarding instead.
        /// </summary>
        private void ScrollToNextPanelNative()
        {
            if (pagerView.Adapter.Count - 1 > pagerView.CurrentItem)
            {
                var currentIndex = pagerView.CurrentItem;
                pagerView.SetCurrentItem(currentIndex + 1, true);
            }
            else
            {
                DismissOnboarding(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Videos before the current page are finished and the rest are reset without playing. Then
        /// only the current one restarts, so with three videos on page 1 video 0 ends, and videos 1
        /// and 2 reset before video 1 plays.
        /// </summary>
        private void HandlePageChange()
        {
            for (var i = 0; i < videoViews.Count; i++)
            {
                if (i < CurrentPanel)
                {
                    videoViews[i].Finish();
                }
                else
                {
                    videoViews[i].ResetDontPlay();
                }
            }
            
            // ElementAtOrDefault yields null for a position past the list, and the
            // null-conditional call then does nothing.
            videoViews.ElementAtOrDefault(CurrentPanel)?.ResetAndPlay();   
            // Progress is one-based, so page 0 reports 1.
            Mixpanel.Instance.Track("Presentation Screen Viewed", new
            {
                Mixpanel.Instance.DistinctId,
                Progress = CurrentPanel + 1
            });
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Load errors are caught here and only
        /// logged. In that case completion is never called, and the subtitles and next button are
        /// shown directly.
        /// </summary>
        public async void PlayWaveAnimation(Action completion)
        {
            string animationName = "animation_blinking_wave";

            try
            {
                // Reads the JSON from the app assets under 'Lottie/' as a string. The asset name
                // also serves as the cache key for the composition.
                using var stream = new StreamReader(Application.Context.Assets.Open($"Lottie/{animationName}.json"));
                var animationString = await stream.ReadToEndAsync();
                    
                animView.SetAnimationFromJson(animationString, animationName);
                animView.Loop(false);
                    
                // Limits playback to the first segment. PlayBlinkingAnimation starts its range at
                // the same '00:00:02:50' marker, so the two segments meet end to start.
                var (minProgress, maxProgress) = animView.AnimationProgressForFrame("00:00:00:00", "00:00:02:50");
                animView.SetMinAndMaxProgress(minProgress, maxProgress);
                    
                animView.PlayAnimation();
                // The listener is attached after PlayAnimation. When the bounded, non-looping run
                // ends, it calls completion, which drives the whole caption sequence.
                animView.AddAnimatorListener(new AnimationFinishingListener(() =>
                {
                    completion();
                }));
            }
            catch (System.Exception e)
            {
                Log.Debug($"Failed to load Lottie animation '{animationName}'.", e);
                subtitle1.AsNative().Alpha = 1;
                subtitle2.AsNative().Alpha = 1;
                nextButton.Alpha = 1;
            }
        }

        /// <summary>
        /// Loops the second segment indefinitely until something else changes the range or looping
        /// on the view. It is called from the wave's completion, after its JSON is loaded.
        /// </summary>
        public void PlayBlinkingAnimation()
        {
            animView.Loop(true);

            var (minProgress, maxProgress) = animView.AnimationProgressForFrame("00:00:02:50", "00:00:04:59");
            animView.SetMinAndMaxProgress(minProgress, maxProgress);

            animView.PlayAnimation();
        }

        #endregion

        #region Native Actions
        
        /// <summary>
        /// White navigation bar and white tint, with dark status-bar content to suit the white
        /// background set in OnViewLoadedShared.
        /// </summary>
        public override WelbeBex.Xplat.UI.Colour NavigationBarBackgroundColour => WelbeBex.Xplat.UI.Colour.White;

        public override WelbeBex.Xplat.UI.Colour NavigationBarTintColour => WelbeBex.Xplat.UI.Colour.White;

        public override bool StatusBarHasLightContent => false;

        /// <summary>
        /// The current page index as held by the pager, zero-based.
        /// </summary>
        private int CurrentPanel => CurrentPanelNative;
        
        /// <summary>
        /// On return to the foreground the current video restarts from its beginning rather than
        /// resuming where it paused.
        /// </summary>
        private void InstanceOnAppEnteredForeground(object sender, EventArgs e)
        {
            videoViews.ElementAtOrDefault(CurrentPanel)?.ResetAndPlay(); 
        }

        private void InstanceOnAppEnteredBackground(object sender, EventArgs e)
        {
            videoViews.ElementAtOrDefault(CurrentPanel)?.Pause();
        }
        
        #endregion

        #region Shared Lifecycle

        /// <summary>
        /// Creates the cross-platform views and the paired bar and video lists that
        /// OnViewLoadedNative later arranges. Each onboarding item adds one bar and one video.
        /// </summary>
        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            
            View.BackgroundColour = WelbeBex.Xplat.UI.Colour.White;

            // The Next press is routed to NextActioned, which runs the second animation on its
            // first call and handles paging after that.
            nextButton = this.CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.FilledWhite;
                view.Text = Strings.OnboardingNextButtonTitle;
                view.Actioned += NextActioned;
            });

            skipButton = this.CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.FilledWhite;
                view.Text = "Skip";
                view.TextColour = BrandColour.Stone3;
                view.Actioned += SkipActioned;
            });

            title = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Orange1;
                view.Text = "Hi! I'm Pelnetix";
                // All three labels start transparent, and only the animation sequences or the
                // load-failure path make them visible.
                view.AsNative().Alpha = 0;
            });

            subtitle1 = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Orange1;
                view.Text = "Human skills development takes time & practise.";
                view.AsNative().Alpha = 0;
            });
            
            subtitle2 = this.CreateView<ILabel>(view =>
            {
                view.AsNative().Alpha = 0;
                view.Font = BrandFont.MuliRegular(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Orange1;
                view.Text = "I'm here to get you started & open up your pathway to success.";
            });
            
            var progressBarIndex = 0;
            foreach (var item in AppData.OnboardingItems)
            {
                var progressBar = this.CreateView<ProgressBar>(bar =>
                {
                    bar.BarBackgroundColour = BrandColour.Orange1;
                    bar.BackgroundColour = BrandColour.Stone4;
                });
                progressBars.Add(progressBar);

                // The running index passed here comes back through ProgressChanged and selects the
                // matching bar, so item n maps to bar n.
                var videoView = new VideoView(item.VideoURL, progressBarIndex);
                videoViews.Add(videoView);

                progressBarIndex += 1;
            }
        }

        /// <summary>
        /// Every appearance logs analytics and restarts FirstAnimationSequence, which again hides
        /// the controls and replays the intro.
        /// </summary>
        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            
            AnalyticsHelper.LogScreenView("Onboarding");
            
            Mixpanel.Instance.Track("Connect Screen Viewed", new
            {
                App.Instance.OperatingSystemName,
                Mixpanel.Instance.DistinctId
            });
                        
            FirstAnimationSequence();
        }
        
        #endregion

        #region Shared Actions

        /// <summary>
        /// The first press only reveals the pager. After that, on the last page (index Count - 1,
        /// so 2 of 3) the press dismisses, and on earlier pages it advances one page.
        /// </summary>
        private void NextActioned(object sender, EventArgs e)
        {
            if (firstNextClicked == false)
            {
                SecondAnimationSequence();
                firstNextClicked = true;
                return;
            }
            
            if (CurrentPanel == progressBars.Count - 1)
            {
                DismissOnboarding(this, EventArgs.Empty);
            }
            else
            {
                ScrollToNextPanelNative();
            }
        }
        
        /// <summary>
        /// Logs the skip, then dismisses from any page without playing the remaining videos.
        /// </summary>
        private void SkipActioned(object sender, EventArgs e)
        {
            Mixpanel.Instance.Track("Presentation Screen Skipped", new
            {
                App.Instance.OperatingSystemName,
                Mixpanel.Instance.DistinctId
            });
            
            DismissOnboarding(this, EventArgs.Empty);
        }

        /// <summary>
        /// Marks onboarding done and switches app state first. It then runs both unload methods
        /// itself, which unsubscribes the app events and clears the views, and disposes the
        /// controller last.
        /// </summary>
        private void DismissOnboarding(object sender, EventArgs e)
        {
            Settings.OnboardingCompleted = true;
            App.Instance.SwitchToState(App.State.SignUpSignIn);
            OnViewUnloadedShared();
            OnViewUnloadedNative();
            this.DisposeUsingReflection();
        }
        #endregion
        
        #region Pager Adapter

        /// <summary>
        /// Serves prebuilt VideoViews as pages, so paging reuses the same instances rather than
        /// creating new ones.
        /// </summary>
        private class Adapter : PagerAdapter
        {
            private VideoView[] Views { get; set; } = new VideoView[0];

            public Adapter(VideoView[] panels)
            {
                Views = panels;
            }

            public override int Count => Views.Length;

            /// <summary>
            /// The page view itself is returned as the key object, which lets IsViewFromObject
            /// match by identity.
            /// </summary>
            public override Object InstantiateItem(ViewGroup container, int position)
            {
                var panel = Views[position];
                
                container.AddView(panel, -1, -1);
                return panel;
            }

            /// <summary>
            /// Removes the page from the pager but keeps it in the array, so the same view is added
            /// back when the page is instantiated again.
            /// </summary>
            public override void DestroyItem(ViewGroup container, int position, Object @object)
            {
                var panel = Views[position];
                container.RemoveView(panel);
            }

            public override bool IsViewFromObject(View view, Object @object)
            {
                return view == @object;
            }
        }

        #endregion
    }
}
