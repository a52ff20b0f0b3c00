/*
 * A collection cell that draws a one-dp separator line at its top with a DashboardInfoView beneath
 * it, both inside a ConstraintLayout that fills the cell. The constructor creates the child views,
 * then the layout, then adds and constrains them, in that order because each step uses what the
 * previous one made. Bind sets the info view's Description, along with a fixed animation and frame
 * range, each time the cell is bound.
 */
using Android.Content;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class InfoViewCollectionItem : XCollectionViewItem
    {
        private ConstraintLayout layout;
        private DashboardInfoView infoView;
        public string Description;
        public Image Image;
        private IContainerView separator;

        public InfoViewCollectionItem(Context context) : base(context)
        {
            // Must run before AddViews and ConfigureConstraints, which both read infoView and
            // separator.
            InitialiseViews();
            layout = new ConstraintLayout(context);
            layout.Id = View.GenerateViewId();
            AddViews();
            ConfigureConstraints();
        }

        public void AddViews()
        {
            layout.AddViews(infoView.AsNative(), separator.AsNative());
            ((ViewGroup)View).AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        private void ConfigureConstraints()
        {
            var constraints = new ConstraintSet();

            constraints.Connect(separator.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding);
            constraints.Connect(separator.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
            constraints.Connect(separator.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
            constraints.ConstrainHeight(separator.AsNative().Id, DroidExtensions.dp(1));

            // infoView hangs from the separator's bottom and is pinned to the layout bottom, so
            // the cell height follows the wrapped info view plus its paddings.
            constraints.Connect(infoView.AsNative().Id, ConstraintSet.Top, separator.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(infoView.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
            constraints.Connect(infoView.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
            constraints.Connect(infoView.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding);
            constraints.ConstrainHeight(infoView.AsNative().Id, ConstraintSet.WrapContent);

            constraints.ApplyTo(layout);
        }

        private void InitialiseViews()
        {
            DynamicDimension = DimensionType.Width;

            infoView = this.CreateView<DashboardInfoView>(view =>
            {
            });
            separator = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.Stone4;
            });
        }

        /// <summary>
        /// Description is read only here, so it must be set before Bind runs, and a later change
        /// needs another Bind to show.
        /// </summary>
        public override void Bind()
        {
            infoView.Configure(new DashboardInfoView.Config
            {
                AnimationName = "animation_hodieicon_forgotpassword",
                Description = this.Description,
                StartFrame = "00:00:02:09",
                EndFrame = "00:00:03:09"
            });
        }

        public override void Unbind()
        {
        }
    }
}
