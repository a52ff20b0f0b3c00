/*
 * One onboarding page: a 110dp-tall Lottie animation above a centred, wrapping description.
 * Configure stores the Config, starts loading the animation JSON from the app's Lottie assets
 * folder without waiting, and sets the description, either as plain text or, when LinksToPageID is
 * set, underlined and tappable to open that page through a deep link. PlayAnimation reads the
 * stored Config, so it must follow Configure; when both frame names are given it limits playback
 * to that range, otherwise the whole animation plays.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Com.Airbnb.Lottie;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Orientation = Android.Widget.Orientation;
using static WelbeBex.Xplat.UI.Droid.DroidExtensions;

namespace Pelnetix.Views
{
    public class OnboardingPanel : XContainerView
    {
        public OnboardingPanel(Context context) : base(context)
        {
            // Creates the description label, which the AddView calls below dereference.
            Initialise();
            animationView = new LottieAnimationView(Context);

            var stackView = new LinearLayout(context);
            stackView.Orientation = Orientation.Vertical;

            // Zero weight keeps the fixed height; both children get the same doubled horizontal
            // margins.
            stackView.AddView(animationView, -1, dp(110), 0, config => { config.SetMargins(Constants.PaddingDoubled, 0, Constants.PaddingDoubled, 0); });
            stackView.AddView(descriptionLabel.AsNative(), -1, -2, 0, config => { config.SetMargins(Constants.PaddingDoubled, Constants.Padding2, Constants.PaddingDoubled, 0); });

            AddView(stackView, -1, -1);
        }

        /// <summary>
        /// async void: Configure returns before the JSON is read, and any failure to open or read
        /// the asset is caught and logged here rather than thrown.
        /// </summary>
        private async void SetAnimation()
        {
            try
            {
                // For an AnimationName of "welcome" this opens the asset "Lottie/welcome.json";
                // the reader is disposed once the text is read.
                using (var stream = new System.IO.StreamReader(Android.App.Application.Context.Assets.Open($"Lottie/{config.AnimationName}.json")))
                {
                    var jsonString = await stream.ReadToEndAsync();
                    // The name doubles as Lottie's cache key for the parsed animation.
                    animationView.SetAnimationFromJson(jsonString, config.AnimationName);
                }
            }
            catch (Exception ex)
            {
                Log.Debug($"Failed to load Lottie animation '{config.AnimationName}'.", ex);
            }
        }

        public void PlayAnimation()
        {
            // Both frames must be present; with either one null the previous progress range is
            // left as it is.
            if (config.StartFrame != null && config.EndFrame != null) 
            {
                // The two frame names are converted into progress fractions that bound playback.
                var (startProgress, endProgress) = animationView.AnimationProgressForFrame(config.StartFrame, config.EndFrame);
                animationView.SetMinAndMaxProgress(startProgress, endProgress);
            }

            animationView?.PlayAnimation();
        }

        public Font DescriptionFont
        {
            set
            {
                descriptionLabel.Font = value;
            }
        }

        private void Initialise()
        {
            descriptionLabel = this.CreateView<ILabel>(view =>
            {
                view.BackgroundColour = Colour.Transparent;
                view.Font = BrandFont.MuliRegular(24);
                view.TextColour = BrandColour.FieldText;
                view.MaximumLines = 999;
                view.VerticalGravity = VerticalGravity.Top;
                view.LineTruncationMode = LineTruncation.WordWrap;
                view.HorizontalGravity = HorizontalGravity.Center;
            });
        }

        public void Configure(Config config)
        {
            this.config = config;

            SetAnimation();

            // A page id switches the description to a styled, clickable link instead of plain
            // text.
            if (config.LinksToPageID.HasValue) 
            {
                descriptionLabel.SetUnderlinedAttributedLabelText(config.Description, BrandColour.Cranberry1);

                descriptionLabel.AsNative().Click += (s, e) =>
                {
                    // For page id 12 this opens "{DeepLink.Scheme}:app/page/12"; the handler uses
                    // the config passed to this call.
                    App.Instance.HtmlLinkActioned($"{Models.DeepLink.Scheme}:app/page/{config.LinksToPageID}");
                };
            }
            else
            {
                descriptionLabel.Text = config.Description;
            }
        }

        public class Config
        {
            public string AnimationName { get; set; }
            public string Description { get; set; }
            public string StartFrame { get; set; }
            public string EndFrame { get; set; }
            /// <summary>
            /// Null means the description is plain text with no link.
            /// </summary>
            public int? LinksToPageID { get; set; } = null;

        }

        private LottieAnimationView animationView;
        private ILabel descriptionLabel;
        private Config config;
    }
}
