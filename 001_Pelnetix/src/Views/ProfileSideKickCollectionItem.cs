/*
 * Collection cell showing one sidekick of a quest, with its image, title, subtitle, expandable
 * description, disclosure arrow and separator stacked top to bottom. The owner must assign
 * Sidekick and Quest before calling Bind or setting Collapsed, because both paths read them. Bind
 * fills the text and the image and picks the revealed or the locked wording from
 * Quest.IsSidekickRevealed. Setting Collapsed runs UpdateUINative, which shows or hides the
 * description, swaps the arrow glyph, sets the title font and re-anchors the arrow. Unbind clears
 * the loaded image when the cell is recycled.
 */
using System;

using Android.Content;
using Android.Graphics;

using AndroidX.ConstraintLayout.Widget;

using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class ProfileSideKickCollectionItem : XCollectionViewItem
    {
        private ConstraintLayout layout;

        /// <summary>
        /// Bind, LoadImage and UpdateUINative dereference these without null checks, so both must
        /// be set before either path runs.
        /// </summary>
        public Models.Sidekick Sidekick;
        public Models.Quest Quest;

        public bool Collapsed
        {
            get => _collapsed;
            // Every assignment, even of the same value, rebuilds the constraints through
            // UpdateUINative, so it fails if Quest is still null.
            set
            {
                _collapsed = value;
                UpdateUINative();
            }
        }

        #region Subviews

        private MaskedImageView sideKickIcon;
        private ILabel title;
        private ILabel subtitle;
        private ILabel description;
        private IImageView arrowView;
        private IContainerView separatorLine;

        #endregion

        #region Fields

        /// <summary>
        /// Starts collapsed to match the initial chevron-down and the hidden description. Until
        /// Collapsed is first assigned, the arrow stays anchored below the description rather than
        /// level with the subtitle.
        /// </summary>
        private bool _collapsed = true;

        #endregion

        /// <summary>
        /// The order matters: the subviews must exist before AddViews places them, and they must be
        /// in the layout before ConfigureConstraints refers to their ids.
        /// </summary>
        public ProfileSideKickCollectionItem(Context context) : base(context)
        {
            // Initialise the views.
            InitialiseViews();

            layout = new ConstraintLayout(context)
            {
                Id = Android.Views.View.GenerateViewId()
            };

            AddViews();

            ConfigureConstraints();
        }

        public void AddViews()
        {
            // Add the views.
            layout.AddViews(
                sideKickIcon.AsNative(),
                title.AsNative(),
                subtitle.AsNative(),
                description.AsNative(),
                arrowView.AsNative(),
                separatorLine.AsNative()
            );
            
            // The inner layout fills the cell's root view; its children then position themselves
            // through the constraint set.
            View.AddView(layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);

            // This clips the sidekick image to rounded corners with a 15dp radius.
            sideKickIcon.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            sideKickIcon.AsNative().ClipToOutline = true;
        }
        private void ConfigureConstraints()
        {
            var constraintSet = new ConstraintSet();

            constraintSet.Connect(sideKickIcon.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
            constraintSet.Connect(sideKickIcon.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            constraintSet.Connect(sideKickIcon.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            // The image height equals the screen width minus twice Padding2, which matches the
            // width left between its side paddings. If ScreenWidthPoints is 360, the height is
            // 360.dp() - 2 * Padding2.
            constraintSet.ConstrainHeight(sideKickIcon.AsNative().Id, Bootstrapper.HostInfo.ScreenWidthPoints.dp() - Constants.Padding2 * 2);

            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Top, sideKickIcon.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintSet.ConstrainHeight(title.AsNative().Id, Android.Views.ViewGroup.LayoutParams.WrapContent);
            
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom);
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintSet.ConstrainHeight(subtitle.AsNative().Id, Android.Views.ViewGroup.LayoutParams.WrapContent);

            constraintSet.Connect(description.AsNative().Id, ConstraintSet.Top, subtitle.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            // The description takes its horizontal extent from the subtitle instead of from the
            // layout.
            constraintSet.Connect(description.AsNative().Id, ConstraintSet.Left, subtitle.AsNative().Id, ConstraintSet.Left);
            constraintSet.Connect(description.AsNative().Id, ConstraintSet.Right, subtitle.AsNative().Id, ConstraintSet.Right);
            constraintSet.ConstrainHeight(description.AsNative().Id, Android.Views.ViewGroup.LayoutParams.WrapContent);
            
            constraintSet.Connect(arrowView.AsNative().Id, ConstraintSet.Top, description.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.Connect(arrowView.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintSet.ConstrainHeight(arrowView.AsNative().Id, 25.dp());
            constraintSet.ConstrainWidth(arrowView.AsNative().Id, 25.dp());

            // The separator is the only child tied to the layout bottom, so with DynamicDimension
            // set to Height, the chain of tops from the image down to here decides the cell
            // height.
            constraintSet.Connect(separatorLine.AsNative().Id, ConstraintSet.Top, arrowView.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.Connect(separatorLine.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.Connect(separatorLine.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            constraintSet.Connect(separatorLine.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            constraintSet.ConstrainHeight(separatorLine.AsNative().Id, 1.dp());
            
            constraintSet.ApplyTo(layout);

            // Hide elements based on state.
            description.AsNative().Visibility = Android.Views.ViewStates.Gone;
           }

        /// <summary>
        /// Bind does not call this method, so the arrow visibility and the title font change only
        /// when Collapsed is assigned.
        /// </summary>
        private void UpdateUINative()
        {
            // Update the views based on state.
            var revealed = Quest.IsSidekickRevealed();
            
            description.AsNative().Visibility = Collapsed == false ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            arrowView.Image = Icon.Image(Collapsed == false ? "chevron-up" : "chevron-down", 25, BrandColour.Stone2);
            // The arrow is shown only for a revealed sidekick, so a locked one cannot be expanded
            // visually.
            arrowView.AsNative().Visibility = revealed == true ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;

            // The locked state uses a long sentence as its title, so it gets a smaller regular
            // font instead of the 32pt heading.
            title.Font = revealed == true ? BrandFont.MuliExtraBold(32) : BrandFont.MuliRegular(16);

            var constraintSet = new ConstraintSet();
            // Cloning keeps every constraint from ConfigureConstraints, and clearing the old top
            // anchor first leaves only one top rule for the arrow.
            constraintSet.Clone(layout);

            constraintSet.Clear(arrowView.AsNative().Id, ConstraintSet.Top);

            // When collapsed, the arrow's top lines up with the subtitle's top so it sits beside
            // it; when expanded, it moves under the description.
            if (Collapsed == true)
                constraintSet.Connect(arrowView.AsNative().Id, ConstraintSet.Top, subtitle.AsNative().Id, ConstraintSet.Top);
            else
                constraintSet.Connect(arrowView.AsNative().Id, ConstraintSet.Top, description.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            
            constraintSet.ApplyTo(layout);
        }

        private void LoadImage(string url)
        {
            // A null or empty URL skips the load, so the previous image stays until Unbind clears
            // it.
            if(string.IsNullOrEmpty(url) == false)
            {
                // The quest colour is passed along with the URL as the colour for the image load.
                sideKickIcon.ContentImageView.LoadImage(url, Colour.FromString(Quest.ColorHexString));
            }
        }
        private void InitialiseViews()
        {
            // The cell height is taken from its content rather than being fixed.
            DynamicDimension = DimensionType.Height;

            // Sidekick image.
            sideKickIcon = this.CreateView<MaskedImageView>(view =>
            {
                view.BackgroundColour = BrandColour.Placeholder;
                view.ContentImageView.imageView.ScaleMode = ImageScaleMode.Fit;
            });

            // Sidekick title.
            title = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliExtraBold(32);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });

            // Sidekick subtitle.
            subtitle = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliExtraBold(16);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });

            // Sidekick description.
            description = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliRegular(14);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.IsHidden = true;
            });

            // Disclosure arrow.
            arrowView = this.CreateView<IImageView>(view =>
            {
                view.Image = Icon.Image("chevron-down", 25, BrandColour.Stone2);
                view.ScaleMode = ImageScaleMode.CenterCrop;
            });
            
            // Separator line.
            separatorLine = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.GreyBorder;
            });
        }
        public override void Bind()
        {
            // Bind our underlying data.
            description.Text = Sidekick.Content;
            LoadImage(Sidekick.ThumbURL);
            sideKickIcon.ThemeColour = Colour.FromString(Quest.ColorHexString);
            // The number of levels still to complete is cast straight to LinesThickness and set as
            // the mask's thickness.
            sideKickIcon.thickness = (LinesThickness)Quest.LevelsUntilSidekickReveal();

            // Show, or hide if not rivealed.
            if(Quest.IsSidekickRevealed() == true)
            {
                sideKickIcon.SetMaskHidden(true);

                title.Text = Sidekick.Title;
                // A null Subtitle would throw here, but only when the sidekick is revealed.
                subtitle.Text = Sidekick.Subtitle.ToUpper();
            }
            else
            {
                // Locked sidekicks keep the mask over the image and show the quest-completion
                // prompt instead of their own title.
                sideKickIcon.SetMaskHidden(false);

                title.Text = $"Complete all levels in the {Quest.Title} quest to reveal this sidekick.";
                subtitle.Text = "";
            }
        }

        public override void Unbind()
        {
            // Clearing the image keeps a recycled cell from briefly showing the previous sidekick.
            // It also stops that image from lingering when the next Bind has no URL.
            sideKickIcon.ContentImageView.imageView.Image = null;
        }
    }
}
