/*
 * Shows an Android pager of a quest's remaining levels, with a dot indicator below it.
 * InitialiseViews runs CreateViewsShared to pick the levels and build an optional intro panel,
 * then builds one LevelView per level, the pager and the dots. AddSubviews puts the pager and dots
 * into a ConstraintLayout inside the container, and SetConstraints stacks them vertically.
 * AddSubviews and SetConstraints use pagerView and pagerDots, so InitialiseViews must run first.
 */
using Android.Content;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.ViewPager.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using AView = Android.Views.View;

namespace Pelnetix.Views;

public class QuestComingUpView : QuestView
{
    private ConstraintLayout layout;
    private HeightWrappingViewPager pagerView;
    private PageControl pagerDots;

    private QuestNotStartedView questView;

    /// <summary>
    /// Filled by CreateViewsShared with the levels whose user status is NotStarted or has raw value
    /// -1, in quest order.
    /// </summary>
    private List<Models.Level> levels = new();

    public QuestComingUpView(IAppData appData, Quest quest) : base(appData, quest, null)
    {
    }


    private void InitialiseViewsNative()
    {
        CreateViewsShared();
        var pagerViews = new List<AView>();
        // When the intro panel is shown it takes page 0, so level i sits at pager page i + 1.
        if (displayNotStartedView)
            pagerViews.Add(questView);

        for (var i = 0; i < levels.Count(); i++)
        {
            // Compared against the quest's first level, not the first entry of the filtered list.
            var isFirstLevel = levels[i].ID == Quest.Levels.First().ID;
            // Looks up the user's status for this same level and checks its raw value against -1.
            var hasUserCompletedPreviousLevel = (int)App.UserData.QuestLevels.FirstOrDefault(l => l.ID.ToString() == levels[i].ID).Status == -1;
            // The third argument is true only for the first remaining level, and only while no
            // quest level is in progress.
            var levelView = new LevelView(Quest, levels[i], i == 0 && !HasLevelInProgress, !isFirstLevel && hasUserCompletedPreviousLevel, AppData);
            pagerViews.Add(levelView);
        }

        pagerView = new(Context)
        {
            Id = AView.GenerateViewId(),
            Adapter = new Adapter(pagerViews.ToArray())
        };
        // Turning clipping off lets page content draw outside the pager's bounds.
        pagerView.SetClipChildren(false);
        pagerView.SetClipToPadding(false);
        pagerView.ClipToOutline = false;

        // Each page selection copies the pager's current index into the dots.
        pagerView.PageSelected += (_, _) => HandlePageChange();

        pagerDots = new PageControl(Context)
        {
            Id = AView.GenerateViewId(),
            PageIndicatorTintColor = (Android.Graphics.Color)Colour.FromString("#D4CFC9"),
            CurrentPageIndicatorTintColor = (Android.Graphics.Color)BrandColour.Orange1,
            NumberOfPages = levels.Count() + (displayNotStartedView ? 1 : 0),
        };
    }

    public override void AddSubviews()
    {
        base.AddSubviews();

        layout = new ConstraintLayout(Context)
        {
            Id = AView.GenerateViewId()
        };
        layout.AddViews(pagerView, pagerDots);

        // The layout fills the container.
        containerView.AsNative<XContainerView>().AddView(layout, LayoutParams.MatchParent, LayoutParams.MatchParent);
        layout.SetClipChildren(false);
        layout.SetClipToPadding(false);
        layout.ClipToOutline = false;
    }

    public override void SetConstraints()
    {
        base.SetConstraints();

        var set = new ConstraintSet();

        set.Connect(pagerView.Id, ConstraintSet.Top, containerView.AsNative().Id, ConstraintSet.Top, Constants.PaddingHalfed);
        set.Connect(pagerView.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
        set.Connect(pagerView.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
        // The pager's height wraps its content, which sets the space left for the dots below it.
        set.ConstrainHeight(pagerView.Id, ConstraintSet.WrapContent);

        // The dots sit half a padding below the pager and are centred by pinning both sides.
        // Pinning the bottom to the layout makes the layout's height pager + gap + 20dp.
        set.Connect(pagerDots.Id, ConstraintSet.Top, pagerView.Id, ConstraintSet.Bottom, Constants.PaddingHalfed);
        set.Connect(pagerDots.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
        set.Connect(pagerDots.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
        set.Connect(pagerDots.Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom);
        set.ConstrainHeight(pagerDots.Id, 20.dp());
        set.ConstrainWidth(pagerDots.Id, ConstraintSet.WrapContent);

        set.ApplyTo(layout);
    }

    private void ScrollToNextPanelNative()
    {
        // Advances only when a later page exists. With Count 4, CurrentItem 2 animates to page 3,
        // while CurrentItem 3 does nothing.
        if (pagerView.Adapter.Count - 1 > pagerView.CurrentItem)
        {
            var nextPanel = pagerView.CurrentItem;
            pagerView.SetCurrentItem(nextPanel + 1, true);
        }
    }

    private void HandlePageChange()
    {
        pagerDots.CurrentPage = CurrentPanel;
    }

    private int CurrentPanelNative => pagerView.CurrentItem;

    /// <summary>
    /// True when any quest level's user status is InProgress, matched by comparing IDs as strings.
    /// </summary>
    private bool HasLevelInProgress => Quest.Levels.Any(l => App.UserData.QuestLevels.FirstOrDefault(level => l.ID == level.ID.ToString()).Status == Models.Status.InProgress);

    private int CurrentPanel => CurrentPanelNative;

    /// <summary>
    /// True when the first remaining level is level 1, which means the user has started nothing in
    /// the quest yet.
    /// </summary>
    private bool displayNotStartedView => levels.First().Number == 1;


    public override void InitialiseViews()
    {
        base.InitialiseViews();

        InitialiseViewsNative();
    }

    public void CreateViewsShared()
    {

        levels = Quest.Levels.Where(l => App.UserData.QuestLevels.FirstOrDefault(level => l.ID == level.ID.ToString()).Status is Models.Status.NotStarted || (int)App.UserData.QuestLevels.FirstOrDefault(level => l.ID == level.ID.ToString()).Status == -1).ToList();

        if (displayNotStartedView)
        {
            questView = this.CreateView<QuestNotStartedView>(view =>
            {
                view.Quest = Quest;
                // The hint names the number of the first remaining level, shown on the next page.
                view.BottomDescription = $"SWIPE TO VIEW LEVEL {levels.First().Number}";
                view.HasStartButton = false;
            });
        }
    }



    /// <summary>
    /// Serves a fixed array of prebuilt views. Each page object is the view itself, so
    /// IsViewFromObject is a reference check.
    /// </summary>
    private class Adapter : PagerAdapter
    {
        private readonly AView[] views;

        public Adapter(AView[] views)
        {
            this.views = views;
        }

        public override int Count => views.Length;

        public override Java.Lang.Object InstantiateItem(Android.Views.ViewGroup container, int position)
        {
            var view = views[position];
            // A wrap-content height lets the height-wrapping pager size itself to the page.
            container.AddView(view, LayoutParams.MatchParent, LayoutParams.WrapContent);
            return view;
        }

        public override void DestroyItem(Android.Views.ViewGroup container, int position, Java.Lang.Object @object)
        {
            var view = views[position];
            container.RemoveView(view);
        }

        public override bool IsViewFromObject(AView view, Java.Lang.Object @object)
        {
            return view == @object;
        }
    }
}
