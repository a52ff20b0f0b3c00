/*
 * Builds an Android screen with a title and a vertical list of every entry in AppData.Statuses,
 * inside a scrolling constraint layout. CreateViews runs from the shared load hook and creates the
 * label, the collection view, its binder and its adapter. The native load hook then places those
 * views in a ConstraintLayout inside a NestedScrollView and stacks them vertically. Each
 * appearance logs an analytics screen view and sends a Mixpanel event.
 */
using System;
using System.Linq;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Controllers
{
    public class StatusController : ViewController
    {
        /// <summary>
        /// Content root: it is the scroll view's only child and the view that
        /// ConfigureConstraintsNative applies its constraints to.
        /// </summary>
        private AndroidX.ConstraintLayout.Widget.ConstraintLayout layout;
        private AndroidX.Core.Widget.NestedScrollView scrollView;

        private WelbeBex.Xplat.UI.ILabel title;
        private WelbeBex.Xplat.UI.ICollectionView statusesCollectionView;
        private WelbeBex.Xplat.UI.ICollectionViewLayout statusesCollectionLayout;
        /// <summary>
        /// Created in CreateViews from the full status list; its row tap handler does nothing.
        /// </summary>
        private StatusBinder statusBinder;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            AddSubviewsNative();
            // The constraints reference the Ids of views added in AddSubviewsNative, so adding
            // them must come first.
            ConfigureConstraintsNative();
        }

        private void AddSubviewsNative()
        {
            layout = new AndroidX.ConstraintLayout.Widget.ConstraintLayout(Activity);
            layout.Id = Android.Views.View.GenerateViewId();

            scrollView = new AndroidX.Core.Widget.NestedScrollView(Activity);
            scrollView.Id = Android.Views.View.GenerateViewId();

            // title and statusesCollectionView are assigned only in CreateViews, so that must run
            // before this method.
            layout.AddViews(new Android.Views.View[]
            {
                title.AsNative(),
                statusesCollectionView.AsNative()
            });

            scrollView.AddView(layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            View.AddView(scrollView, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);

            statusesCollectionLayout.SectionInset = new WelbeBex.Xplat.UI.EdgeInsets(16, 0, 16, 0);
            // Child clipping is turned off on the collection view, the content layout and the
            // scroll view. Each container clips its own children, so all three levels must allow
            // item drawing to extend past their bounds.
            statusesCollectionView.AsNative<WelbeBex.Xplat.UI.Droid.XCollectionView>().SetClipChildren(false);
            layout.SetClipChildren(false);
            scrollView.SetClipChildren(false);
        }

        private void ConfigureConstraintsNative()
        {
            var constraints = new AndroidX.ConstraintLayout.Widget.ConstraintSet();

            // The title is inset by Constants.Padding2 from the layout's top and both sides, and
            // its height wraps its text.
            constraints.Connect(title.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Top,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Top, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End, Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start, Constants.Padding2);
            constraints.ConstrainHeight(title.AsNative().Id, Android.Views.ViewGroup.LayoutParams.WrapContent);

            // The list sits Constants.Padding2 below the title and spans the full width. Its
            // bottom is tied to the layout's bottom with no margin, closing the vertical chain.
            constraints.Connect(statusesCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Top,
                title.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Bottom, Constants.Padding2);
            constraints.Connect(statusesCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.End);
            constraints.Connect(statusesCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Start);
            constraints.Connect(statusesCollectionView.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Bottom,
                layout.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintAnchor.Type.Bottom);
            constraints.ConstrainHeight(statusesCollectionView.AsNative().Id, Android.Views.ViewGroup.LayoutParams.WrapContent);

            constraints.ApplyTo(layout);
        }

        private void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }

        public StatusController()
        {
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            CreateViews();
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            AnalyticsHelper.LogScreenView("Status");

            // Sent on every appearance, with the platform name from App.Instance and the Mixpanel
            // distinct ID as the event properties.
            Mixpanel.Instance.Track("Status Page Viewed",
                new { OS = App.Instance.OperatingSystemName, UserID = Mixpanel.Instance.DistinctId });
        }

        private void CreateViews()
        {
            View.BackgroundColour = BrandColour.Blank;

            title = CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliBold(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "My status";
            });

            // Items are spaced 12 apart both within and between lines, and the section inset is
            // set here at creation time.
            statusesCollectionLayout = new WelbeBex.Xplat.UI.Droid.VerticalTableLayout(null)
            {
                InteritemSpacing = 12,
                LineSpacing = 12,
                SectionInset = new EdgeInsets(16, 0, 16, 0),
            };

            statusesCollectionView = CreateView<WelbeBex.Xplat.UI.Droid.XCollectionView>(cv =>
            {
                cv.BackgroundColour = WelbeBex.Xplat.UI.Colour.Transparent;

                cv.Layout = statusesCollectionLayout;
                cv.WrapContent = true;
            });

            // Unlike the sidekick screen, the binder and adapter are set up during view creation,
            // using a copy of AppData.Statuses taken at that moment.
            statusBinder = new StatusBinder(AppData.Statuses.ToList());
            statusBinder.RowActioned += (sender, e) => { };

            statusesCollectionView.Adapter = new WelbeBex.Xplat.UI.Droid.XCollectionViewAdapter(statusBinder);
        }
    }
}
