/*
 * Builds and fills one expandable row of a strengths review list on Android. The constructor
 * creates six child views, places them in a ConstraintLayout and pins them into a vertical stack:
 * the icon with the title beside it, then the subtitle, description, chevron and a separator line.
 * Bind copies the assigned Strength into the views and then applies the Collapsed flag, which
 * hides or shows the description and flips the chevron. Strength must be set before Bind, and
 * Unbind clears the icon so the next binding does not start with a stale image.
 */
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class StrengthReviewCollectionItem : XCollectionViewItem
    {
        /// <summary>
        /// Parent of every child view; it gets a generated id because the constraint set refers to
        /// the parent by id.
        /// </summary>
        ConstraintLayout layout;

        ILabel description;

        public Strength Strength;

        IImageView strengthIcon;

        ILabel title;

        ILabel subtitle;

        IImageView arrowView;

        IContainerView separatorLine;

        /// <summary>
        /// Starts true, which matches the description being Gone and the down chevron being set at
        /// creation.
        /// </summary>
        bool _collapsed = true;

        public StrengthReviewCollectionItem(Android.Content.Context context) : base(context)
        {
            // The views must exist before AddViews and ConfigureConstraints read their native
            // views, and the layout must have its id before the constraints reference it.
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
                title.AsNative(),
                subtitle.AsNative(),
                description.AsNative(),
                arrowView.AsNative(),
                separatorLine.AsNative()
            );
            // -1 is MATCH_PARENT for both width and height, so the layout fills the item's root
            // view.
            View.AddView(layout, -1, -1);
        }

        void SetupViewsNative()
        {
            // Starts hidden. Whether it shows is decided later by Collapsed in UpdateUINative.
            description = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliRegular(14);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.IsHidden = true;
                label.LineTruncationMode = LineTruncation.None;
            });
        }

        void ConfigureConstraints()
        {
            ConstraintSet set = new ConstraintSet();
            set.Connect(strengthIcon.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.Padding2);
            set.Connect(strengthIcon.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);

            set.ConstrainHeight(strengthIcon.AsNative().Id, 96.dp());
            set.ConstrainWidth(strengthIcon.AsNative().Id, 90.dp());

            // The title's top and bottom are tied to the icon's, so it is centred vertically on
            // the 96dp-high icon and fills the width between the icon and the right edge.
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Top, strengthIcon.AsNative().Id, (int)ConstraintSet.Top);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Left, strengthIcon.AsNative().Id, (int)ConstraintSet.Right, Constants.Padding2);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Bottom, strengthIcon.AsNative().Id, (int)ConstraintSet.Bottom);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);

            set.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Top, title.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            // The subtitle starts from the layout's left edge rather than the icon's, so it runs
            // full width under the icon row.
            set.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            set.Connect(subtitle.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(subtitle.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(description.AsNative().Id, (int)ConstraintSet.Top, subtitle.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            // Shares the subtitle's horizontal bounds so the body text lines up with it.
            set.Connect(description.AsNative().Id, (int)ConstraintSet.Left, subtitle.AsNative().Id, (int)ConstraintSet.Left);
            set.Connect(description.AsNative().Id, (int)ConstraintSet.Right, subtitle.AsNative().Id, (int)ConstraintSet.Right);
            set.ConstrainHeight(description.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(arrowView.AsNative().Id, (int)ConstraintSet.Top, description.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(arrowView.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(arrowView.AsNative().Id, 25.dp());
            set.ConstrainWidth(arrowView.AsNative().Id, 25.dp());

            set.Connect(separatorLine.AsNative().Id, (int)ConstraintSet.Top, arrowView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            // Pinned to the layout bottom, the 1dp separator closes the vertical chain that runs
            // from the top of the layout to its bottom.
            set.Connect(separatorLine.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(separatorLine.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            set.Connect(separatorLine.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            set.ConstrainHeight(separatorLine.AsNative().Id, 1.dp());

            set.ApplyTo(layout);

            // Gone rather than invisible, so a collapsed item reserves no space for the text and
            // the chevron sits just below the subtitle.
            description.AsNative().Visibility = Android.Views.ViewStates.Gone;
        }

        void UpdateUINative()
        {
            // Collapsed is read here on each call, so a change to Collapsed only reaches the
            // screen on the next Bind, which is the only caller.
            description.AsNative().Visibility = Collapsed ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;

            arrowView.Image = Icon.Image(Collapsed ? "chevron-down" : "chevron-up", 25, BrandColour.Stone2);
        }

        void LoadImage(string url)
        {
            // A null or empty URL leaves the icon unchanged, which is why Unbind clears the icon
            // first.
            if (!string.IsNullOrEmpty(url))
                strengthIcon.SetImageFromURL(url);
        }

        public bool Collapsed
        {
            get { return _collapsed; }
            // Stores the value only. No view is updated until UpdateUINative runs.
            set { _collapsed = value; }
        }

        void InitialiseViews()
        {
            DynamicDimension = DimensionType.HeightAndWidth;

            strengthIcon = this.CreateView<IImageView>(view =>
            {
                view.ScaleMode = ImageScaleMode.AspectFill;
            });

            title = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliExtraBold(32);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });

            subtitle = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliExtraBold(16);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });

            arrowView = this.CreateView<IImageView>(view =>
            {
                view.Image = Icon.Image("chevron-down", 25, BrandColour.Stone2);
                view.ScaleMode = ImageScaleMode.AspectFit;
            });

            separatorLine = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.GreyBorder;
            });

            SetupViewsNative();
        }

        public override void Bind()
        {
            // Strength must be assigned before Bind. If it is null, this dereference throws.
            title.Text = Strength.Title;
            subtitle.Text = Strength.Intro;
            description.SetHTMLText(Strength.Content);

            LoadImage(Strength.ImagePillURL);

            // Runs last so that visibility and the chevron reflect Collapsed once the text is in
            // place.
            UpdateUINative();
        }

        public override void Unbind()
        {
            // Only the icon is reset. The text is overwritten on every Bind, but a Strength
            // without an image URL would otherwise keep the last image.
            strengthIcon.Image = null;
        }
    }
}
