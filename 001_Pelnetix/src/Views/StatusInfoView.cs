/*
 * Builds an Android card that shows a fixed "CURRENT CHAPTER" caption, a larger line of text and a
 * square image, filled from a UserDataStatus. The constructor creates the child views, places them
 * in one ConstraintLayout that fills the card, and then pins them with a ConstraintSet so the text
 * column sits to the left of the image. Assigning Status stores it and at once pushes its Title
 * and ImageURL into the views; nothing data-driven appears until that setter runs.
 */
using Android.Content;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class StatusInfoView : WelbeBex.Xplat.UI.Droid.XContainerView
    {
        /// <summary>
        /// Sole direct child of the card; every subview is added here and positioned by the
        /// ConstraintSet in SetConstraints.
        /// </summary>
        ConstraintLayout constraintLayout;

        ILabel title;
        ILabel bigSubtitle;
        IImageView imageView;
        /// <summary>
        /// Last value given to Status; read back by the getter and by ReloadUI.
        /// </summary>
        UserDataStatus status;

        public StatusInfoView(Context context) : base(context)
        {
            // Must run first: the subview array and SetConstraints read title, bigSubtitle and
            // imageView, which stay null until Initialise assigns them.
            Initialise();
			constraintLayout = new ConstraintLayout(context) { Id = View.GenerateViewId() };
            constraintLayout.Id = View.GenerateViewId();
            this.AddView(constraintLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            var subviews = new View[] { title.AsNative(), bigSubtitle.AsNative(), imageView.AsNative() };
            constraintLayout.AddViews(subviews);
            this.AsNative().SetLayerBorderDrawable(15.dp(), 1.dp(), BrandColour.Stone4, Colour.Transparent);
            // Runs last because the ConstraintSet refers to the layout's Id and the subviews' Ids,
            // and ApplyTo acts on views already inside the layout.
            SetConstraints();
        }


        void SetConstraints()
        {
            var constraintSet = new ConstraintSet();

            var parent = constraintLayout;

            // The image is a 56dp square held to the top, right and bottom edges with Padding2;
            // with both vertical edges connected and a fixed height, ConstraintLayout centres it
            // vertically when the card is taller than 56dp plus both margins.
            constraintSet.Connect(imageView.AsNative().Id, ConstraintSet.Top, parent.Id, ConstraintSet.Top, Constants.Padding2);
            constraintSet.Connect(imageView.AsNative().Id, ConstraintSet.Right, parent.Id, ConstraintSet.Right, Constants.Padding2);
            constraintSet.Connect(imageView.AsNative().Id, ConstraintSet.Bottom, parent.Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.ConstrainWidth(imageView.AsNative().Id, 56.dp());
            constraintSet.ConstrainHeight(imageView.AsNative().Id, 56.dp());

            // Both text views span from the left edge to Padding2 before the image's left side, so
            // their text does not run under the image.
            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Top, parent.Id, ConstraintSet.Top, Constants.Padding2);
            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Right, imageView.AsNative().Id, ConstraintSet.Left, Constants.Padding2);
            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding2);
            constraintSet.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

            // The subtitle hangs 5dp under the title and is also tied to the bottom edge, linking
            // the text column to the card's height.
            constraintSet.Connect(bigSubtitle.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, 5.dp());
            constraintSet.Connect(bigSubtitle.AsNative().Id, ConstraintSet.Right, imageView.AsNative().Id, ConstraintSet.Left, Constants.Padding2);
            constraintSet.Connect(bigSubtitle.AsNative().Id, ConstraintSet.Left, parent.Id, ConstraintSet.Left, Constants.Padding2);
            constraintSet.Connect(bigSubtitle.AsNative().Id, ConstraintSet.Bottom, parent.Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.ConstrainHeight(bigSubtitle.AsNative().Id, ConstraintSet.WrapContent);

            constraintSet.ApplyTo(parent);
        }

        /// <summary>
        /// A null or empty URL is ignored, so whatever image was shown before stays on screen.
        /// </summary>
        void LoadImage(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                imageView.SetImageFromURL(url);
            }
        }


        /// <summary>
        /// Creates the child views through the base class and styles them; of the text, only the
        /// subtitle is later filled from data.
        /// </summary>
        void Initialise()
        {
            imageView = CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFill;
            });

            title = CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone3;
                view.Font = BrandFont.MuliBold(13);
                // Fixed caption; ReloadUI never changes it.
                view.Text = "CURRENT CHAPTER";
            });
            bigSubtitle = CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliBold(20);
            });

            imageView = CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFill;
            });
        }

        public UserDataStatus Status
        {
            get { return status; }
            // Every assignment redraws, even when the same object is set again; assigning null
            // makes ReloadUI throw a NullReferenceException when it reads Title.
            set
            {
                status = value;
                ReloadUI();
            }
        }

        /// <summary>
        /// Copies the current status into the subtitle and image; the caption is left untouched.
        /// </summary>
        void ReloadUI()
        {
            bigSubtitle.Text = status.Title;
            LoadImage(status.ImageURL);
        }
    }
}
