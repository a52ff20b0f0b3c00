/*
 * Builds an Android card with rounded, clipped corners that stacks a heading, a thin orange rule,
 * an 80 by 70dp image and a small caption, with the text and image centred horizontally. The
 * constructor creates the children, places them in one ConstraintLayout that fills the control and
 * then lays them out with a ConstraintSet. The heading is set directly through TitleText, while
 * assigning Status fills the caption and image from a UserDataStatus.
 */
using Android.Content;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class StatusView : XControl
    {
        /// <summary>
        /// Holds every child; SetConstraints uses its Id as the parent in all connections.
        /// </summary>
        ConstraintLayout constraintLayout;
        ILabel TitleLabel;
        WelbeBex.Xplat.UI.Droid.XContainerView SeparatorView;
        IImageView StatusImage;
        ILabel StatusLabel;
        /// <summary>
        /// Backing field for Status; ReloadUI reads it back through the property getter.
        /// </summary>
        UserDataStatus _status;

        public StatusView(Context context) : base(context)
        {
            // Creates the four children first; the subview array and SetConstraints dereference
            // them and would fail on null fields otherwise.
            Initialise();
			constraintLayout = new ConstraintLayout(context) { Id = View.GenerateViewId() };
            constraintLayout.Id = View.GenerateViewId();
            this.AddView(constraintLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            var subviews = new View[] { TitleLabel.AsNative(), StatusLabel.AsNative(), StatusImage.AsNative(), SeparatorView.AsNative() };
            constraintLayout.AddViews(subviews);
            // Clipping to an outline with 15dp rounded corners trims children such as the image or
            // separator at the curved edges instead of letting them draw past them.
            this.AsNative().ClipToOutline = true;
            this.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            SetConstraints();
        }


        void SetConstraints()
        {
            var constraintSet = new ConstraintSet();

            var parent = constraintLayout;

            // The heading touches the top edge with no margin and spans the width minus Padding on
            // each side.
            constraintSet.Connect(TitleLabel.AsNative().Id, ConstraintSet.Top, parent.Id, ConstraintSet.Top);
            constraintSet.Connect(TitleLabel.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(TitleLabel.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding);
            constraintSet.ConstrainHeight(TitleLabel.AsNative().Id, ConstraintSet.WrapContent);

            // The separator is a 1dp full-width line directly below the heading, with no side
            // margins.
            constraintSet.Connect(SeparatorView.AsNative().Id, ConstraintSet.Top, TitleLabel.AsNative().Id, ConstraintSet.Bottom);
            constraintSet.Connect(SeparatorView.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left);
            constraintSet.Connect(SeparatorView.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right);

            constraintSet.ConstrainHeight(SeparatorView.AsNative().Id, 1.dp());
            // The image's top is tied to the separator's top rather than its bottom, so it sits
            // Padding below the line's top edge; with left and right both tied to the parent and a
            // fixed 80dp width, it is centred horizontally.
            constraintSet.Connect(StatusImage.AsNative().Id, ConstraintSet.Top, SeparatorView.AsNative().Id, ConstraintSet.Top, Constants.Padding);
            constraintSet.Connect(StatusImage.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(StatusImage.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding);
            constraintSet.ConstrainWidth(StatusImage.AsNative().Id, 80.dp());
            constraintSet.ConstrainHeight(StatusImage.AsNative().Id, 70.dp());

            // The caption follows directly under the image and is tied to the bottom edge,
            // completing a vertical run of constraints from top to bottom.
            constraintSet.Connect(StatusLabel.AsNative().Id, ConstraintSet.Top, StatusImage.AsNative().Id, ConstraintSet.Bottom);
            constraintSet.Connect(StatusLabel.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.Connect(StatusLabel.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding);
            constraintSet.Connect(StatusLabel.AsNative().Id, ConstraintSet.Bottom, parent.Id, ConstraintSet.Bottom);
            constraintSet.ConstrainHeight(StatusLabel.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.ApplyTo(parent);
        }

        /// <summary>
        /// Skips null or empty URLs, leaving any earlier image in place.
        /// </summary>
        void LoadImage(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                StatusImage.SetImageFromURL(url);
            }
        }


        /// <summary>
        /// Styles each child as it is created: heading and caption centred, separator given an
        /// orange background, image set to AspectFill.
        /// </summary>
        void Initialise()
        {
            TitleLabel = CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliBold(25);
            });
            SeparatorView = CreateView<WelbeBex.Xplat.UI.Droid.XContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.Orange1;
            });
            StatusLabel = CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.Sky3;
                view.Font = BrandFont.MuliSemiBold(12);
            });

            StatusImage = CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFill;
            });
        }

        /// <summary>
        /// Write-only: the heading text goes straight into the label and is not stored, so Status
        /// never changes it.
        /// </summary>
        public string TitleText
        {
            set { TitleLabel.Text = value; }
        }

        public UserDataStatus Status
        {
            get { return _status; }
            // Each assignment refreshes the caption and image at once; a null value makes ReloadUI
            // throw when it reads Title.
            set
            {
                _status = value;
                ReloadUI();
            }
        }

        /// <summary>
        /// Reads through the Status property rather than the field; the heading keeps whatever
        /// TitleText last set.
        /// </summary>
        void ReloadUI()
        {
            StatusLabel.Text = Status.Title;
            LoadImage(Status.ImageURL);
        }
    }
}
