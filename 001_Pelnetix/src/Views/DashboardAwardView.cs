/*
 * Builds a rounded, raised award card: an image at top left with an orange points badge and a
 * one-line caption stacked under it, and a title and subtitle to its right. The constructor runs
 * Initialise and InitialiseNative to create the child views, adds them all to one
 * ConstraintLayout, styles the card, and only then calls SetConstraints, which positions the
 * children by their view ids. The public properties pass text and image straight through to the
 * child views, so the card holds no state of its own beyond them.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Image = WelbeBex.Xplat.UI.Image;

namespace Pelnetix.Views
{
    public class DashboardAwardView : XContainerView
    {
        /// <summary>
        /// Sole direct child of the card, filling it; every content view is placed inside it so
        /// that one ConstraintSet can position them all by id.
        /// </summary>
        private ConstraintLayout constraintLayout;
        private IImageView imageView;
        private ILabel title;
        private ILabel subtitle;
        /// <summary>
        /// Built directly as a native PaddedLabel, not through CreateView, so it is added to the
        /// layout and constrained without AsNative.
        /// </summary>
        private PaddedLabel points;
        private ILabel pointsTitle;

        public DashboardAwardView(Context context) : base(context)
        {
            // Both initialisers must run before the AddViews call below, which takes every child
            // field.
            Initialise();
            InitialiseNative();

            constraintLayout = new ConstraintLayout(context);
            constraintLayout.Id = View.GenerateViewId();
            constraintLayout.Id = View.GenerateViewId();
            AddView(constraintLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            constraintLayout.AddViews(title.AsNative(), subtitle.AsNative(), imageView.AsNative(), points, pointsTitle.AsNative());

            // The outline provider rounds the card to 15dp corners, ClipToOutline clips the
            // children to that shape, and the elevation shadow follows the same outline.
            this.AsNative().ClipToOutline = true;
            this.AsNative().OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            this.AsNative().Elevation = 5.dp();

            // Runs last because ConstraintSet.ApplyTo only affects views that are already children
            // of the layout.
            SetConstraints();
        }

        private void InitialiseNative()
        {
            points = new PaddedLabel(Context);
            // Padding plus the 5dp rounded outline below turns the points text into a pill-shaped
            // badge on the orange background.
            points.Padding = new EdgeInsets(10.dp(), 2.dp(), 10.dp(), 2.dp());
            points.Font = BrandFont.MuliBold(16f);
            points.TextColour = Colour.White;
            points.BackgroundColour = BrandColour.Orange1;
            points.ClipToOutline = true;
            points.OutlineProvider = new RoundedCornerOutlineProvider(5.dp());
        }

        /// <summary>
        /// Lays out two columns: the image sits 58dp square at top left, with the badge and the
        /// caption each tied to both of the image's side edges; the title runs from the image's
        /// right edge to the root's right, and the subtitle sits under the title.
        /// </summary>
        private void SetConstraints()
        {
            var constraintSet = new ConstraintSet();
            var root = constraintLayout;

            // Image
            constraintSet.Connect(imageView.AsNative().Id, ConstraintSet.Top, root.Id, ConstraintSet.Top, Constants.Padding2);
            constraintSet.Connect(imageView.AsNative().Id, ConstraintSet.Left, root.Id, ConstraintSet.Left, Constants.PaddingDoubled);
            constraintSet.ConstrainWidth(imageView.AsNative().Id, 58.dp());
            constraintSet.ConstrainHeight(imageView.AsNative().Id, 58.dp());

            // Points
            constraintSet.Connect(points.Id, ConstraintSet.Top, imageView.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            // Tying both sides to the image with a wrap-content width centres the badge under the
            // image; text wider than 58dp spreads out equally on both sides.
            constraintSet.Connect(points.Id, ConstraintSet.Left, imageView.AsNative().Id, ConstraintSet.Left);
            constraintSet.Connect(points.Id, ConstraintSet.Right, imageView.AsNative().Id, ConstraintSet.Right);
            constraintSet.ConstrainHeight(points.Id, ConstraintSet.WrapContent);
            constraintSet.ConstrainWidth(points.Id, ConstraintSet.WrapContent);

            // Points title
            constraintSet.Connect(pointsTitle.AsNative().Id, ConstraintSet.Top, points.Id, ConstraintSet.Bottom, 10.dp());
            constraintSet.Connect(pointsTitle.AsNative().Id, ConstraintSet.Left, imageView.AsNative().Id, ConstraintSet.Left);
            constraintSet.Connect(pointsTitle.AsNative().Id, ConstraintSet.Right, imageView.AsNative().Id, ConstraintSet.Right);
            // With both top and bottom tied, any spare height places the caption between the badge
            // and the bottom of the card, not directly under the badge.
            constraintSet.Connect(pointsTitle.AsNative().Id, ConstraintSet.Bottom, root.Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.ConstrainHeight(pointsTitle.AsNative().Id, ConstraintSet.WrapContent);
            constraintSet.ConstrainWidth(pointsTitle.AsNative().Id, ConstraintSet.WrapContent);

            // Title
            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Top, root.Id, ConstraintSet.Top, Constants.Padding);
            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Left, imageView.AsNative().Id, ConstraintSet.Right, Constants.PaddingDoubled);
            constraintSet.Connect(title.AsNative().Id, ConstraintSet.Right, root.Id, ConstraintSet.Right, Constants.Padding);
            constraintSet.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

            // Subtitle
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Left, title.AsNative().Id, ConstraintSet.Left);
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Right, root.Id, ConstraintSet.Right, Constants.Padding);
            // As with the caption, the subtitle is held between the title's bottom and the root's
            // bottom, so spare height moves it off the title.
            constraintSet.Connect(subtitle.AsNative().Id, ConstraintSet.Bottom, root.Id, ConstraintSet.Bottom, Constants.Padding2);
            constraintSet.ConstrainHeight(subtitle.AsNative().Id, ConstraintSet.WrapContent);

            // ApplyTo replaces the constraints of root's children with this set, so any constraint
            // not set here is gone.
            constraintSet.ApplyTo(root);
        }

        /// <summary>
        /// Creates the cross-platform views through CreateView, styling each in its callback; title
        /// and subtitle use MaximumLines 0 and fill gravity, while the caption is limited to one
        /// centred line in a smaller font.
        /// </summary>
        private void Initialise()
        {
            imageView = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFit;
            });

            title = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Fill;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliExtraBold(20);
            });

            subtitle = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Fill;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliRegular(16);
            });

            imageView = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFit;
            });

            pointsTitle = this.CreateView<ILabel>(view =>
            {
                view.MaximumLines = 1;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.VerticalGravity = VerticalGravity.Center;
                view.TextColour = BrandColour.Stone3;
                view.Font = BrandFont.MuliSemiBold(12);
            });
        }

        /// <summary>
        /// Write-only: the image is pushed to the image view and cannot be read back through this
        /// card.
        /// </summary>
        public Image Image
        {
            set => imageView.Image = value;
        }

        public string Title
        {
            get => title.Text;
            set => title.Text = value;
        }

        public string Subtitle
        {
            get => subtitle.Text;
            set => subtitle.Text = value;
        }

        /// <summary>
        /// Shown as given in the badge; no number formatting is applied.
        /// </summary>
        public string Points
        {
            get => points.Text;
            set => points.Text = value;
        }

        public string PointsTitle
        {
            get => pointsTitle.Text;
            set => pointsTitle.Text = value;
        }
    }
}
