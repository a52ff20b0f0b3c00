/*
 * Renders one badge as a list cell: an image, a bold title, an HTML description, a chevron and a
 * separator line, placed in a ConstraintLayout. The constructor creates the child views first,
 * then the layout, then adds the views and wires their constraints, because the later steps read
 * the view fields and the layout id. Bind copies the assigned Badge into the views and then
 * applies the Collapsed flag. The flag shows or hides the description and sets the chevron to
 * point down or up. Unbind clears only the image, because Bind overwrites the other views.
 */
using Android.Content;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static AndroidX.ConstraintLayout.Widget.ConstraintSet;

namespace Pelnetix.Views
{
    public class BadgeDetailCollectionItem : XCollectionViewItem
    {
        private ConstraintLayout layout;
        private ILabel description;

        /// <summary>
        /// Assigned by the owner before Bind, which reads its title, content and image URL without
        /// a null check.
        /// </summary>
        public Badge Badge;
        /// <summary>
        /// Starts true, so a freshly bound cell shows the description hidden and a down chevron.
        /// </summary>
        private bool _collapsed = true;

        private IImageView strengthIcon;
        private ILabel title;
        private IImageView arrowView;
        private IContainerView separatorLine;

        public BadgeDetailCollectionItem(Context context) : base(context)
        {
            // Must run before AddViews and ConfigureConstraints, because both dereference the
            // child view fields it fills.
            InitialiseViews();
            
            layout = new ConstraintLayout(context);
            // The generated id lets the constraint set refer to the layout as the parent edge of
            // every connection.
            layout.Id = View.GenerateViewId();

            AddViews();
            ConfigureConstraints();
        }

        public void AddViews()
        {
            var views = new View[]
            {
                strengthIcon.AsNative(),
                title.AsNative(),
                description.AsNative(),
                arrowView.AsNative(),
                separatorLine.AsNative(),
            };
            // The layout is then added to this item's root view with -1 for both sizes, which is
            // MATCH_PARENT, so it fills the cell.
            layout.AddViews(views);
            ((ViewGroup)View).AddView(layout, -1, -1);
        }

        private void SetupViewsNative()
        {
            // The description starts hidden and is set not to truncate, so expanding shows the
            // whole text.
            description = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliRegular(14);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.IsHidden = true;
                label.LineTruncationMode = LineTruncation.NoTruncation;
            });
        }

        /// <summary>
        /// Builds a top-to-bottom stack. The icon is a 96dp square at the top left, and the title
        /// sits to its right with its top and bottom pinned to the icon's. The description spans
        /// the full width under the title with wrap-content height. The 25dp arrow sits
        /// right-aligned under the description, and a 1dp separator under the arrow is pinned to
        /// the bottom. The last pin is what gives the cell its height.
        /// </summary>
        private void ConfigureConstraints()
        {
            var set = new ConstraintSet();

            set.Connect(strengthIcon.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding2);
            set.Connect(strengthIcon.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            set.ConstrainHeight(strengthIcon.AsNative().Id, 96.dp());
            set.ConstrainWidth(strengthIcon.AsNative().Id, 96.dp());

            set.Connect(title.AsNative().Id, ConstraintSet.Top, strengthIcon.AsNative().Id, ConstraintSet.Top);
            set.Connect(title.AsNative().Id, ConstraintSet.Left, strengthIcon.AsNative().Id, ConstraintSet.Right, Constants.Padding2);
            set.Connect(title.AsNative().Id, ConstraintSet.Bottom, strengthIcon.AsNative().Id, ConstraintSet.Bottom);
            set.Connect(title.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);

            set.Connect(description.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(description.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            set.Connect(description.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(description.AsNative().Id, ConstraintSet.WrapContent);

            set.Connect(arrowView.AsNative().Id, ConstraintSet.Top, description.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(arrowView.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(arrowView.AsNative().Id, 25.dp());
            set.ConstrainWidth(arrowView.AsNative().Id, 25.dp());

            set.Connect(separatorLine.AsNative().Id, ConstraintSet.Top, arrowView.AsNative().Id, ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(separatorLine.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(separatorLine.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding2);
            set.Connect(separatorLine.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding2);
            set.ConstrainHeight(separatorLine.AsNative().Id, 1.dp());

            set.ApplyTo(layout);

            // Set after the constraints are applied, so the cell starts collapsed to match the
            // default of _collapsed.
            description.AsNative().Visibility = ViewStates.Gone;
        }

        private void UpdateUINative()
        {
            // Collapsed true gives Gone and "chevron-down"; false gives Visible and "chevron-up".
            // When Gone, ConstraintLayout collapses the description, so the arrow's top edge
            // follows the title instead.
            description.AsNative().Visibility = Collapsed ? ViewStates.Gone : ViewStates.Visible;

            arrowView.Image = Icon.Image(Collapsed ? "chevron-down" : "chevron-up", 25, BrandColour.Stone2);
        }

        private void LoadImage(string url)
        {
            // A null or empty URL leaves the image as it is; after Unbind has cleared it, the cell
            // shows no image.
            if (!string.IsNullOrEmpty(url))
                strengthIcon.SetImageFromURL(url);
        }

        /// <summary>
        /// The setter only stores the value, so the views reflect a new state only when
        /// UpdateUINative next runs, which happens in Bind.
        /// </summary>
        public bool Collapsed
        {
            get { return _collapsed; }
            set { _collapsed = value; }
        }

        private void InitialiseViews()
        {
            DynamicDimension = DimensionType.Height;

            strengthIcon = this.CreateView<IImageView>((view) =>
            {
                view.ScaleMode = ImageScaleMode.AspectFit;
            });

            title = this.CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliExtraBold(32);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });

            arrowView = this.CreateView<IImageView>(view =>
            {
                view.Image = Icon.Image("chevron-down", 25, BrandColour.Stone2);
                view.ScaleMode = ImageScaleMode.AspectFill;
            });

            separatorLine = this.CreateView<IContainerView>((view) =>
            {
                view.BackgroundColour = BrandColour.GreyBorder;
            });

            // The description is created last, in its own method, before the constructor builds
            // the layout.
            SetupViewsNative();
        }

        /// <summary>
        /// The HTML rendering of BadgeContent goes into the description, and UpdateUINative runs
        /// last so visibility and the chevron match Collapsed.
        /// </summary>
        public override void Bind()
        {
            title.Text = Badge.BadgeTitle;
            description.SetHTMLText(Badge.BadgeContent);
            LoadImage(Badge.BadgeImageURL);
            UpdateUINative();
        }

        public override void Unbind()
        {
            // Clearing the image stops a recycled cell from showing the previous badge's image
            // while the next URL loads or when it has none.
            strengthIcon.Image = null;
        }
    }
}
