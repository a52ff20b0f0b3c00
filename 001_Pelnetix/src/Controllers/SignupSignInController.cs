/*
 * Builds a combined sign-up and log-in screen on Android: a Lottie animation, a heading, a
 * two-item tab bar, email and password fields, one action button, a forgot-password link and a
 * terms label, all inside a scrolling ConstraintLayout. OnViewLoadedNative creates the views, adds
 * them to the hierarchy and then lays them out, in that order. The tab bar drives SwitchToMode,
 * which rewires the shared button, swaps the animation segment and shows either the terms label or
 * the forgot-password link. The button then runs SignUpActioned or LogInActioned, which validate
 * the fields and call AuthManager before navigating on.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Com.Airbnb.Lottie;
using Pelnetix.Models;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Views.ViewGroup;
using Encoding = System.Text.Encoding;
using Exception = System.Exception;
using Path = System.IO.Path;
using StreamReader = System.IO.StreamReader;
using View = Android.Views.View;
using DroidExtensions = WelbeBex.Xplat.UI.Droid.DroidExtensions;
using Pelnetix.Views;
using Android.Text;
using Color = Android.Graphics.Color;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;


namespace Pelnetix.Controllers
{
    /// <summary>
    /// Most views are created in two steps: SetupViewsNative makes the Android-only ones and
    /// CreateViewsShared makes the cross-platform ones. The fields below are null until
    /// OnViewLoadedNative has run.
    /// </summary>
    public class SignupSignInController : SignupSignInBaseController
    {
        // Views
        private LottieAnimationView animationView;
        private ConstraintLayout layout;
        private ILabel conditionsLabel;
        private ScrollView scrollView;
        
        /// <summary>
        /// Written at the end of each SwitchToMode call; no shown code reads it back.
        /// </summary>
        private RegistrationMode currentMode;
        /// <summary>
        /// Holds the animation name and frame range for the current mode. SetAnimation and
        /// PlayAnimation both read it, so SwitchToMode must assign it before calling either.
        /// </summary>
        private SignupSignInBaseController.Config config;

        private BigButton button;
        private ILabel label;
        private MaterialTabBar modeTabBar;
        private MaterialTextField emailField;
        private MaterialTextField passwordField;
        private ITextButton forgotPasswordButton;
        
        public override void OnViewLoadedNative()
        {
            // The order below is required. SwitchToMode runs inside CreateViewsShared and touches
            // animationView and conditionsLabel, so SetupViewsNative must come first. Subviews
            // must be added to the layout before constraints are applied to them.
            base.OnViewLoadedNative();

            SetupViewsNative();
            CreateViewsShared();
            AddSubviewsNative();
            ConfigureConstraintsNative();
        }
        
        private void SetupViewsNative()
        {
            animationView = new LottieAnimationView(Activity);
            
            conditionsLabel = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(13);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Centre;
                view.TextColour = BrandColour.Stone3;
            });
            // The link phrases must appear word for word in the sentence, and they must stay in
            // this order: the actions array in SetAttributedConditionsStringNative is built
            // terms-first, privacy-second.
            SetAttributedConditionsStringNative("By creating an account, I accept Pelnetix's terms & conditions of use and privacy policy", new string[2] { "terms & conditions", "privacy policy"});
        }

        private void AddSubviewsNative()
        {
            layout = new ConstraintLayout(Activity);
            layout.Id = View.GenerateViewId();
            
            scrollView = new ScrollView(Activity);
            scrollView.Id = View.GenerateViewId();
            
            layout.AddViews(animationView, label.AsNative(), modeTabBar, emailField, passwordField, button, forgotPasswordButton.AsNative(), conditionsLabel.AsNative());
            // Inside this delegate, config is the FrameLayout parameters, not the config field,
            // which it shadows here.
            View.AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, delegate (FrameLayout.LayoutParams config)
            {
                config.TopMargin = Constants.Padding * 2;
            });
            // The ConstraintLayout sits inside the ScrollView, so the form can scroll when it is
            // taller than the screen or when the keyboard padding is added.
            scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        private void ConfigureConstraintsNative()
        {
            // Builds one vertical chain from top to bottom: animation, label, tab bar, email,
            // password, button. The forgot-password link and the terms label are both anchored
            // under the button, so they share the same slot. SwitchToMode shows only one of them
            // at a time.
            ConstraintSet set = new ConstraintSet();
            set.Connect(animationView.Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            set.Connect(animationView.Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start);
            set.Connect(animationView.Id, ConstraintSet.End, layout.Id, ConstraintSet.End);
            // The animation is a square: 80dp on small screens and 110dp otherwise.
            set.ConstrainHeight(animationView.Id, DroidExtensions.dp(IsSmallScreen ? 80 : 110));
            set.ConstrainWidth(animationView.Id, DroidExtensions.dp(IsSmallScreen ? 80 : 110));
            
            set.Connect(label.AsNative().Id, ConstraintSet.Top, animationView.Id, ConstraintSet.Bottom, Constants.PaddingHalfed);
            set.Connect(label.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.Padding);
            set.Connect(label.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.Padding);
            set.ConstrainHeight(label.AsNative().Id, -2 /* WRAP_CONTENT */);

            set.Connect(modeTabBar.AsNative().Id, ConstraintSet.Top, label.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
            set.Connect(modeTabBar.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start);
            set.Connect(modeTabBar.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End);
            set.ConstrainHeight(modeTabBar.AsNative().Id, DroidExtensions.dp(48));

            set.Connect(emailField.AsNative().Id, ConstraintSet.Top, modeTabBar.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(emailField.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.PaddingDoubled);
            set.Connect(emailField.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.PaddingDoubled);
            set.ConstrainHeight(emailField.AsNative().Id, DroidExtensions.dp(90));

            set.Connect(passwordField.AsNative().Id, ConstraintSet.Top, emailField.AsNative().Id, ConstraintSet.Bottom);
            set.Connect(passwordField.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.PaddingDoubled);
            set.Connect(passwordField.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.PaddingDoubled);
            set.ConstrainHeight(passwordField.AsNative().Id, DroidExtensions.dp(90));
            
            set.Connect(button.AsNative().Id, ConstraintSet.Top, passwordField.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(button.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.PaddingDoubled);
            set.Connect(button.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.PaddingDoubled);
            set.ConstrainHeight(button.AsNative().Id, DroidExtensions.dp(58));

            set.Connect(forgotPasswordButton.AsNative().Id, ConstraintSet.Top, button.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
            set.Connect(forgotPasswordButton.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.PaddingDoubled);
            set.Connect(forgotPasswordButton.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.PaddingDoubled);
            set.ConstrainHeight(forgotPasswordButton.AsNative().Id, -2 /* WRAP_CONTENT */);
            
            set.Connect(conditionsLabel.AsNative().Id, ConstraintSet.Top, button.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
            // Only the terms label pins its bottom to the layout, which closes the chain and sets
            // the height of the scrollable content. The forgot-password link has no bottom
            // constraint.
            set.Connect(conditionsLabel.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(conditionsLabel.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.PaddingDoubled);
            set.Connect(conditionsLabel.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.PaddingDoubled);
            set.ConstrainHeight(conditionsLabel.AsNative().Id, -2 /* WRAP_CONTENT */);
            
            set.ApplyTo(layout);
            

            // The layout starts in sign-up mode, where the forgot-password link is not shown.
            forgotPasswordButton.IsHidden = true;
        }

        /// <summary>
        /// Hiding uses the label's IsHidden flag, so visibility follows the current mode and is set
        /// on every SwitchToMode call.
        /// </summary>
        private void ShowConditionsLabelNative(bool show)
        {
            conditionsLabel.IsHidden = !show;
        }
        
        protected override void OnKeyboardVisibilityChanged(bool isVisible)
        {
            base.OnKeyboardVisibilityChanged(isVisible);

            // While the keyboard is showing, 200dp of bottom padding lengthens the scrollable
            // content. When it hides, the padding goes back to zero. RequestLayout makes the new
            // padding take effect.
            layout.SetPadding(0, 0, 0, isVisible ? 200.dp() : 0);

            layout.RequestLayout();
        }

        private void SetAttributedConditionsStringNative(string text, string[] links)
        {
            // Each action runs when its linked span is tapped. It highlights the tapped phrase,
            // using the label colour and a copy at 0.5 alpha, and passes a callback that opens a
            // page.
            var actions = new ClickableSpanAction[]
            {
                new ClickableSpanAction(() =>
                {
                    var link = "terms & conditions";
                    conditionsLabel.AsNative<Android.Widget.TextView>().HighlightSubstring(link,
                        conditionsLabel.TextColour,
                        conditionsLabel.TextColour.WithAlpha(0.5d),
                        () =>
                        {
                            // Looks up the page whose Id is "16" in AppData.Pages. If none
                            // matches, nothing is presented. Otherwise the page is shown modally
                            // in its own NavigationController.
                            Page page =  AppData.Pages.FirstOrDefault(p => p.Id == "16");
                            if(page != null)
                            {
                                NavigationController nav = new NavigationController(new PageDetailController(page, true));
                                this.NavigationController.PresentController(nav, true, null);
                            }
                        });
                    
                }),
                new ClickableSpanAction(() =>
                {
                    var link = "privacy policy";
                    conditionsLabel.AsNative<Android.Widget.TextView>().HighlightSubstring(link,
                        conditionsLabel.TextColour, 
                        conditionsLabel.TextColour.WithAlpha(0.5d),
                        () =>
                    {
                        // Uses the same lookup as the terms action: page Id "16", presented
                        // modally, or nothing when it is absent.
                        Page page =  AppData.Pages.FirstOrDefault(p => p.Id == "16");
                        if(page != null)
                        {
                            NavigationController nav = new NavigationController(new PageDetailController(page, true));
                            this.NavigationController.PresentController(nav, true, null);
                        }
                    });
                })
            };

            // Merge combines the phrases from links with these actions, and the result drives
            // SetSpannableTextWithLink. The first action belongs to the first phrase passed in, so
            // the two arrays must line up.
            var actionLinks = links.Merge(actions);

            conditionsLabel.AsNative<Android.Widget.TextView>().SetSpannableTextWithLink(text, BrandColour.Stone3, actionLinks);
        }

        /// <summary>
        /// This method is async void and nobody awaits it, so callers continue before the JSON is
        /// applied. Any failure is caught and logged here, because it could not reach a caller.
        /// </summary>
        private async void SetAnimation()
        {
            try
            {
                // Reads the asset path built from the config name. For example,
                // "animation_hodieicon_signup-login" becomes
                // Lottie/animation_hodieicon_signup-login.json. The stream is disposed when the
                // block ends.
                using (StreamReader stream =
                       new StreamReader(Application.Context.Assets.Open($"Lottie/{config.AnimationName}.json")))
                {
                    string jsonString = await stream.ReadToEndAsync();
                    animationView.SetAnimationFromJson(jsonString, this.config.AnimationName);
                }
            }
            catch (Exception e)
            {
                // When the asset cannot be read, the failure is only logged at debug level, and
                // the animation view keeps whatever it had before.
                Log.Debug($"Failed to load Lottie animation '{this.config.AnimationName}'.", e);
            }
        }

        public void PlayAnimation()
        {
            // Playback is limited to a segment only when both frames are set.
            // AnimationProgressForFrame turns the two frame strings into a pair of progress
            // values, which become the min and max progress. Without both frames, the whole
            // animation plays.
            if (config.StartFrame != null && config.EndFrame != null)
            {
                Tuple<float, float> animationProgress = animationView.AnimationProgressForFrame(config.StartFrame, config.EndFrame);
                animationView.SetMinAndMaxProgress(animationProgress.Item1, animationProgress.Item2);                
            }
            
            animationView?.PlayAnimation();
        }
        
        /// <summary>
        /// Adds nothing to the base behaviour. The shared views are created from OnViewLoadedNative
        /// instead.
        /// </summary>
        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
        }
        
        private void CreateViewsShared()
        {
            button = this.CreateView<BigButton>(view =>
            {
                view.Style = Pelnetix.Views.ButtonStyle.FilledOrangeWithShadow;
            });

            label = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(20);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Centre;
                view.TextColour = BrandColour.FieldText;
            });
            
            // Tab index 0 is "SIGN UP" and index 1 is "LOG IN"; SegmentChanged relies on this
            // order.
            modeTabBar = this.CreateView<MaterialTabBar>(view =>
            {
                view.Items = new string[] { "SIGN UP", "LOG IN" };
                view.SelectedItemTintColour = BrandColour.Orange1;
                view.UnSelectedItemTintColour = BrandColour.Stone3;
                view.TintColour = BrandColour.Orange1;
                view.BottomLineColour = BrandColour.Stone3;
                
                view.SegmentChanged += SegmentChanged;
            });

            emailField = this.CreateView<MaterialTextField>(view =>
            {
                view.LabelText = "Email";
                view.SetKeyboardEntryType(KeyboardEntryType.Email);
            });
            
            passwordField = this.CreateView<MaterialTextField>(view =>
            {
                view.LabelText = "Password";
                view.TrailingIcon = TrailingIcon.TogglePasswordVisibility;
                view.SetKeyboardEntryType(KeyboardEntryType.SecureText);
                // The hint states a minimum length, but the shown handlers only reject blank
                // passwords.
                view.HintText = "Password must be at least 8 characters";
            });

            forgotPasswordButton = this.CreateView<ITextButton>(view =>
            {
                view.Text = "Forgot password?";
                view.Font = BrandFont.MuliSemiBold(16);
                view.TextColour = BrandColour.Blue2;
                view.IsHidden = true;

                view.BorderColour = Colour.Transparent;
                view.HighlightedBackgroundColour = Colour.Transparent;
                view.HighlightedTextColour = BrandColour.Orange1;
                view.BackgroundColour = Colour.Transparent;

                view.Actioned += ForgotPasswordActioned;
            });

            // Setting the initial mode here also subscribes the button to SignUpActioned. The
            // button has no handler until this call.
            SwitchToMode(RegistrationMode.SignUp);
        }
        
        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            
            // Runs on every appearance, so returning to this screen logs another screen view.
            AnalyticsHelper.LogScreenView("Sign up / Log in");
        }
        
        private void SegmentChanged(object sender, TabBarItemSelectedEventArgs e)
        {
            // Only index 0 means sign-up. Every other index, including any added later, selects
            // log-in.
            SwitchToMode(e.Index == 0 ? RegistrationMode.SignUp : RegistrationMode.LogIn);
        }

        private async void SignUpActioned(object sender, EventArgs e)
        {
            DismissKeyboard();
            
            // Validation stops at the first failure. A blank or malformed email is reported before
            // the password is checked, so at most one field shows an error per tap.
            if (string.IsNullOrWhiteSpace(emailField.ValueText) || !emailField.ValueText.IsValidEmailAddress())
            {
                emailField.ShowError(Strings.SignUpFormInvalidEmailError);
                return;
            }
            else if (string.IsNullOrWhiteSpace(passwordField.ValueText))
            {
                passwordField.ShowError(Strings.SignUpFormEmptyPasswordError);
                return;
            }

            // The SignUp object keeps the entered credentials and is later handed to the
            // onboarding controller.
            var signUp = new SignUp
            {
                Email = emailField.ValueText,
                Password = passwordField.ValueText
            };
            
            // The token source is never cancelled in this method, so the request runs until
            // AuthManager finishes.
            var cts = new CancellationTokenSource();

            ShowProgress(Strings.ProgressTitle);

            var result = await this.AuthManager.SignUp(signUp, true, cts.Token);
            
            // On failure the user stays on this screen with the error shown. On success the
            // progress alert is hidden and OnboardingNameController is pushed onto the navigation
            // stack.
            if (result.Error != null)
            {
                Log.Error("Error Signing Up", result.Error);
                ShowError(result.Error.Message);
            }
            else
            {
                this.HideAlert();
                OnboardingNameController nameController = new OnboardingNameController(signUp);
                this.NavigationController.PushController(nameController, true);
            }
        }

        private async void LogInActioned(object sender, EventArgs e)
        {
            DismissKeyboard();
            
            // Uses the same validation order as sign-up: email first, then a non-blank password.
            if (string.IsNullOrWhiteSpace(emailField.ValueText) || !emailField.ValueText.IsValidEmailAddress())
            {
                emailField.ShowError(Strings.SignUpFormInvalidEmailError);
                return;
            }
            else if (string.IsNullOrWhiteSpace(passwordField.ValueText))
            {
                passwordField.ShowError(Strings.SignUpFormEmptyPasswordError);
                return;
            }

            ShowProgress(Strings.ProgressTitle);

            var cts = new CancellationTokenSource();
            var result = await this.AuthManager.SignIn(emailField.ValueText, passwordField.ValueText, cts.Token);
            var userData = result;
            // App.UserData is assigned from result.Value before the error check, so it is set on
            // failure as well as on success.
            App.UserData = userData.Value;
            if (userData.Error != null)
            {
                this.HideAlert();
                Log.Error("Error Signing In", userData.Error);
                ShowError(userData.Error.Message);
            }
            else
            {
                // The success path hides the progress alert on the main thread. It then waits 0.75
                // seconds before reading quest steps and switching the app to its main state.
                Mixpanel.Instance.AssignAlias();
                Async.DoOnMain(() =>
                {
                    this.HideAlert();
                    Async.DoAfter(0.75, () =>
                    {
                        // All is true when no step is InProgress or Complete, and also when the
                        // list is empty. For example, with one step InProgress, containsStarted is
                        // false, so StartedSelfAwareness becomes true. With only untouched steps,
                        // or no steps at all, StartedSelfAwareness becomes false.
                        bool containsStarted = userData.Value.QuestSteps.All(s => s.Status != Status.InProgress && s.Status != Status.Complete);
                        Settings.StartedSelfAwareness = !containsStarted;
                        App.Instance.SwitchToState(App.State.Main);
                    });
                });
            }
        }
        
        private void ForgotPasswordActioned(object sender, EventArgs e)
        {
            // Pushed onto the current navigation stack rather than presented modally, so the back
            // action returns to this screen.
            ForgotPasswordController forgotPasswordController =
                new ForgotPasswordController();
            this.NavigationController.PushController(forgotPasswordController, true);

        }

        /// <summary>
        /// Each case replaces the whole config, so a mode never keeps the other mode's frame range.
        /// Values outside the two handled cases change only currentMode.
        /// </summary>
        private void SwitchToMode(RegistrationMode mode)
        {
            switch (mode)
            {
                case RegistrationMode.SignUp:
                    button.Text = "SIGN ME UP!";
                    
                    // The sign-up segment runs from the first frame to 00:00:04:21. The log-in
                    // segment starts at that same frame, so both modes play parts of one asset.
                    config = new SignupSignInBaseController.Config
                    {
                        AnimationName = "animation_hodieicon_signup-login",
                        StartFrame = "00:00:00:00",
                        EndFrame = "00:00:04:21",
                    };
                    
                    SetAnimation();
                    label.Text = "Congratulations on your commitment to be your best.";
                    // Removing first and then adding keeps exactly one Actioned handler on the
                    // button, even when the same mode is chosen twice. C# treats removing a
                    // handler that was never added as a no-op.
                    button.Actioned -= LogInActioned;
                    button.Actioned += SignUpActioned;
                    forgotPasswordButton.IsHidden = true;
                    ShowConditionsLabelNative(true);
                    // PlayAnimation runs 0.3 seconds later, whether or not SetAnimation has
                    // finished loading the JSON by then.
                    Async.DoAfter(0.3, () => PlayAnimation());
                    // Tracking runs on every switch into sign-up, including the initial call from
                    // CreateViewsShared.
                    Mixpanel.Instance.Track("Signup Screen Viewed", new
                    {
                        OS = App.Instance.OperatingSystemName,
                        DistinctId = Mixpanel.Instance.DistinctId
                    });
                    break;
                
                case RegistrationMode.LogIn:
                    button.Text = "LOG IN";
                    
                    config = new SignupSignInBaseController.Config
                    {
                        AnimationName = "animation_hodieicon_signup-login",
                        StartFrame = "00:00:04:21",
                        EndFrame = "00:00:05:59",
                    };
                    
                    SetAnimation();
                    label.Text = "Welcome back!";
                    button.Actioned -= SignUpActioned;
                    button.Actioned += LogInActioned;
                    // The forgot-password link is shown in this mode and the terms label is
                    // hidden; the two share the slot under the button.
                    forgotPasswordButton.IsHidden = false;
                    ShowConditionsLabelNative(false);
                    Async.DoAfter(0.3, () => PlayAnimation());

                    // Like sign-up, this event is sent on every switch into log-in mode.
                    Mixpanel.Instance.Track("Log In Screen Viewed", new
                    {
                        OS = App.Instance.OperatingSystemName,
                        DistinctId = Mixpanel.Instance.DistinctId
                    });
                    break;
            }

            this.currentMode = mode;
        }
    }
}
