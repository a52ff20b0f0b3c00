/*
 * Builds an Android screen listing the user's achievements under a title and subtitle, and defines
 * a text span that opens an email composer when tapped. OnViewLoadedShared creates the
 * cross-platform views and attaches an AchievementsDetailBinder to the collection view.
 * OnViewLoadedNative then adds those same views to a ConstraintLayout inside a NestedScrollView
 * and stacks them from top to bottom. The native half uses the title, subtitle and collection
 * fields that CreateViews fills, so CreateViews must run before AddSubviewsNative or those fields
 * are still null.
 */
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;
using Newtonsoft.Json;
using Debug = System.Diagnostics.Debug;

namespace Pelnetix.Controllers
{
    /// <summary>
    /// Clickable text span: tapping it opens the app's email composer with a fixed recipient and
    /// subject.
    /// </summary>
    class LinkClickableSpan : Android.Text.Style.ClickableSpan
    {
        public override void OnClick(View widget)
        {
            App.Instance.OpenEmailComposer("support@app.example", "Pelnetix account help", null);
        }
        public override void UpdateDrawState(Android.Text.TextPaint ds)
        {
            // The base call applies the default link styling first, and the two lines below then
            // override parts of it.
            base.UpdateDrawState(ds);
            ds.UnderlineText = false;
            // The brand colour goes through its ARGB hex string because Android's ParseColor takes
            // a colour in text form.
            ds.Color = Android.Graphics.Color.ParseColor(BrandColour.Orange1.ToARGBHexString());
        }
    }
    

    public partial class AchievementsController
    {
        private ConstraintLayout layout;
        private NestedScrollView scrollView;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
            // Subviews must be added before constraints are configured, because the ConstraintSet
            // refers to their ids and is applied to the layout that holds them.
            AddSubviewsNative();
            ConfigureConstraintsNative();
        }

        private void AddSubviewsNative()
        {
            layout = new ConstraintLayout(Activity);
            // ConstraintSet joins views by id, so the layout and the scroll view each get a
            // generated id before any constraint uses them.
            layout.Id = Android.Views.View.GenerateViewId();
            scrollView = new NestedScrollView(Activity);
            scrollView.Id = Android.Views.View.GenerateViewId();
            
            layout.AddViews(title.AsNative(), subtitle.AsNative(), achievementsCollectionView.AsNative());
            // The scroll view wraps the whole constraint layout, so the screen scrolls as one
            // block when the stacked content is taller than the screen.
            scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            View.AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            
            achievementsCollectionLayout.SectionInset = new EdgeInsets(16, 0, 16, 0);
            // Child clipping is turned off on the collection, the layout and the scroll view, so
            // items can draw past their parent's edges without being cut off at any of these
            // levels.
            achievementsCollectionView.AsNative<XCollectionView>().SetClipChildren(false);
            layout.SetClipChildren(false);
            scrollView.SetClipChildren(false);
        }

        /// <summary>
        /// Title sits at the layout's top, subtitle below the title, and the collection below the
        /// subtitle. The collection is also pinned to the layout's bottom, so the stacked content
        /// sets the layout's height. The two labels get Padding2 margins at both sides, while the
        /// collection spans the full width with no side margins.
        /// </summary>
        private void ConfigureConstraintsNative()
        {
            var constraints = new ConstraintSet();
            constraints.Connect(title.AsNative().Id, (int) ConstraintSet.Top, layout.Id, (int) ConstraintSet.Top,
                Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int) ConstraintSet.Right, layout.Id, (int) ConstraintSet.Right,
                Constants.Padding2);
            constraints.Connect(title.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left,
                Constants.Padding2);
            constraints.ConstrainHeight(title.AsNative().Id, ViewGroup.LayoutParams.WrapContent);
            
            constraints.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Top, title.AsNative().Id,
                (int) ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Right, layout.Id, (int) ConstraintSet.Right,
                Constants.Padding2);
            constraints.Connect(subtitle.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left,
                Constants.Padding2);
            constraints.ConstrainHeight(subtitle.AsNative().Id, ViewGroup.LayoutParams.WrapContent);
            
            constraints.Connect(achievementsCollectionView.AsNative().Id, (int) ConstraintSet.Top, subtitle.AsNative().Id,
                (int) ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(achievementsCollectionView.AsNative().Id, (int) ConstraintSet.Right, layout.Id, (int) ConstraintSet.Right);
            constraints.Connect(achievementsCollectionView.AsNative().Id, (int) ConstraintSet.Left, layout.Id, (int) ConstraintSet.Left);
            constraints.Connect(achievementsCollectionView.AsNative().Id, (int) ConstraintSet.Bottom, layout.Id, (int) ConstraintSet.Bottom);
            // A wrap-content height, together with the collection's own WrapContent flag, lets the
            // collection grow to fit all of its rows, and the outer scroll view does the
            // scrolling.
            constraints.ConstrainHeight(achievementsCollectionView.AsNative().Id, ViewGroup.LayoutParams.WrapContent);

            constraints.ApplyTo(layout);
        }

        private void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }
    }
    
    public partial class AchievementsController : ViewController
    {
        private ILabel title;
        private ILabel subtitle;
        private ICollectionView achievementsCollectionView;
        private ICollectionViewLayout achievementsCollectionLayout;
        private AchievementsDetailBinder achievementsBinder;
        private Position? scrollsToPosition;

        public AchievementsController(Position? scrollsToPosition = null) : base()
        {
            this.scrollsToPosition = scrollsToPosition;
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            CreateViews();
        }
        
        /// <summary>
        /// Sets the labels' text and style, sets up a vertical table layout with 12 units between
        /// items and lines, and binds the user's achievements to the collection.
        /// </summary>
        private void CreateViews()
        {
            View.BackgroundColour = BrandColour.Blank;
            title = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliBold(24);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "My achievements";
            });
            subtitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(16);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.FieldTextDark;
                view.Text = "Here are your achievements (so far)";
            });

            achievementsCollectionLayout = new VerticalTableLayout(null)
            {
                InteritemSpacing = 12,
                LineSpacing = 12,
                SectionInset = new EdgeInsets(16, 0, 16, 0)
            };
            achievementsCollectionView = this.CreateView<XCollectionView>(cv =>
            {
                cv.BackgroundColour = Colour.Transparent;
                cv.Layout = achievementsCollectionLayout;
                cv.WrapContent = true;
            });
            
            // ToList copies the current achievements and quests into new lists, so the binder
            // works on the data as it was when the view loaded.
            var achievements = App.UserData.Achievements.ToList();
            var quests = AppData.Quests.ToList();
            achievementsBinder = new AchievementsDetailBinder(achievements, quests);
            // Selections are reset before the adapter is attached, so the first bind starts with
            // nothing selected.
            achievementsBinder.ResetSelections();
            // Any row action reloads the whole collection, so the binder's changed state is
            // redrawn on every row.
            achievementsBinder.RowActioned += (_, _) => achievementsCollectionView.Reload();
            achievementsCollectionView.Adapter = new XCollectionViewAdapter(achievementsBinder);
        }
    }
}
