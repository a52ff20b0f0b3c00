/*
 * Shows a launch screen with a logo, a loading message, a looping spinner and a rotating quote
 * card while app data loads. When loading ends it moves the app to the main, sign-in or onboarding
 * state. OnViewLoadedShared creates the views, OnViewLoadedNative lays them out in a vertical
 * stack, and OnAfterViewLoadedShared shows the first quote and starts loading. Quote rotation is a
 * callback chain: fade out, pick a random quote, fade in, then arm a 15-second timer whose handler
 * starts the chain again. quoteCycleTimer is the shared state that CancelTimer clears to stop the
 * chain.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using Com.Airbnb.Lottie;
using WelbeBex.Xplat;
using static WelbeBex.Xplat.Bootstrapper;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Controllers
{
    public class LaunchController : ViewController
    {
        // Views

        private LinearLayout contentStack;

        /// <summary>
        /// Created in CreateSubviewsNative rather than through CreateView. It plays while loading
        /// and is paused when loading succeeds or fails.
        /// </summary>
        private LottieAnimationView spinnerView;

        private LinearLayout quoteStack;

        private XImageView logoImageView;

        private XLabel loadingLabel;

        /// <summary>
        /// A rounded, translucent card that hosts quoteStack, which holds the quote icon, the quote
        /// text and the credits.
        /// </summary>
        private XContainerView quoteContainer;

        private XImageView quoteImageView;

        /// <summary>
        /// The fade helpers move its alpha between 0 and 1, so the quote is hidden until a fade-in
        /// finishes.
        /// </summary>
        private XLabel quoteLabel;

        // Timers

        private System.Timers.Timer quoteCycleTimer;

        // Helpers

        private Random random = new Random();

        /// <summary>
        /// Its fade animation carries the completion callback that drives the quote rotation chain.
        /// </summary>
        private XLabel quoteCreditsLabel;

        private XImageView companyImageView;

        /// <summary>
        /// Uses the views that OnViewLoadedShared creates, so those fields must already be set. Two
        /// Space views of height 0 and weight 1 split the leftover height equally. This keeps the
        /// logo, label, spinner and quote group centred vertically, with the company image near the
        /// bottom.
        /// </summary>
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            contentStack = new LinearLayout(Activity);
            contentStack.Orientation = Android.Widget.Orientation.Vertical;

            quoteStack = new LinearLayout(Activity);
            quoteStack.Orientation = Android.Widget.Orientation.Vertical;

            // Passing the container's own BackgroundColour keeps the 72% alpha white fill from
            // OnViewLoadedShared while rounding the corners by 10dp.
            quoteContainer.SetLayerRoundedDrawable(10.dp(), quoteContainer.BackgroundColour);

            quoteStack.AddView(quoteImageView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, config => { config.TopMargin = 20.dp(); config.Gravity = GravityFlags.CenterHorizontal; });
            quoteStack.AddView(quoteLabel, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, config => { config.LeftMargin = 10.dp(); config.TopMargin = 5.dp(); config.RightMargin = 10.dp(); });
            quoteStack.AddView(quoteCreditsLabel, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, config => { config.LeftMargin = 10.dp(); config.TopMargin = 10.dp(); config.RightMargin = 10.dp(); config.BottomMargin = 20.dp(); });
            // The empty config lambda leaves the default layout parameters in place.
            quoteContainer.AddView(quoteStack, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, (config) => {});

            // A weighted spacer above the content. It mirrors the one below so that free space
            // divides evenly.
            contentStack.AddView(new Android.Widget.Space(Activity), ViewGroup.LayoutParams.WrapContent, 0, 1, config => { });
            
            contentStack.AddView(logoImageView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, config => { config.LeftMargin = 20.dp(); config.RightMargin = 20.dp(); config.Gravity = GravityFlags.CenterHorizontal; });
            contentStack.AddView(loadingLabel, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, config => { config.LeftMargin = 20.dp(); config.TopMargin = 50.dp(); config.RightMargin = 20.dp(); });
            // The spinner is a fixed 100dp square. Its -15dp top margin pulls it up towards the
            // loading label.
            contentStack.AddView(spinnerView, 100.dp(), 100.dp(), config => { config.TopMargin = -15.dp(); config.Gravity = GravityFlags.CenterHorizontal; });
            // A -15dp top margin makes the quote card overlap the bottom of the spinner's 100dp
            // box.
            contentStack.AddView(quoteContainer, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, config => { config.LeftMargin = 20.dp(); config.TopMargin = -15.dp(); config.RightMargin = 20.dp(); });

            contentStack.AddView(new Android.Widget.Space(Activity), ViewGroup.LayoutParams.WrapContent, 0, 1, config => { });

            // The company image comes after the second spacer, so it stays 44dp above the bottom
            // edge.
            contentStack.AddView(companyImageView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, (config) => { config.BottomMargin = 44.dp(); config.Gravity = GravityFlags.CenterHorizontal; });

            View.AddView(contentStack, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, config => {});
        }

        /// <summary>
        /// Builds the looping Lottie spinner from the "animation_spinner" asset with the
        /// application context. It gets a generated view id. This runs at the end of
        /// OnViewLoadedShared, so the spinner exists before layout.
        /// </summary>
        public void CreateSubviewsNative()
        {
            this.spinnerView = new LottieAnimationView(Android.App.Application.Context);
            this.spinnerView.Id = Android.Views.View.GenerateViewId();
            this.spinnerView.SetupAnimation("animation_spinner");
            this.spinnerView.PlayAnimation();
            this.spinnerView.Loop(true);
        }
        /// <summary>
        /// Creates every shared view through CreateView with a configuration lambda. It finishes
        /// with the native spinner, so every field OnViewLoadedNative needs is set by the time this
        /// returns.
        /// </summary>
        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            this.View.BackgroundColour = Colour.FromString("#f7f5f6");

            logoImageView = CreateView<XImageView>(view =>
            {
                view.Image = Image.FromBundle("launch_logo");
                view.ScaleMode = ImageScaleMode.Fit;
            });

            loadingLabel = CreateView<XLabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Stone3;
                view.Font = BrandFont.MuliBold(16);
                // The embedded newline splits the message over two centred lines.
                view.Text = "Hang tight!\nWe’re loading your data";
            });

            quoteContainer = CreateView<XContainerView>(view =>
            {
                // White at 72% alpha, so the screen background shows faintly through the quote
                // card.
                view.BackgroundColour = Colour.FromString("#feffff").WithAlpha(0.72);
            });

            quoteImageView = CreateView<XImageView>(view =>
            {
                view.Image = Image.FromBundle("quote");
                view.ScaleMode = ImageScaleMode.Fit;
            });

            quoteLabel = CreateView<XLabel>(view =>
            {
                view.TextColour = BrandColour.DarkGrey;
                view.Font = BrandFont.MuliBoldItalic(20);
                view.HorizontalGravity = HorizontalGravity.Center;
                view.MaximumLines = 0;
            });

            quoteCreditsLabel = CreateView<XLabel>(view =>
            {
                view.TextColour = BrandColour.LightGrey;
                view.Font = BrandFont.MuliExtraBold(14);
                view.HorizontalGravity = HorizontalGravity.Center;
                view.MaximumLines = 0;
            });

            companyImageView = CreateView<XImageView>(view =>
            {
                view.Image = Image.FromBundle("launch_bottom");
                view.ScaleMode = ImageScaleMode.Fit;
            });

            this.CreateSubviewsNative();
        }

        /// <summary>
        /// CycleQuote draws from this pool of 37 entries uniformly at random. The same quote can
        /// come up twice in a row. An empty credits string leaves the credits label blank.
        /// </summary>
        private readonly Quote[] quotes = new Quote[] {
            new Quote("Energy flows where intention goes.", ""),
            new Quote("If you change nothing, nothing will change.", ""),
            new Quote("Logic will get you from A to B. Imagination will take you everywhere.", "Albert Einstein"),
            new Quote("Do not wait until the conditions are perfect to begin. Beginning makes the conditions perfect.", "Alan Cohen"),
            new Quote("Talent wins games, but teamwork and intelligence win championships.", "Michael Jordan"),
            new Quote("Be curious, not judgemental.", "Walt Whitman"),
            new Quote("Do something today that your future self will thank you for.", "Sean Patrick Flanery"),
            new Quote("There is no passion to be found playing small - in settling for a life that is less than the one you are capable of living.", "Nelsen Mandela"),
            new Quote("Don’t just talk about it, be about it.", ""),
            new Quote("We cannot solve our problems with the same thinking we used when we created them.", "Albert Einstein"),
            new Quote("A positive thinker sees the invisible, feels the intagiable and achieves the impossible.", ""),
            new Quote("You don’t have to attend every argument that you are invited to.", ""),
            new Quote("Be yourself; everyone else is already taken.", ""),
            new Quote("All serious daring starts from within.", "Eudora Welty"),
            new Quote("With the new day comes new strength and new thoughts.", "Eleanor Roosevelt"),
            new Quote("When we have the courage to walk into our story and own it, we get to write the ending.", "Brene Brown"),
            new Quote("We need not wait to see what others do.", "Mahatma Gandhi"),
            new Quote("It’s no use going back to yesterday, because I was a different person then.", "Lewis Carol"),
            new Quote("It is never too late to be what you might have been.", ""),
            new Quote("The people who are crazy enough to think they can change the world, are the ones who do.", "Steve Jobs"),
            new Quote("If you don’t like something, change it. If you can't change it, change your attitude.", "Maya Angelou"),
            new Quote("Bravery is acknowleding your fear and doing it anyway.", "Cheryl Strayed"),
            new Quote("Shoot for the moon. Even if you miss, you'll land among the stars.", ""),
            new Quote("One day, in retrospect, the years of struggle will strike you as the most beautiful.", "Sigmund Freud"),
            new Quote("You don’t have to be great to start, but you have to start to be great.", "Zig Ziglar"),
            new Quote("You can change the world by being yourself.", ""),
            new Quote("Anyone who has never made a mistake has never tried anything new.", "Albert Einstein"),
            new Quote("You only live once. You don’t want your tombstone to read \"Played it Safe\".", "Rosario Dawson"),
            new Quote("Isn't it nice to think that tomorrow is a new day with no mistakes in it yet?", "L.M. Montgomery"),
            new Quote("The best view comes after the hardest climb.", ""),
            new Quote("The purpose of life is a life of purpose.", "Robert Byrne"),
            new Quote("A smart person knows what to say. A wise person knows whether or not to say it.", ""),
            new Quote("The world is changed by your example not your opinion", "Paolo Coelho"),
            new Quote("Never let the fear of striking out keep you from playing the game.", "Babe Ruth"),
            new Quote("Are you playing not to lose or are you playing to win?", ""),
            new Quote("It always seems impossible until it's done.", "Nelsen Mandela"),
            new Quote("It takes a lot of effort to make something look effortless.", "Sam Porter"),
        };

        /// <summary>
        /// An immutable pair of quote text and credit line.
        /// </summary>
        private class Quote
        {
            public readonly string Text;
            public readonly string Credits;

            public Quote(string text, string credits)
            {
                Text = text;
                Credits = credits;
            }
        }

        /// <summary>
        /// CycleQuote(false) hides the labels at once, with no fade-out, before the first quote
        /// fades in. LoadAppDataAsync is started without being awaited, so the lifecycle call
        /// returns while loading continues.
        /// </summary>
        public override void OnAfterViewLoadedShared()
        {
            base.OnAfterViewLoadedShared();

            CycleQuote(false);
            LoadAppDataAsync();
        }

        /// <summary>
        /// Logs a "Launch" screen view every time the screen appears.
        /// </summary>
        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            AnalyticsHelper.LogScreenView("Launch");
        }

        /// <summary>
        /// Stops the quote timer so it cannot start another cycle once the view has unloaded.
        /// </summary>
        public override void OnViewUnloadedShared()
        {
            base.OnViewUnloadedShared();
            CancelTimer();
        }

        /// <summary>
        /// Drives one step of the quote rotation. The new quote's text is set only after the
        /// fade-out completes. The next timer is created only after the fade-in completes. With
        /// animated fades, the time between two text changes is 1s fade-in + 15s timer + 1s
        /// fade-out = 17s.
        /// </summary>
        private void CycleQuote(bool fadeOutAnimated)
        {
            // Clears any running timer first, so a manual cycle and a timer-driven cycle cannot
            // leave two timers running.
            CancelTimer();

            FadeOutQuote(fadeOutAnimated, () =>
            {
                // Next's upper bound is exclusive, so with 37 quotes the index falls between 0 and
                // 36.
                var quote = quotes[random.Next(0, quotes.Length)];

                quoteLabel.Text = quote.Text;
                quoteCreditsLabel.Text = quote.Credits;

                FadeInQuote(true, () =>
                {
                    // A new timer is built for each cycle. The CancelTimer call at the start of
                    // the next CycleQuote stops this one after its first Elapsed.
                    quoteCycleTimer = new System.Timers.Timer(TimeSpan.FromSeconds(15));
                    quoteCycleTimer.Elapsed += QuoteCycleTimer_Elapsed;
                    quoteCycleTimer.Enabled = true;
                });
            });
        }

        /// <summary>
        /// Can be called when no timer exists. It disables the timer, detaches the handler and
        /// drops the reference so a later CycleQuote starts fresh.
        /// </summary>
        private void CancelTimer()
        {
            if (quoteCycleTimer != null)
            {
                quoteCycleTimer.Enabled = false;
                quoteCycleTimer.Elapsed -= QuoteCycleTimer_Elapsed;
                quoteCycleTimer = null;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. The cycle is therefore
        /// marshalled to the main thread before it touches views.
        /// </summary>
        private void QuoteCycleTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Async.DoOnMain(() =>
            {
                CycleQuote(true);
            });
        }

        /// <summary>
        /// Loads app data under a 10-second timeout, then routes the app. If onboarding is not
        /// complete, it goes to Onboarding. If onboarding is complete and both stored email and
        /// password are non-empty, it tries a sign-in. Success goes to Main and a sign-in error
        /// goes to SignUpSignIn. Missing credentials also go to SignUpSignIn. Any exception,
        /// including a timeout, leads to an error alert and then a new load attempt.
        /// </summary>
        private async Task LoadAppDataAsync()
        {
            spinnerView.PlayAnimation();
            this.Log.Info("Attempting to load app data...");
            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));

            try
            {
                // LoadAsync reports failure as a returned exception rather than by throwing.
                // Rethrowing it sends both kinds of failure through the same catch path.
                var loadError = await AppData.LoadAsync(cancellationTokenSource.Token);
                if (loadError != null)
                    throw loadError;
                this.Log.Info("Loaded app data.");

                spinnerView.PauseAnimation();

                if (Settings.OnboardingCompleted)
                {
                    if (!string.IsNullOrEmpty(Settings.Email) && !string.IsNullOrEmpty(Settings.Password))
                    {
                        // Unlike the data load, the sign-in token has no timeout.
                        var signInCancellationTokenSource = new CancellationTokenSource();
                        var signInResult = await AuthManager.SignIn(Settings.Email, Settings.Password, signInCancellationTokenSource.Token);

                        if (signInResult.Error == null)
                        {
                            // The user data is stored before switching to Main. The pending
                            // cold-boot notification is handled only after that switch.
                            App.UserData = signInResult.Value;
                            App.Instance.SwitchToState(App.State.Main);
                            App.Instance.HandlePendingColdBootNotification();
                        }
                        else
                        {
                            App.Instance.SwitchToState(App.State.SignUpSignIn);
                        }
                    }
                    else
                    {
                        App.Instance.SwitchToState(App.State.SignUpSignIn);
                    }
                }
                else
                {
                    this.Log.Info("Onboarding not done, so presenting that.");
                    App.Instance.SwitchToState(App.State.Onboarding);
                }

                // Stops the quote rotation once the app has moved to another state.
                CancelTimer();
            }
            catch (Exception exception)
            {
                this.Log.Error("Failed to load app data.", exception);

                spinnerView.PauseAnimation();

                // Awaits until the user dismisses the alert. LoadAppDataAsync then runs again,
                // restarting the spinner with a fresh 10-second token.
                await this.OpenAsync(new Alert()
                {
                    Mode = AlertMode.Error,
                    Title = Strings.AlertTitleUnexpectedError,
                    Message = Strings.AppDataLoadFailedMessage,
                    PrimaryButton = Strings.AlertButtonLabelRetry
                });

                LoadAppDataAsync();
            }

            // Runs after the routing branch and after the retry branch.
            Settings.DidPlayInitialSound = false;
        }

        /// <summary>
        /// When animated, both labels fade to alpha 1 over 1000 ms. The completion is attached only
        /// to the credits label, whose animation ends at the same time as the text label's. Without
        /// animation, alpha is set at once and completion runs synchronously.
        /// </summary>
        private void FadeInQuote(bool animated, Action completion)
        {
            if (animated)
            {
                this.quoteLabel.Animate().SetDuration(1000).Alpha(1).Start();
                this.quoteCreditsLabel.Animate().SetDuration(1000).Alpha(1).WithEndAction(new Java.Lang.Runnable(completion)).Start();
            }
            else
            {
                this.quoteLabel.Alpha = 1;
                this.quoteCreditsLabel.Alpha = 1;
                completion();
            }
        }

        /// <summary>
        /// Mirrors FadeInQuote but fades to alpha 0. Its completion swaps the quote text while both
        /// labels are invisible.
        /// </summary>
        private void FadeOutQuote(bool animated, Action completion)
        {
            if (animated)
            {
                this.quoteLabel.Animate().SetDuration(1000).Alpha(0).Start();
                this.quoteCreditsLabel.Animate().SetDuration(1000).Alpha(0).WithEndAction(new Java.Lang.Runnable(completion)).Start();
            }
            else
            {
                this.quoteLabel.Alpha = 0;
                this.quoteCreditsLabel.Alpha = 0;
                completion();
            }
        }
    }
}
