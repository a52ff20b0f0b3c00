/*
 * Builds a fixed-size card that shows a sidekick's image with a title and subtitle beneath it. The
 * constructor creates the child views, adds them to a constraint layout and then pins them, in
 * that order, because each step uses views the earlier step made. Bind and LoadImage read the
 * Sidekick and Quest fields, so both must be set before Bind runs. Bind shows either the
 * sidekick's text or a masked image with a level countdown.
 */
using Android.Content;
using Android.Graphics;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using AndroidX.ConstraintLayout.Widget;
using Android.App;
using Android.OS;
using Android.Views;
using static Android.Views.View;
using Color = WelbeBex.Xplat.UI.Colour;

namespace Pelnetix.Views
{
    public class SidekickCollectionItem : XCollectionViewItem
    {
        /// <summary>
        /// The 200dp image, a 10dp gap and both wrap-content labels are laid out within this
        /// height.
        /// </summary>
        public static readonly int FixedHeight = 265.dp();

        private ConstraintLayout layout;
        public Models.Sidekick Sidekick;
        public Models.Quest Quest;
        private MaskedImageView image;
        private XLabel titleLabel;
        private XLabel subtitleLabel;

        public SidekickCollectionItem(Context context) : base(context)
        {
            // Must run first, because AddViews and ConfigureConstraints use these views and their
            // Ids.
            InitialiseViews();
            // A generated Id is needed because every constraint to the parent goes through
            // layout.Id.
            layout = new ConstraintLayout(context)
            {
                Id = GenerateViewId()
            };
            AddViews();
            ConfigureConstraints();
        }

        public void AddViews()
        {
            Extensions.AddViews(layout, image, titleLabel, subtitleLabel);

            View.AddView(layout, 200.dp(), FixedHeight);

            image.OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
            image.ClipToOutline = true;

        }

        void ConfigureConstraints()
        {
            var layoutConstraint = new ConstraintSet();

            layoutConstraint.Connect(image.Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top);
            layoutConstraint.Connect(image.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            layoutConstraint.Connect(image.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            // In ConstraintLayout a width of 0 means match constraints, so each view stretches
            // between the left and right edges.
            layoutConstraint.ConstrainWidth(image.Id, 0);
            layoutConstraint.ConstrainHeight(image.Id, 200.dp());

            layoutConstraint.Connect(titleLabel.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            layoutConstraint.Connect(titleLabel.Id, ConstraintSet.Top, image.Id, ConstraintSet.Bottom, 10.dp());
            layoutConstraint.Connect(titleLabel.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            layoutConstraint.ConstrainWidth(titleLabel.Id, 0);
            layoutConstraint.ConstrainHeight(titleLabel.Id, ConstraintSet.WrapContent);

            layoutConstraint.Connect(subtitleLabel.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            layoutConstraint.Connect(subtitleLabel.Id, ConstraintSet.Top, titleLabel.Id, ConstraintSet.Bottom);
            layoutConstraint.Connect(subtitleLabel.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            // Pinning the subtitle's bottom to the layout's bottom closes the vertical chain from
            // image to title to subtitle.
            layoutConstraint.Connect(subtitleLabel.Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);
            layoutConstraint.ConstrainWidth(subtitleLabel.Id, 0);
            layoutConstraint.ConstrainHeight(subtitleLabel.Id, ConstraintSet.WrapContent);

            layoutConstraint.ApplyTo(layout);
        }

        void LoadImage(string url)
        {
            // A null or empty URL loads nothing and leaves the placeholder background showing.
            if (!string.IsNullOrEmpty(url))
                image.ContentImageView.LoadImage(url, Color.FromString(Quest.ColorHexString));

        }

        void InitialiseViews()
        {
            DynamicDimension = DimensionType.Width;
            BackgroundColour = Color.White;

            image = this.CreateView<MaskedImageView>(view =>
            {
                view.BackgroundColour = BrandColour.Placeholder;
            });

            titleLabel = this.CreateView<XLabel>(view =>
            {
                view.HorizontalGravity = HorizontalGravity.Centre;
            });

            subtitleLabel = this.CreateView<XLabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(16);
                view.HorizontalGravity = HorizontalGravity.Centre;
                view.MaximumLines = 1;
            });
        }

        public override void Bind()
        {
            LoadImage(Sidekick.ThumbURL);
            image.ThemeColour = Quest.ThemeColour();
            // The level count is cast to LinesThickness, so each count selects the enum member
            // with that numeric value.
            image.thickness = (LinesThickness)Quest.LevelsUntilSidekickReveal();

            if (Quest.IsSidekickRevealed())
            {
                image.SetMaskHidden(true);
                titleLabel.Font = BrandFont.MuliBold(18);
                titleLabel.Text = Sidekick.Title;
                titleLabel.TextColour = BrandColour.Stone1;
                titleLabel.MaximumLines = 1;
                subtitleLabel.Text = Sidekick.Subtitle;
                subtitleLabel.TextColour = BrandColour.Stone1;
            }
            else
            {
                image.SetMaskHidden(false);

                var levelsUntilReveal = Quest.LevelsUntilSidekickReveal();
                // For example, 1 gives "1 level to go…", while 3 or 0 gives "3 levels" or "0
                // levels".
                var plural = levelsUntilReveal == 1 ? "" : "s";

                // Both branches set font, text, colour and line limit, so nothing from an earlier
                // binding carries over.
                titleLabel.Font = BrandFont.MuliRegular(16);
                titleLabel.Text = $"{levelsUntilReveal} level{plural} to go until sidekick reveal!";
                titleLabel.TextColour = BrandColour.Stone3;
                titleLabel.MaximumLines = 2;
                subtitleLabel.Text = null;
            }
        }

        public override void Unbind()
        {
            // Only the image is cleared; the label text stays until the next Bind overwrites it.
            image.ContentImageView.imageView.Image = null;
        }
    }
}
