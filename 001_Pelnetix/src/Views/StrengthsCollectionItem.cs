/*
 * Shows one tile in a grid of strengths on Android: a portrait image with a hidden overlay label
 * that shows a selection order number. The tile's size comes from two static values derived once
 * from the screen width. The image is pinned to every edge of a wrap-content ConstraintLayout and
 * sized to those values. Bind only loads the image, while selection state comes from SetIsChecked,
 * which is called separately with a StrengthSelectionOption. OnLayout reshapes the overlay on each
 * layout pass.
 */
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class StrengthsCollectionItem : XCollectionViewItem
    {
        /// <summary>
        /// A third of the screen width in points, converted by dp(); for a 390-point screen that is
        /// 130 points. Both values are read once, when the type is first used, so HostInfo must be
        /// ready by then and later width changes are not seen.
        /// </summary>
        public static readonly int DefaultWidth = (Bootstrapper.HostInfo.ScreenWidthPoints / 3f).dp();
        /// <summary>
        /// The width times 1.41 gives a portrait tile, about 183.3 points high for a 390-point
        /// screen.
        /// </summary>
        public static readonly int DefaultHeight = (Bootstrapper.HostInfo.ScreenWidthPoints / 3f * 1.41f).dp();

        private ConstraintLayout layout;

        public Strength Strength;

        IImageView strengthIcon;

        ILabel selectionLabel;

        public StrengthsCollectionItem(Android.Content.Context context) : base(context)
        {
            InitialiseViews();

            layout = new ConstraintLayout(context);
            layout.Id = Android.Views.View.GenerateViewId();

            AddViews();
            ConfigureConstraints();
        }

        public void AddViews()
        {
            layout.AddViews(
                strengthIcon.AsNative(),
                selectionLabel.AsNative()
            );
            // -2 is WRAP_CONTENT, so the layout takes the size of the fixed-size icon.
            View.AddView(layout, -2, -2);
        }

        void ConfigureConstraints()
        {
            ConstraintSet set = new ConstraintSet();
            set.Connect(strengthIcon.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top);
            set.Connect(strengthIcon.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            set.Connect(strengthIcon.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom);
            set.Connect(strengthIcon.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);

            set.ConstrainHeight(strengthIcon.AsNative().Id, StrengthsCollectionItem.DefaultHeight);
            set.ConstrainWidth(strengthIcon.AsNative().Id, StrengthsCollectionItem.DefaultWidth);

            // Configure the constraints for the selection label
            set.Connect(selectionLabel.AsNative().Id, (int)ConstraintSet.Top, strengthIcon.AsNative().Id, (int)ConstraintSet.Top, 12.dp());
            // 12dp insets on all four sides make the label an overlay that covers the image minus
            // a border.
            set.Connect(selectionLabel.AsNative().Id, (int)ConstraintSet.Left, strengthIcon.AsNative().Id, (int)ConstraintSet.Left, 12.dp());
            set.Connect(selectionLabel.AsNative().Id, (int)ConstraintSet.Bottom, strengthIcon.AsNative().Id, (int)ConstraintSet.Bottom, 12.dp());
            set.Connect(selectionLabel.AsNative().Id, (int)ConstraintSet.Right, strengthIcon.AsNative().Id, (int)ConstraintSet.Right, 12.dp());

            set.ApplyTo(layout);

            selectionLabel.IsHidden = true;
        }

        // Configure the layout to add rounded corner outline
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // Runs after the base layout so selectionLabel.Width holds the measured width. It
            // repeats on each pass, so the outline radius follows size changes.
            base.OnLayout(changed, left, top, right, bottom);

            var native = selectionLabel.AsNative();

            native.ClipToOutline = true;
            native.OutlineProvider = new RoundedCornerOutlineProvider(selectionLabel.Width / 2);
        }

        void LoadImage(string url)
        {
            if (!string.IsNullOrEmpty(url))
                strengthIcon.SetImageFromURL(url);
        }

        void InitialiseViews()
        {
            DynamicDimension = DimensionType.Height;

            strengthIcon = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFill;
            });

            selectionLabel = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliBold(72);
                label.TextColour = Colour.White;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Center;
                label.MaximumLines = 1;
                label.BackgroundColour = Colour.Red.WithAlpha(0.3);
                label.IsHidden = true;
            });
        }

        public void SetIsChecked(StrengthSelectionOption option)
        {
            // Visibility follows IsSelected, and the order text is set either way.
            selectionLabel.IsHidden = !option.IsSelected;

            selectionLabel.Text = $"{option.Order}";

            // The background is reset to the same translucent red used at creation.
            selectionLabel.BackgroundColour = Colour.Red.WithAlpha(0.3);
        }

        public override void Bind()
        {
            // Uses ImageURL, unlike the review item's ImagePillURL. An empty URL leaves the
            // previous image in place, which Unbind clears.
            LoadImage(Strength.ImageURL);
        }

        public override void Unbind()
        {
            strengthIcon.Image = null;
        }
    }
}
