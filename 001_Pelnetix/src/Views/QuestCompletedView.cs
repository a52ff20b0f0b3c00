/*
 * Shows a completed quest as a swipeable pager whose first page is a quest summary and whose later
 * pages are one stepper per level, with a row of dots below that tracks the selected page. The
 * calls must run in order: InitialiseViews builds every page and the pager, then AddSubviews
 * places the pager and dots in a ConstraintLayout, then SetConstraints stacks them. Each step
 * reads fields that the step before it set.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Button;
using Pelnetix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Color = Android.Graphics.Color;
using Button = Google.Android.Material.Button.MaterialButton;
using ViewPager = AndroidX.ViewPager.Widget.ViewPager;

namespace Pelnetix.Views;


public class QuestCompletedView : QuestView
{
    private AndroidX.ConstraintLayout.Widget.ConstraintLayout layout;
    private HeightWrappingViewPager pagerView;
    private PageControl pagerDots;
    private QuestNotStartedView questView;

    private int CurrentPanelNative => this.pagerView.CurrentItem;

    public QuestCompletedView(IAppData appData, Quest quest) : base(appData, quest, null)
    {
    }

    private void InitialiseViewsNative()
    {
        CreateViewsShared();

        // Page order is fixed here: index 0 is the summary, then the levels in array order, so a
        // quest with 3 levels gives 4 pages.
        List<View> views = new List<View>();
        views.Add(questView);

        for (int i = 0; i < Quest.Levels.Length; i++)
        {
            var container = new QuestStepperView(Quest, Quest.Levels[i]);

            views.Add(container);
        }

        // The adapter gets every page view at once, so all stepper views exist for as long as the
        // pager does and none is built on demand.
        this.pagerView = new HeightWrappingViewPager(Context)
        {
            Id = View.GenerateViewId(),
            Adapter = new Adapter(views.ToArray())
        };

        // With clipping off, page content can draw outside the pager's bounds; the layout does the
        // same in AddSubviews.
        this.pagerView.SetClipChildren(false);
        this.pagerView.SetClipToPadding(false);
        this.pagerView.ClipToOutline = false;

        // Keeps the dots in step with the pager whether the page changed by a swipe or by
        // SetCurrentItem.
        this.pagerView.PageSelected += (object sender, ViewPager.PageSelectedEventArgs e) =>
        {
            this.HandlePageChange();
        };

        // One dot for the summary plus one per level matches the adapter's count, so 3 levels give
        // 4 dots.
        this.pagerDots = new PageControl(Context)
        {
            PageIndicatorTintColor = Colour.FromString("#D4CFC9"),
            CurrentPageIndicatorTintColor = BrandColour.Orange1,
            NumberOfPages = Quest.Levels.Length + 1
        };
    }

    public override void AddSubviews()
    {
        base.AddSubviews();

        this.layout = new AndroidX.ConstraintLayout.Widget.ConstraintLayout(Context);
        this.layout.Id = View.GenerateViewId();

        // Needs the views built in InitialiseViews; the -1 values are MatchParent, so the layout
        // fills the container.
        this.layout.AddViews(this.pagerView, this.pagerDots);
        ((ViewGroup)containerView.AsNative()).AddView(this.layout, -1, -1);

        this.layout.SetClipChildren(false);
        this.layout.SetClipToPadding(false);
        this.layout.ClipToOutline = false;
    }

    public override void SetConstraints()
    {
        base.SetConstraints();

        var constraintSet = new ConstraintSet();

        // The pager's top follows the container view's top with half padding, its sides follow the
        // layout, and its height wraps the current page.
        constraintSet.Connect(pagerView.Id, (int)ConstraintSet.Top, containerView.AsNative().Id, (int)ConstraintSet.Top, Constants.PaddingHalfed);
        constraintSet.Connect(pagerView.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
        constraintSet.Connect(pagerView.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
        constraintSet.ConstrainHeight(pagerView.Id, (int)ConstraintSet.WrapContent);

        // The dots sit half padding below the pager and are pinned to the layout's bottom, so the
        // layout's height is pager, gap and a 20 dp row.
        constraintSet.Connect(pagerDots.Id, (int)ConstraintSet.Top, pagerView.Id, (int)ConstraintSet.Bottom, Constants.PaddingHalfed);
        constraintSet.Connect(pagerDots.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
        constraintSet.Connect(pagerDots.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
        constraintSet.Connect(pagerDots.Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom);
        constraintSet.ConstrainHeight(pagerDots.Id, 20.dp());
        constraintSet.ConstrainWidth(pagerDots.Id, (int)ConstraintSet.WrapContent);

        constraintSet.ApplyTo(this.layout);
    }

    private void ScrollToNextPanelNative()
    {
        // Moves only when a later page exists: with Count 4 and CurrentItem 3 the test 3 > 3 fails
        // and nothing happens.
        if (this.pagerView.Adapter.Count - 1 > this.pagerView.CurrentItem)
        {
            var i = this.pagerView.CurrentItem;
            this.pagerView.SetCurrentItem(i + 1, true);
        }
    }

    private void HandlePageChange()
    {
        this.pagerDots.CurrentPage = this.CurrentPanel;
    }

    private int CurrentPanel => CurrentPanelNative;

    public override void InitialiseViews()
    {
        base.InitialiseViews();
        this.InitialiseViewsNative();
    }

    public void CreateViewsShared() 
    {
        // The summary reuses the not-started view, set to prompt a swipe and with its start button
        // turned off.
        questView = this.CreateView<QuestNotStartedView>(v =>
        {
            v.Quest = Quest;
            v.BottomDescription = "SWIPE TO VIEW LEVEL 1";
            v.HasStartButton = false;
        });
    }

    /// <summary>
    /// Serves a fixed array of prebuilt views: InstantiateItem attaches a view and returns that
    /// same view as the page key, so IsViewFromObject compares by reference.
    /// </summary>
    class Adapter : PagerAdapter
    {
        View[] views;

        public Adapter(View[] views)
        {
            this.views = views;
        }

        public override int Count => views.Length;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var view = views[position];
            container.AddView(view, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            return view;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var view = views[position];
            container.RemoveView(view);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return view == @object;
        }
    }
}
