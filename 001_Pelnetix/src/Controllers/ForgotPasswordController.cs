/*
 * Builds the forgot-password screen on Android: a Lottie animation, title, subtitle, email field,
 * send button and a terms link, stacked in a ConstraintLayout inside a ScrollView.
 * OnViewLoadedNative builds the screen in a fixed order, because each step reads fields that the
 * step before it set. The button validates the email and requests a reset email. On success it
 * swaps its own handler, shows a confirmation and plays a later segment of the same animation. The
 * shared config field chooses which animation file and frame range SetAnimation and PlayAnimation
 * use.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Com.Airbnb.Lottie;
using Pelnetix.Models;
using Pelnetix.Views;
using System.Threading;
using Android.App;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Views.ViewGroup;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Controllers
{
    public class ForgotPasswordController : SignupSignInBaseController
    {
        /// <summary>
        /// Sized per screen in ConfigureConstraintsNative; its JSON is loaded by SetAnimation.
        /// </summary>
        LottieAnimationView animationView;
        ILabel conditionsLabel;
        ConstraintLayout layout;
        ScrollView scrollView;
        ILabel title;
        ILabel subtitle;
        MaterialTextField emailField;
        BigButton button;
        /// <summary>
        /// Current animation settings, replaced before each SetAnimation/PlayAnimation pair; null
        /// until CreateViewsShared runs.
        /// </summary>
        Config config = null;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
            // conditionsLabel must exist before CreateViewsShared, which sets its spannable text;
            // the shared views must exist before AddSubviewsNative adds them to the layout.
            SetupViewsNative();
            CreateViewsShared();
            AddSubviewsNative();
            ConfigureConstraintsNative();
        }

        void SetupViewsNative()
        {
            // Each view gets a generated Id because ConstraintSet addresses views only by Id.
            animationView = new LottieAnimationView(Activity) { Id = View.GenerateViewId() }; conditionsLabel = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(13);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Stone3;
            });
        }

        void AddSubviewsNative()
        {
            layout = new ConstraintLayout(Activity) { Id = View.GenerateViewId() };
            scrollView = new ScrollView(Activity) { Id = View.GenerateViewId() };

            // emailField and button are passed directly, while the ILabel fields go through
            // AsNative, so those two types are used here as native views themselves.
            layout.AddViews(animationView, title.AsNative(), subtitle.AsNative(), emailField, button, conditionsLabel.AsNative());

            // add to view
            View.AddView(scrollView, -1, -1, config =>
            {
                config.TopMargin = Constants.Padding * 2;
            });

            scrollView.AddView(layout, -1, -1);

            // Turned off on both the layout and its scroll view so children may draw past their
            // own bounds.
            layout.SetClipChildren(false);
            scrollView.SetClipChildren(false);
        }

        void ConfigureConstraintsNative()
        {
            ConstraintSet constraintSet = new ConstraintSet();

            // Views are chained top to bottom: animation, title, subtitle, email field, button,
            // conditions label. The label's bottom link to the layout closes the chain so the
            // layout wraps its content.
            constraintSet.Connect(animationView.Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            constraintSet.Connect(animationView.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraintSet.Connect(animationView.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            // 80dp square on small screens, 110dp otherwise.
            constraintSet.ConstrainHeight(animationView.Id, (IsSmallScreen ? 80 : 110).dp());
            constraintSet.ConstrainWidth(animationView.Id, (IsSmallScreen ? 80 : 110).dp());

            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Top, animationView.Id, ConstraintSet.Bottom, Constants.PaddingHalfed);
            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.ConstrainHeight(subtitle.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.Connect(emailField.AsNative().Id, ConstraintSet.Top, subtitle.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
            constraintSet.Connect(emailField.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.PaddingDoubled);
            constraintSet.Connect(emailField.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.PaddingDoubled);
            // Fixed heights (90dp field, 58dp button), while the labels wrap their text.
            constraintSet.ConstrainHeight(emailField.AsNative().Id, 90.dp());

            constraintSet.Connect(button.AsNative().Id, ConstraintSet.Top, emailField.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
            constraintSet.Connect(button.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.PaddingDoubled);
            constraintSet.Connect(button.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.PaddingDoubled);
            constraintSet.ConstrainHeight(button.AsNative().Id, 58.dp());

            constraintSet.Connect(conditionsLabel.AsNative().Id, ConstraintSet.Top, button.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
            constraintSet.Connect(conditionsLabel.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.PaddingHalfed);
            constraintSet.Connect(conditionsLabel.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.PaddingDoubled);
            constraintSet.Connect(conditionsLabel.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.PaddingDoubled);
            constraintSet.ConstrainHeight(conditionsLabel.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.ApplyTo(layout);
        }

        protected override void OnKeyboardVisibilityChanged(bool isVisible)
        {
            base.OnKeyboardVisibilityChanged(isVisible);

            // Adds 200dp of bottom padding while the keyboard is shown and removes it when hidden,
            // so the scroll view has extra room to scroll the lower views. RequestLayout makes the
            // change take effect.
            layout.SetPadding(0, 0, 0, isVisible ? 200.dp() : 0);
            layout.RequestLayout();
        }

        void SetAttributedConditionsStringNative(string text, params string[] links)
        {
            // One span action per link; its position must match the corresponding entry in links
            // when Merge pairs them.
            var parameters = new ClickableSpanAction[] {
               new ClickableSpanAction(() =>
               {
                   var text = "terms & conditions";

                   // Highlights the tapped phrase at half alpha, then runs the callback that opens
                   // the page. If no page has Id "6", the tap does nothing after the highlight.
                   Extensions.HighlightSubstring(conditionsLabel.AsNative<TextView>(), text, conditionsLabel.TextColour, conditionsLabel.TextColour.WithAlpha(0.5), () =>
                   {
                       var page = AppData.Pages.FirstOrDefault(p => p.Id == "6");
                       if (page != null)
                       {
                           var navigationController = new NavigationController(new PageDetailController(page, true));
                           NavigationController.PresentController(navigationController, true);
                       }
                   });
               }),
            };

            // mergedDictionary joins the link substrings with their span actions and is passed to
            // SetSpannableTextWithLink.
            var mergedDictionary = links.Merge(parameters);

            conditionsLabel.AsNative<TextView>().SetSpannableTextWithLink(text, BrandColour.Stone3, mergedDictionary);
        }

        /// <summary>
        /// Reads "Lottie/&lt;AnimationName&gt;.json" from the app assets and hands the JSON to the
        /// view. Being async void, callers cannot await it. Any failure, such as a missing asset,
        /// is logged and swallowed, leaving the view without that animation.
        /// </summary>
        async void SetAnimation()
        {
            try
            {
                using (var reader = new StreamReader(global::Android.App.Application.Context.Assets.Open("Lottie/" + config.AnimationName + ".json")))
                {
                    var animation = await reader.ReadToEndAsync();

                    animationView.SetAnimationFromJson(animation, config.AnimationName);
                }
            }
            catch (System.Exception e)
            {
                Log.Debug($"Failed to load Lottie animation '{config.AnimationName}'.", e);
            }
        }

        public void PlayAnimation()
        {
            // With both frames set, playback is limited to the progress range
            // AnimationProgressForFrame computes for them. If either frame is null, the whole
            // animation plays.
            if (config.StartFrame != null && config.EndFrame != null)
            {
                var animationProgresses = animationView.AnimationProgressForFrame(config.StartFrame, config.EndFrame);
                animationView.SetMinAndMaxProgress(animationProgresses.Item1, animationProgresses.Item2);
            }

            animationView?.PlayAnimation();
        }

        /// <summary>
        /// Shared views are built from CreateViewsShared inside OnViewLoadedNative, not here.
        /// </summary>
        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            AnalyticsHelper.LogScreenView("Forgot password");
        }

        void CreateViewsShared()
        {
            title = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliSemiBold(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "Forgot your password?";
            });

            subtitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(20);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.FieldText;
                view.Text = "Please enter your email address and we’ll send you a password reset email.";
            });

            emailField = this.CreateView<MaterialTextField>(view =>
            {
                view.LabelText = "Email";
            });

            button = this.CreateView<BigButton>(view =>
            {
                view.Text = "SEND EMAIL";
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += ResetPasswordActioned;
            });

            // The first segment of the animation, shown on arrival; ResetPasswordActioned later
            // switches to a later segment.
            config = new Config
            {
                AnimationName = "animation_hodieicon_forgotpassword",
                StartFrame = "00:00:00:00",
                EndFrame = "00:00:02:09"
            };

            SetAnimation();
            // SetAnimation cannot be awaited, so playback is scheduled 0.3 seconds later instead.
            // PlayAnimation reads config when it runs, so it uses whichever config is current
            // then.
            WelbeBex.Xplat.Async.DoAfter(0.3, () =>
            {
                PlayAnimation();
            });

            SetAttributedConditionsStringNative("View Pelnetix's terms & conditions of use", "terms & conditions");
        }

        async void ResetPasswordActioned(object sender, EventArgs e)
        {
            DismissKeyboard();

            // Blank or malformed addresses show an inline error and send no request.
            if (string.IsNullOrWhiteSpace(emailField.ValueText) || !emailField.ValueText.IsValidEmailAddress())
            {
                emailField.ShowError(Strings.SignUpFormInvalidEmailError);
                return;
            }

            var cancellationTokenSource = new CancellationTokenSource();
            // Suspends while the request runs. The token source is local and is not cancelled
            // anywhere here.
            bool success = await AppData.RequestForgotPasswordEmail(emailField.ValueText, cancellationTokenSource.Token);

            if (success)
            {
                // Change button's action
                button.Actioned -= ResetPasswordActioned;
                button.Actioned += ReturnToLoginActioned;

                title.IsHidden = true;
                subtitle.Text = @"Ok! The email has been sent. Follow the link in the email to reset your password. Then come back here to log in with your new password.";
                button.Text = "RETURN TO LOG IN";
                emailField.IsHidden = true;

                // Same file, but the range begins at "00:00:02:00" instead of the start, so only
                // the later part plays.
                config = new Config
                {
                    AnimationName = "animation_hodieicon_forgotpassword",
                    StartFrame = "00:00:02:00",
                    EndFrame = "00:00:03:09"
                };

                SetAnimation();
                WelbeBex.Xplat.Async.DoAfter(0.3, () =>
                {
                    PlayAnimation();
                });
            }
            else
            {
                // On failure the form stays as it was and the same handler remains, so the user
                // can retry.
                ShowError("An error has occured while trying to reset the password, please try again.");
            }
        }

        void ReturnToLoginActioned(object sender, EventArgs e)
        {
            // Pops this screen off the navigation stack with animation.
            NavigationController.PopController(true);
        }
    }

    /// <summary>
    /// Android ClickableSpan that forwards taps to a supplied action, used for the link in the
    /// conditions label.
    /// </summary>
    public class ClickableSpanAction : ClickableSpan
    {
        Action onButtonTap;

        public ClickableSpanAction(Action buttonAction)
        {
            onButtonTap = buttonAction;
        }

        public override void OnClick(View widget)
        {
            // Asks the tapped view to redraw before the action runs.
            widget.Invalidate();
            onButtonTap();
        }
    }
}
