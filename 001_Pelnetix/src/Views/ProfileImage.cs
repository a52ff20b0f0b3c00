/*
 * Shows a 36dp round avatar: an image view and a one-letter label stacked in the same
 * ConstraintLayout, each filling it. The label holds the upper-cased first character of the
 * current user's username and serves as the fallback. Setting Image or calling ReloadUI hides the
 * label when an image is present and shows it otherwise. Initialise has to run first, because the
 * constructor adds and constrains the views it creates.
 */
using System;
using System.Linq;

using Android.Content;

using AndroidX.ConstraintLayout.Widget;

using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class ProfileImage : XControl
    {
        #region Subviews

        private ConstraintLayout constraintLayout;

        #endregion

        #region Fields

        private IImageView image;
        private ILabel profileImageLabel;

        #endregion

        public ProfileImage(Context context) : base(context)
        {
            Initialise();

            constraintLayout = new ConstraintLayout(context)
            {
                Id = Android.Views.View.GenerateViewId()
            };
            constraintLayout.Id = Android.Views.View.GenerateViewId();
            
            // The layout is a fixed 36dp square, so the 18dp corner radius below is exactly half
            // its side and both children render as circles.
            AddView(constraintLayout, 36.dp(), 36.dp());

            constraintLayout.AddViews(
                image.AsNative(),
                profileImageLabel.AsNative()
            );

            image.AsNative().SetLayerBorderDrawable(18.dp(), 2, Colour.White, Colour.Transparent);
            // The label gets a solid fill while the image keeps a transparent one, so the letter
            // sits on a filled disc only when it is visible.
            profileImageLabel.AsNative().SetLayerBorderDrawable(18.dp(), 2, Colour.White, BrandColour.Purple2);
            
            // Both children are pinned to all four edges, so they overlap exactly; the label,
            // added last, draws over the image.
            SetConstraints();
        }

        private void SetConstraints()
        {
            var constraintSet = new ConstraintSet();

            var layout = constraintLayout;
            constraintSet.Connect(image.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            constraintSet.Connect(image.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraintSet.Connect(image.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraintSet.Connect(image.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);

            constraintSet.Connect(profileImageLabel.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            constraintSet.Connect(profileImageLabel.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraintSet.Connect(profileImageLabel.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraintSet.Connect(profileImageLabel.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);

            constraintSet.ApplyTo(layout);
        }

        public Image Image { set
            {
                image.Image = value;
                profileImageLabel.IsHidden = image.Image != null;
            } }

        public void ReloadUI()
        {
            // First() throws on an empty username; for a username starting with "m" the label
            // reads "M".
            profileImageLabel.Text = $"{App.UserData.User.Username.First()}".ToUpper();
            profileImageLabel.IsHidden = image.Image != null;
        }
        private void Initialise()
        {
            image = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.CenterCrop;
            });

            profileImageLabel = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliBold(20);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = Colour.White;
                view.Text = $"{App.UserData.User.Username.First()}".ToUpper();
                // The label starts hidden and only appears once Image is set to null or ReloadUI
                // runs with no image.
                view.IsHidden = true;
                view.BackgroundColour = BrandColour.Purple2;
            });
        }
    }
}
