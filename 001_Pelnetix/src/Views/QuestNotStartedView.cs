/*
 * Builds an Android card for a quest that has not been started. The card holds a header image with
 * a play control over it, a description, a "More info" link, and either a bottom text label or a
 * large start button. The constructor first creates the child views, then places them in a white,
 * rounded, raised ConstraintLayout and positions them with one constraint set. Assigning Quest
 * fills the text, play control and image from the model, and HasStartButton picks which bottom
 * view shows. Taps open the video player, an in-app page or a browser, or select the quest's first
 * level.
 */
using System;
using WelbeBex.Graphics.Icons.MaterialDesign;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;

using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Orientation = Android.Widget.Orientation;
using AndroidX.ConstraintLayout.Widget;

namespace Pelnetix.Views
{
    public class QuestNotStartedView : XContainerView
    {
        ConstraintLayout constraintLayout;

        /// <summary>
        /// Written only by the Quest setter, which also refreshes the views; the tap handlers read
        /// it through the property when tapped, so they act on the latest assignment.
        /// </summary>
        Quest _quest;
        /// <summary>
        /// Reaches the views only when the HasStartButton setter runs UpdateUINative.
        /// </summary>
        bool _hasStartButton;

        IImageView headerImage;
        XControl playButton;
        ILabel description;
        ITextButton moreInfoButton;
        ILabel bottomLabel;
        
        BigButton startButton;
        IContainerView containerView;

        public QuestNotStartedView(Android.Content.Context context) : base(context)
        {
            // Must come first, because the child view fields stay null until Initialise creates
            // them and AddViews below reads them.
            Initialise();

            // The layout needs an id, because SetConstraints ties children to the parent's id.
            constraintLayout = new ConstraintLayout(context) { Id = GenerateViewId() };
            constraintLayout.Id = GenerateViewId();
            constraintLayout.SetBackgroundColor(Colour.White);
            // In Android layout params, -1 is match parent and -2 is wrap content: the card fills
            // the width, less Padding2 on each side, and is as tall as its content.
            AddView(constraintLayout, -1, -2, config => config.SetMargins(Constants.Padding2, 0, Constants.Padding2, 0));
            constraintLayout.AddViews(
                description.AsNative(),
                moreInfoButton.AsNative(),
                headerImage.AsNative(),
                playButton.AsNative(),
                bottomLabel.AsNative(),
                startButton.AsNative()
            );
            // The 15dp outline shapes the elevation shadow, and with ClipToOutline it also trims
            // children such as the header image to the rounded corners.
            constraintLayout.SetClipChildren(false);
            constraintLayout.SetClipToPadding(false);
            constraintLayout.OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            constraintLayout.Elevation = 4.dp();
            constraintLayout.ClipToOutline = true;

            // Runs after AddViews, since ConstraintSet.ApplyTo applies only to children already in
            // the layout.
            SetConstraints();
        }

