/*
 * A collection-view row that shows a wrapping text label with a right-pointing chevron at its
 * right edge, on a white background. The constructor creates the label and chevron first, then a
 * ConstraintLayout with a generated id, adds both views into it and only then applies the
 * constraints, because the constraint set refers to the layout's id and to views that must already
 * be its children. The public Title string reaches the label only when Bind runs, so setting Title
 * alone does not change what is shown.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using AndroidX.ConstraintLayout.Widget;
using static WelbeBex.Xplat.UI.Droid.DroidExtensions;


namespace Pelnetix.Views
{
    public class MoreCollectionItem : XCollectionViewItem
    {
        private ConstraintLayout layout;
        /// <summary>
        /// Text for the row; it is copied to the label in Bind, not when assigned.
        /// </summary>
        public string Title;
        private ILabel title;
        private IImageView arrow;
        public MoreCollectionItem(Context context) : base(context)
        {
            // Must run first: AddViews and ConfigureConstraints dereference title and arrow, which
            // would still be null otherwise.
            InitialiseViews();
            layout = new AndroidX.ConstraintLayout.Widget.ConstraintLayout(context);
            // The generated id lets the constraint set anchor the title and chevron to the
            // layout's own edges by id.
            layout.Id = Android.Views.View.GenerateViewId();
            AddViews();
            ConfigureConstraints();
        }

        public void AddViews()
        {
            var views = new View[]
            {
                title.AsNative(),
                arrow.AsNative()
            };
            // The layout is then added to the item's root view with -1, -1 (match parent both
            // ways), so it fills the whole cell.
            layout.AddViews(views);
            ((ViewGroup)View).AddView(layout, -1, -1);
        }

        private void ConfigureConstraints()
        {
            var constraints = new AndroidX.ConstraintLayout.Widget.ConstraintSet();

            // The title is pinned to top, bottom and left, and its right edge to the chevron, so long
            // titles wrap before reaching the chevron.
            constraints.Connect(title.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int)ConstraintSet.Right, arrow.AsNative().Id, (int)ConstraintSet.Left, Constants.Padding2);
            // MatchConstraint stretches the title between its left anchor and the chevron, so text
            // wraps instead of overlapping it; wrap-content height with top and bottom anchors
            // lets the row grow with extra lines.
            constraints.ConstrainWidth(title.AsNative().Id, ConstraintSet.MatchConstraint);
            constraints.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

            constraints.Connect(arrow.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding2);
            // The chevron has no left constraint; it sits against the right edge, centred on the
            // title's vertical middle rather than the layout's.
            constraints.CenterVertically(arrow.AsNative().Id, title.AsNative().Id);
            constraints.ConstrainHeight(arrow.AsNative().Id, dp(25));
            constraints.ConstrainWidth(arrow.AsNative().Id, dp(25));
            // Applied last, after both views have been added to the layout.
            constraints.ApplyTo(layout);
        }

        private void InitialiseViews()
        {
            // Height is the dynamic dimension, matching the wrap-content title height set in the
            // constraints.
            DynamicDimension = DimensionType.Height;
            BackgroundColour = Colour.White;
            title = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(16);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
            });

            arrow = this.CreateView<IImageView>(view =>
            {
                view.Image = Icon.Image("chevron-right", 25, BrandColour.Stone2);
                view.ScaleMode = ImageScaleMode.AspectFill;
            });
        }

        public override void Bind()
        {
            title.Text = Title;
        }

        /// <summary>
        /// Nothing to clear: Bind overwrites the label text on every call.
        /// </summary>
        public override void Unbind()
        {
        }
    }
}