        /// <summary>
        /// Stacks the views from top to bottom: header, description, more info, then the bottom
        /// label and the start button in the same slot. Only one of those two is visible, and a
        /// Gone view adds no height to a ConstraintLayout.
        /// </summary>
        void SetConstraints()
        {
            var constraints = new ConstraintSet();
            var constraintLayout = this.constraintLayout;

            constraints.Connect(headerImage.AsNative().Id, (int)ConstraintSet.Top, constraintLayout.Id, (int)ConstraintSet.Top);
            constraints.Connect(headerImage.AsNative().Id, (int)ConstraintSet.Left, constraintLayout.Id, (int)ConstraintSet.Left);
            constraints.Connect(headerImage.AsNative().Id, (int)ConstraintSet.Right, constraintLayout.Id, (int)ConstraintSet.Right);
            constraints.ConstrainHeight(headerImage.AsNative().Id, 230.dp());

            // Tied to the header on all four sides, so the play control covers the image and sits
            // centred on it.
            constraints.Connect(playButton.AsNative().Id, (int)ConstraintSet.Top, headerImage.AsNative().Id, (int)ConstraintSet.Top);
            constraints.Connect(playButton.AsNative().Id, (int)ConstraintSet.Left, headerImage.AsNative().Id, (int)ConstraintSet.Left);
            constraints.Connect(playButton.AsNative().Id, (int)ConstraintSet.Right, headerImage.AsNative().Id, (int)ConstraintSet.Right);
            constraints.Connect(playButton.AsNative().Id, (int)ConstraintSet.Bottom, headerImage.AsNative().Id, (int)ConstraintSet.Bottom);

            constraints.Connect(description.AsNative().Id, (int)ConstraintSet.Top, headerImage.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(description.AsNative().Id, (int)ConstraintSet.Left, constraintLayout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraints.Connect(description.AsNative().Id, (int)ConstraintSet.Right, constraintLayout.Id, (int)ConstraintSet.Right, Constants.Padding);
            // WrapContent lets a long description grow the card instead of being cut off.
            constraints.ConstrainHeight(description.AsNative().Id, ConstraintSet.WrapContent);

            constraints.Connect(moreInfoButton.AsNative().Id, (int)ConstraintSet.Top, description.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(moreInfoButton.AsNative().Id, (int)ConstraintSet.Left, constraintLayout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraints.ConstrainHeight(moreInfoButton.AsNative().Id, 40.dp());

            constraints.Connect(bottomLabel.AsNative().Id, (int)ConstraintSet.Top, moreInfoButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(bottomLabel.AsNative().Id, (int)ConstraintSet.Left, constraintLayout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraints.Connect(bottomLabel.AsNative().Id, (int)ConstraintSet.Right, constraintLayout.Id, (int)ConstraintSet.Right, Constants.Padding);
            // The bottom tie to the parent closes the chain, so the wrap-content card takes its
            // height from the views stacked above.
            constraints.Connect(bottomLabel.AsNative().Id, (int)ConstraintSet.Bottom, constraintLayout.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.ConstrainHeight(bottomLabel.AsNative().Id, ConstraintSet.WrapContent);

            constraints.Connect(startButton.AsNative().Id, (int)ConstraintSet.Top, moreInfoButton.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(startButton.AsNative().Id, (int)ConstraintSet.Left, constraintLayout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraints.Connect(startButton.AsNative().Id, (int)ConstraintSet.Right, constraintLayout.Id, (int)ConstraintSet.Right, Constants.Padding);
            constraints.Connect(startButton.AsNative().Id, (int)ConstraintSet.Bottom, constraintLayout.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.ConstrainHeight(startButton.AsNative().Id, 58.dp());

            constraints.ApplyTo(constraintLayout);
        }

        void LoadImage(string url)
        {
            // A null or empty URL leaves the image unchanged, so only the grey background shows.
            if (!string.IsNullOrEmpty(url))
            {
                headerImage.SetImageFromURL(url);
            }
        }

        void UpdateUINative()
        {
            // The two flags are opposites, so exactly one bottom view is visible. For example,
            // true hides the label and shows the 58dp button.
            bottomLabel.AsNative().Visibility = HasStartButton ? ViewStates.Gone : ViewStates.Visible;
            startButton.AsNative().Visibility = !HasStartButton ? ViewStates.Gone : ViewStates.Visible;
        }

        public Quest Quest
        {
            set
            {
                _quest = value;
                // LoadUI runs on every assignment, and it reads the new quest at once.
                LoadUI();
            }

            get
            {
                return _quest;
            }
        }

        public bool HasStartButton
        {
            set
            {
                _hasStartButton = value;

                UpdateUINative();
            }

            get { return _hasStartButton; }
        }

        public string BottomDescription
        {
            set
            {
                // Write-only: it goes straight to the label, with no stored copy, so it survives
                // later Quest assignments.
                bottomLabel.Text = value;
            }
        }

        void Initialise()
        {
            headerImage = this.CreateView<IImageView>((IImageView view) =>
            {
                view.ScaleMode = ImageScaleMode.AspectFill;
                view.BackgroundColour = BrandColour.GreyBorder;
            });

            // The play control has no look of its own here; it is a tap target over the header
            // image.
            playButton = this.CreateView<XControl>((view) => view.Actioned += PlayVideoActioned);

            description = this.CreateView<ILabel>((label) =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Centre;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });

            bottomLabel = this.CreateView<ILabel>((label) =>
            {
                label.Font = BrandFont.MuliBold(14);
                label.TextColour = BrandColour.Stone2;
                label.VerticalGravity = VerticalGravity.Centre;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });

            moreInfoButton = this.CreateView<ITextButton>((label) =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.Actioned += MoreInfoActioned;
                label.BorderColour = Colour.Transparent;
                label.BackgroundColour = Colour.Transparent;
                label.HighlightedBackgroundColour = Colour.Transparent;
                label.HighlightedTextColour = BrandColour.Orange1;
                label.TextColour = BrandColour.Blue2;
                // Sets underlined text in blue, with orange for the highlighted state, matching
                // the colours set above.
                label.SetUnderlinedAttributedButtonText("More info", BrandColour.Blue2, BrandColour.Orange1);
            });

            startButton = this.CreateView<BigButton>((button) =>
            {
                button.Text = "START HERE!";
                button.Style = ButtonStyle.FilledPurpleWithShadow;
                // Quest and Levels[0] are read when tapped, so the button starts the first level
                // of whichever quest was assigned last.
                button.Actioned += (s, e) => FlowManager.Shared.LevelSelected(Quest.Levels[0]);
            });
            containerView = this.CreateView<IContainerView>((view) =>
            {
                view.BackgroundColour = Colour.White;
            });
        }

        void LoadUI()
        {
            description.Text = Quest.Content;
            // Hiding the control when there is no video URL means PlayVideoActioned is reachable
            // only through a quest that has one.
            playButton.IsHidden = string.IsNullOrEmpty(Quest.VideoURL);
            LoadImage(Quest.ImageURL);
        }

        void PlayVideoActioned(object sender, EventArgs e)
        {
            // The URL is read at tap time, not stored when the control is set up.
            App.Activity.OpenVideoPlayerActivity(Quest.VideoURL);
        }

        void MoreInfoActioned(object sender, EventArgs e)
        {
            // An in-app page wins over the web link. For example, PageId "42" gives
            // "hodieskills:pages/42"; only a null or empty PageId falls back to MoreInfoURL in a
            // browser.
            if (!string.IsNullOrEmpty(Quest.PageId))
                App.Instance.HtmlLinkActioned($"hodieskills:pages/{Quest.PageId}");
            else
                App.Instance.OpenBrowser(Quest.MoreInfoURL);
        }
    }
}
