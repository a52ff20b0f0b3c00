/*
 * Drives a tab screen that shows the user's points and status, a progress chart, an info pager and
 * a list of chapter-1 quests filtered by a three-way tab bar (complete, in progress, coming up),
 * plus a first-use mode before the user has started. Shared views and FlowManager listeners are
 * set up in OnViewLoadedShared, then native views are built and constrained in OnViewLoadedNative,
 * and OnAfterViewLoadedNative picks the starting mode. SwitchToMode fills the views list, and
 * LayoutSkillQuestsViews puts it into the scrolling container. Level and step events from
 * FlowManager either open a purchase screen or start a level through AppData.UpdateStep and then
 * present the quest flow. Step changes and user-data reloads rebuild the list in the current mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Controllers
{
	public class SkillsQuestController : ViewController
	{
		ConstraintLayout layout;
        NestedScrollView scrollView;
        FrameLayout centeringView;
        LinearLayout questViewsContainer;
        /// <summary>
        /// Native labels built in CreateViewsNative, unlike the two title labels, which come from
        /// CreateViewsShared.
        /// </summary>
        PaddedLabel points, status;
		ILabel pointsTitle, statusTitle;
        ChartView chartView;
        ChartLegendView chartLegend;
        MaterialTabBar modeTabBar;
        InfoPagesView infoView;
        XContainerView separator;
        DashboardInfoView tipsView;
        NoContentView noContentView;
        /// <summary>
        /// Last mode SwitchToMode ran with. StepUpdated, ReloadUI and SwitchToSkillsQuestUpcoming
        /// read it to decide what to rebuild.
        /// </summary>
        QuestViewMode currentMode;

        /// <summary>
        /// Set the first time ReloadChartView runs. Nothing in this class sets it back to false, so
        /// the chart replays at most once per controller instance.
        /// </summary>
        bool didReloadChart;

        /// <summary>
        /// Ordered views for the quest list. SwitchToMode clears and refills it, and
        /// LayoutSkillQuestsViews adds them to questViewsContainer in this order.
        /// </summary>
        List<XContainerView> views = new List<XContainerView>();

        public SkillsQuestController() : base()
		{
			// The same bundled icon is tinted Stone2 for the unselected state and Orange1 for the
			// selected state.
			TabBarItem.Image = Image.FromBundle("tab_skills_quest").TintedImage(BrandColour.Stone2);
            TabBarItem.SelectedImage = Image.FromBundle("tab_skills_quest").TintedImage(BrandColour.Orange1);
            TabBarItem.Title = Strings.TabLabelSkillsQuest;

			NavigationItem.Title = Strings.SkillsQuestControllerTitle;
		}

        /// <summary>
        /// The order matters: the labels must exist before they are added to the layout, and they
        /// must be in the layout before ConfigureConstraintsNative connects them by Id.
        /// AddSubviewsNative also reads views built by CreateViewsShared.
        /// </summary>
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            CreateViewsNative();
            AddSubviewsNative();
            ConfigureConstraintsNative();
			UpdateViewsVisibility();
        }

		void AddSubviewsNative()
		{
			// ConstraintSet links views by Id, so the layout and the scroll view get generated Ids
			// here.
			layout = new ConstraintLayout(Activity) { Id = Android.Views.View.GenerateViewId() };
            scrollView = new NestedScrollView(Activity) { Id = Android.Views.View.GenerateViewId() };

            centeringView = new FrameLayout(Activity);
            questViewsContainer = new LinearLayout(Activity) { Orientation = Orientation.Vertical };

            // All header, chart and list views are direct children of one ConstraintLayout, which
            // ConfigureConstraintsNative then positions.
            layout.AddViews(
                centeringView,
                statusTitle.AsNative(),
                pointsTitle.AsNative(),
                points,
                status,
                chartView.AsNative(),
                chartLegend.AsNative(),
                modeTabBar,
                infoView.AsNative(),
                questViewsContainer
            );

            // Turning off clipping along the whole chain, from the layout up to the root View,
            // lets child content draw outside its parent's bounds.
            layout.SetClipChildren(false);
            questViewsContainer.SetClipChildren(false);
            scrollView.SetClipChildren(false);
            View.SetClipChildren(false);

            // The layout sits inside a NestedScrollView, so the whole screen, including the quest
            // list, scrolls as one.
            scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            View.AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}

        void CreateViewsNative()
        {
            // Points and status share one pill style: white bold text on Orange1 with 5 dp rounded
            // corners, clipped to the outline.
            points = new PaddedLabel(Activity)
            {
                Padding = new EdgeInsets(10.dp(), 2.dp(), 10.dp(), 2.dp()),
                Font = BrandFont.MuliBold(16),
                TextColour = Colour.White,
                BackgroundColour = BrandColour.Orange1,
                ClipToOutline = true,
                OutlineProvider = new RoundedCornerOutlineProvider(5.dp())
            };

            status = new PaddedLabel(Activity)
            {
                Padding = new EdgeInsets(10.dp(), 2.dp(), 10.dp(), 2.dp()),
                Font = BrandFont.MuliBold(16),
                TextColour = Colour.White,
                BackgroundColour = BrandColour.Orange1,
                ClipToOutline = true,
                OutlineProvider = new RoundedCornerOutlineProvider(5.dp())
            };
        }

		void ConfigureConstraintsNative()
		{
			// Builds every constraint in one set and applies it once at the end with ApplyTo.
			var constraints = new ConstraintSet();

            constraints.Connect(centeringView.Id,Constraint.Top, layout.Id, Constraint.Top);
            constraints.Connect(centeringView.Id, Constraint.Left, layout.Id, Constraint.Left);
            constraints.Connect(centeringView.Id, Constraint.Right, layout.Id, Constraint.Right);

            // Layout the information header
            constraints.Connect(pointsTitle.AsNative().Id, Constraint.Top, layout.Id, Constraint.Top, Constants.Padding);
            // Header row: the points title sits at the left edge and the points pill follows to
            // its right.
            constraints.Connect(pointsTitle.AsNative().Id, Constraint.Left, layout.Id, Constraint.Left, Constants.Padding2);
            constraints.ConstrainHeight(pointsTitle.AsNative().Id, ConstraintSet.WrapContent);

            constraints.Connect(points.AsNative().Id, Constraint.Top, layout.Id, Constraint.Top, Constants.Padding);
            constraints.Connect(points.AsNative().Id, Constraint.Left, pointsTitle.AsNative().Id, Constraint.Right, Constants.Padding2);
            constraints.ConstrainHeight(points.AsNative().Id, ConstraintSet.WrapContent);
            constraints.ConstrainWidth(points.AsNative().Id, ConstraintSet.WrapContent);

            // The status pill is pinned to the right edge, and statusTitle is placed to its left,
            // so the row fills inward from both sides.
            constraints.Connect(status.AsNative().Id, Constraint.Top, layout.Id, Constraint.Top, Constants.Padding);
            constraints.Connect(status.AsNative().Id, Constraint.Right, layout.Id, Constraint.Right, Constants.Padding2);
            constraints.ConstrainHeight(status.AsNative().Id, ConstraintSet.WrapContent);

            constraints.Connect(statusTitle.AsNative().Id, Constraint.Top, layout.Id, Constraint.Top, Constants.Padding);
            constraints.Connect(statusTitle.AsNative().Id, Constraint.Right, status.AsNative().Id, Constraint.Left, Constants.Padding2);
            constraints.ConstrainHeight(statusTitle.AsNative().Id, ConstraintSet.WrapContent);

            // The chart hangs below the status pill with a fixed 318 dp height and spans the full
            // width.
            constraints.Connect(chartView.AsNative().Id, Constraint.Top, status.Id, Constraint.Bottom, Constants.Padding);
            constraints.Connect(chartView.AsNative().Id, Constraint.Left, layout.Id, Constraint.Left);
            constraints.Connect(chartView.AsNative().Id, Constraint.Right, layout.Id, Constraint.Right);
            constraints.ConstrainHeight(chartView.AsNative().Id, 318.dp());

            constraints.Connect(chartLegend.AsNative().Id, Constraint.Top, chartView.AsNative().Id, Constraint.Bottom, Constants.Padding);
            constraints.Connect(chartLegend.AsNative().Id, Constraint.Left, layout.Id, Constraint.Left, Constants.Padding2);
            constraints.Connect(chartLegend.AsNative().Id, Constraint.Right, layout.Id, Constraint.Right, Constants.Padding2);
            constraints.ConstrainHeight(chartLegend.AsNative().Id, ConstraintSet.WrapContent);

            // Below the chart the order is legend, then info pager, then mode tab bar (48 dp).
            // Each one is anchored to the bottom of the one above it.
            constraints.Connect(infoView.AsNative().Id, Constraint.Top, chartLegend.Id, Constraint.Bottom, Constants.Padding);
            constraints.Connect(infoView.AsNative().Id, Constraint.Left, layout.Id, Constraint.Left);
            constraints.Connect(infoView.AsNative().Id, Constraint.Right, layout.Id, Constraint.Right);
            constraints.ConstrainHeight(infoView.AsNative().Id, ConstraintSet.WrapContent);

    		constraints.Connect(modeTabBar.AsNative().Id, Constraint.Top, infoView.AsNative().Id, Constraint.Bottom, Constants.Padding);
            constraints.Connect(modeTabBar.AsNative().Id, Constraint.Left, layout.Id, Constraint.Left);
            constraints.Connect(modeTabBar.AsNative().Id, Constraint.Right, layout.Id, Constraint.Right);
            constraints.ConstrainHeight(modeTabBar.AsNative().Id, 48.dp());

            // Layout the quests views
            constraints.Connect(questViewsContainer.Id, Constraint.Top, modeTabBar.Id, Constraint.Bottom, Constants.Padding);
            constraints.Connect(questViewsContainer.Id, Constraint.Left, layout.Id, Constraint.Left);
            constraints.Connect(questViewsContainer.Id, Constraint.Right, layout.Id, Constraint.Right);
            constraints.Connect(questViewsContainer.Id, Constraint.Bottom, layout.Id, Constraint.Bottom, Constants.Padding2);
            constraints.ConstrainHeight(questViewsContainer.Id, ConstraintSet.WrapContent);

            constraints.ApplyTo(layout);
            // The centering view is constrained but hidden with Gone, so it takes no space.
            centeringView.Visibility = ViewStates.Gone;
		}

        void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }

		void LayoutSkillQuestsViews()
		{
			// Clears the old list before rebuilding, so repeated calls do not add duplicate views.
			questViewsContainer.RemoveAllViews();

			// When the mode produced no views, the no-content placeholder is shown in place of a
			// list.
			if (views.Count == 0)
			{
				questViewsContainer.AddView(noContentView.AsNative(), ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, config: config => 
				{
					config.BottomMargin = Constants.PaddingDoubled;
				});
			}

			// Iterates over a snapshot of the list.
			foreach (var view in views.ToArray())
			{
				// Each entry is full width and wraps its height, with a Padding top margin between
				// entries.
				questViewsContainer.AddView(view, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, config: config =>
				{
					config.TopMargin = Constants.Padding;
				});

            	if (view == separator)
					separator.LayoutParameters.Height = 1;

				// Only the separator and tips view are inset from the sides by Padding2. The
				// separator's height ends up as 1 dp, drawing a thin line.
				if (view == separator || view == tipsView)
				{
					var layoutParams = view.LayoutParameters as LinearLayout.LayoutParams;

					layoutParams.LeftMargin = Constants.Padding2;
					layoutParams.RightMargin = Constants.Padding2;

					if (view == separator)
						layoutParams.Height = 1.dp();
					
					view.LayoutParameters = layoutParams; 
				}
			}
		}

        /// <summary>
        /// Before the user has started, the info pager is expanded and the mode tab bar is Gone.
        /// After starting, the pager collapses and the tab bar becomes visible.
        /// </summary>
        public void UpdateViewsVisibility()
		{
			infoView.IsCollapsed = Settings.StartedSelfAwareness;
            modeTabBar.AsNative().Visibility = Settings.StartedSelfAwareness ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
		}

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            // Builds the views that AddSubviewsNative later adds to the layout.
            CreateViewsShared();

            View.BackgroundColour = BrandColour.Blank;

            // These four subscriptions are removed one for one in OnViewUnloadedShared, so events
            // stop reaching this controller after unload.
            FlowManager.LevelSelectedListeners.Add(LevelSelected);
            FlowManager.StepSelectedListeners.Add(StepSelected);
            FlowManager.StepStateChangedListeners.Add(StepUpdated);
            FlowManager.UserDataUpdatedListeners.Add(ReloadUI);
        }

        public override void OnViewUnloadedShared()
        {
            base.OnViewUnloadedShared();

           	FlowManager.LevelSelectedListeners.Remove(LevelSelected);
           	FlowManager.StepSelectedListeners.Remove(StepSelected);
            FlowManager.StepStateChangedListeners.Remove(StepUpdated);
            FlowManager.UserDataUpdatedListeners.Remove(ReloadUI);
        }

        void CreateViewsShared()
        {
			pointsTitle = CreateView<ILabel>(view =>
			{
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliRegular(16);
                view.Text = "My Points";
			});

			statusTitle = CreateView<ILabel>(view =>
            {
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.Font = BrandFont.MuliRegular(16);
                view.Text = "Status";
            });

            // The chart and legend are built from chapter-1 quests only, the same filter
            // SwitchToMode and HasLevelsInProgress use.
            var quests = AppData.Quests.Where(q => q.ChapterID == 1).ToList();

            chartView = new ChartView(quests, true);
            chartLegend = new ChartLegendView(quests, IsSmallScreen);
            
            // TabBarValueChanged casts the selected index straight to QuestViewMode, so the item
            // order here must match the enum order. Position 1 (IN PROGRESS) is selected at first.
            modeTabBar = CreateView<MaterialTabBar>(view =>
            {
                view.Items = new[] { "COMPLETE", "IN PROGRESS", "COMING UP" };
                view.SelectedItemPosition = 1;
                view.SelectedItemTintColour = BrandColour.Orange1;
                view.UnSelectedItemTintColour = BrandColour.Stone3;
                view.TintColour = BrandColour.Orange1;
                view.BottomLineColour = BrandColour.Stone3;
                view.TopLineColour = BrandColour.Stone3;
                view.SegmentChanged += TabBarValueChanged;
            });

            infoView = CreateView<InfoPagesView>(view =>
            {
                // The info pager starts on the first level of the first quest in AppData.
                view.Level = AppData.Quests.First().Levels.First();
            });

            // The placeholder starts hidden. SwitchToMode sets IsHidden from whether any quest
            // views were produced.
            noContentView = CreateView<NoContentView>(view =>
            {
                view.BackgroundColour = Colour.White;
                view.IsHidden = true;
            });
        }

        public override void OnAfterViewLoadedNative()
        {
            base.OnAfterViewLoadedNative();

            // A started user opens on In Progress if any chapter-1 level is in progress, and on
            // Upcoming otherwise, with the tab indicator moved to match. A new user gets first-use
            // mode with the indicator left alone.
            if (Settings.StartedSelfAwareness)
            {
                if (HasLevelsInProgress())
                    SwitchToMode(QuestViewMode.InProgress, true);
                else
                    SwitchToMode(QuestViewMode.Upcoming, true);
            }
            else
                SwitchToMode(QuestViewMode.None, false);
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            // Points and status are refreshed from user data every time the screen appears, not
            // only on load.
            status.Text = App.UserData.Status.Title;
            points.Text = App.UserData.Points.ToString();

            AnalyticsHelper.LogScreenView("Skills quest");
            Mixpanel.Instance.Track("Skills Quest Screen Viewed", new
            {
                platform = App.Instance.OperatingSystemName,
                mixpanelDistinctId = Mixpanel.Instance.DistinctId,
            });

			// Delays the info pager animation by 0.3 s after the screen appears.
			Async.DoAfter(0.3, () =>
			{
                infoView.StartAnimation();
            });
        }

        public void ReloadChartView()
        {
            if (!didReloadChart)
            {
                chartView.ReplayAnimations(() =>
                {

                });
                didReloadChart = true;
            }
        }

		bool HasLevelsInProgress()
		{
            // Returns true at the first chapter-1 level whose user status is InProgress. Catalogue
            // level IDs are strings, so user-data IDs are converted with ToString before
            // comparing.
            var quests = AppData.Quests.Where(q => q.ChapterID == 1).ToList();

            foreach (var quest in quests)
            {
                foreach (var level in quest.Levels)
                {
                    var questLevel = App.UserData.QuestLevels.FirstOrDefault(qs => qs.ID.ToString() == level.ID);

                    if (questLevel.Status == Status.InProgress)
                        return true;
                }
            }

            return false;
		}

        void TabBarValueChanged(object sender, TabBarItemSelectedEventArgs e)
        {
            // The tab index is cast to QuestViewMode: 0 Complete, 1 InProgress, 2 Upcoming,
            // following the tab bar items.
            var questViewMode = (QuestViewMode)e.Index;

            // Rebuilds the list without moving the indicator, since the user already moved it by
            // tapping.
            SwitchToMode((QuestViewMode)e.Index);

            // Each tab tap is tracked in Mixpanel under a tab name that differs slightly from the
            // on-screen label.
            switch (questViewMode)
            {
                case QuestViewMode.Complete:
                    Mixpanel.Instance.Track("Quest Tab Tapped", new
                    {
                        platform = App.Instance.OperatingSystemName,
                        mixpanelDistinctId = Mixpanel.Instance.DistinctId,
                        tabName = "Completed",
                    });
                    break;

                case QuestViewMode.InProgress:
                    Mixpanel.Instance.Track("Quest Tab Tapped", new
                    {
                        platform = App.Instance.OperatingSystemName,
                        mixpanelDistinctId = Mixpanel.Instance.DistinctId,
                        tabName = "In Progress",
                    });
                    break;

                case QuestViewMode.Upcoming:
                    Mixpanel.Instance.Track("Quest Tab Tapped", new
                    {
                        platform = App.Instance.OperatingSystemName,
                        mixpanelDistinctId = Mixpanel.Instance.DistinctId,
                        tabName = "Upcoming",
                    });
                    break;
            }
        }

        public void SwitchToMode(QuestViewMode mode, bool moveBarIndicator = false)
        {
            // With moveBarIndicator set, the tab bar selection is synced to the mode. Passing
            // false leaves the tab bar as it is.
            if (moveBarIndicator && (int)mode <= modeTabBar.Items.Count())
                modeTabBar.SelectedItemPosition = (int)mode;

            views.Clear();

            // Counts the quests processed so far. First-use mode uses it to insert the separator
            // and tips view once, at the point where the count is 1.
            var sepHasBeenDisplayed = 0;
            var quests = AppData.Quests.Where(q => q.ChapterID == 1).ToList();

            foreach (var quest in quests)
            {
                QuestView questDisplayViewController = null;

                switch (mode)
                {
                    case QuestViewMode.Complete:
                        // Complete mode keeps only the levels the user has completed. Each level
                        // is matched to user data by ID string.
                        var completedLevels = quest.Levels.Where(l =>
                        {
                            var questLevel = App.UserData.QuestLevels.FirstOrDefault(qs => qs.ID.ToString() == l.ID);
                            return questLevel.Status == Status.Complete;
                        });

                        if (completedLevels != null && completedLevels.Count() > 0)
                        {
                            // Works on a clone, so trimming Levels to the completed ones leaves
                            // the shared AppData quest unchanged.
                            var questCopy = quest.Clone();
                            questCopy.Levels = completedLevels.ToArray();
                            questDisplayViewController = new QuestCompletedView(AppData, questCopy);
                        }
                        break;

                    case QuestViewMode.InProgress:
                        // In Progress mode shows at most one card per quest, for its first
                        // in-progress level.
                        var level = quest.Levels.Where(l =>
                        {
                            var questLevel = App.UserData.QuestLevels.FirstOrDefault(qs => qs.ID.ToString() == l.ID);
                            return questLevel.Status == Status.InProgress;
                        }).FirstOrDefault();

                        if (level != null)
                           questDisplayViewController = new QuestInProgressView(AppData, quest, level);

                        break;

                    case QuestViewMode.Upcoming:
                        var upcomingLevels = quest.Levels.Where(l =>
                        {
                            var questLevel = App.UserData.QuestLevels.FirstOrDefault(qs => qs.ID.ToString() == l.ID);
                            return questLevel.Status == Status.NotStarted;
                        }).Any();

                        var notPurchasedLevels = quest.Levels.Where(l =>
                        {
                            var questLevel = App.UserData.QuestLevels.FirstOrDefault(level => l.ID == level.ID.ToString());
                            return questLevel.Status == Status.Locked;
                        }).Any();

                        // A quest counts as coming up if any level is NotStarted or Locked.
                        if (upcomingLevels || notPurchasedLevels)
                            questDisplayViewController = new QuestComingUpView(AppData, quest);
                        break;

                    case QuestViewMode.None:
						// In first-use mode, the separator and tips view are created when
						// processing the quest at index 1. Their configure callbacks append them
						// to views after the first quest's card. For three quests, the list
						// becomes: quest 0, separator, tips, quest 1, quest 2.
						if (sepHasBeenDisplayed == 1)
						{
							separator = CreateView<XContainerView>(view =>
							{
								view.BackgroundColour = BrandColour.GreyBorder;
                                views.Add(view);
							});

							tipsView = CreateView<DashboardInfoView>(view =>
							{
								view.BackgroundColour = Colour.White;
                                view.Configure(new DashboardInfoView.Config
                                {
                                    AnimationName = "animation_hodieicon_forgotpassword",
                                    Description = "After you complete Self Awareness level 1, you can access other skill areas and mini quests!",
                                    StartFrame = "00:00:02:09",
									EndFrame = "00:00:03:09",
                                });
                                views.Add(view);
                            });
                        }

                        // Every chapter-1 quest gets a first-use card for its first level,
                        // whatever the user's status.
                        questDisplayViewController = new QuestNotStartedFirstUseView(AppData, quest, quest.Levels[0]);
                        break;
                }

                if (questDisplayViewController != null)
                    views.Add(questDisplayViewController);

                // Assigned inside the loop, so if there are no chapter-1 quests, currentMode keeps
                // its previous value.
                currentMode = mode;

                sepHasBeenDisplayed++;
            }

            // Sets the placeholder wording for the mode just shown. First-use mode leaves the text
            // unchanged.
            switch (currentMode)
            {
                case QuestViewMode.InProgress:
                    ((TextView)noContentView.titleLabel).Text = "All your levels have already been completed or are coming up";
                    ((TextView)noContentView.subtitleLabel).Text = "You can earn additional points by re-attempting already completed levels when you improve your results.";
                    break;

                case QuestViewMode.Upcoming:
                    ((TextView)noContentView.titleLabel).Text = "All your levels have already been completed or are in progress.";
                    ((TextView)noContentView.subtitleLabel).Text = "You can earn additional points by re-attempting already completed levels when you improve your results.";
                    break;

                case QuestViewMode.Complete:
                    ((TextView)noContentView.titleLabel).Text = "All your levels are either coming up or in progress";
                    ((TextView)noContentView.subtitleLabel).Text = "You can earn additional points by re-attempting already completed levels when you improve your results.";
                    break;
            }

            // The placeholder is hidden when there is at least one quest view.
            // LayoutSkillQuestsViews also adds it to the container only when the list is empty.
            noContentView.IsHidden = views.Count > 0;

            LayoutSkillQuestsViews();
        }

		async void LevelSelected(LevelSelectedEventArgs args)
        {
            // Ignores the event unless the tab bar's selected index is 1. A missing
            // TabBarController also returns here, because null is not equal to 1.
            if (TabBarController?.SelectedIndex != 1)
                return;
            
            // Before the user has started, any level selection goes through the first-time start
            // path instead.
            if (!Settings.StartedSelfAwareness)
            {
				var quest = AppData.Quests.FirstOrDefault(q => q.ID == args.Level.QuestID);
				PresentFirstTimeSelfAwareness(args.Level);
                return;
            }
            
			var cts = new CancellationTokenSource();

			var quest2 = AppData.Quests.FirstOrDefault(q => q.ID == args.Level.QuestID);
			// The user's record for the chosen level, matched by converting its ID to a string.
			var questLevel = App.UserData.QuestLevels.FirstOrDefault(l => l.ID.ToString() == args.Level.ID);

            // The first level of a quest never goes to purchase, even when its user status is
            // Locked. Any other Locked level opens the purchase screen instead of
            // starting.
            if (args.Level.ID != AppData.Quests.FirstOrDefault(q => q.ID == args.Level.QuestID)?.Levels.First().ID && questLevel.Status == Status.Locked)
            {
                // Opens the purchase screen for this quest and level, wrapped in its own
                // navigation controller.
                var viewController = new IAPController(quest2, args.Level, true);

                Log.Debug("Setting the purchaseController.PurchaseSuccessful action to our Reload method");
                // After a purchase, the same level selection is raised again 0.3 s later. By then
                // the status is no longer Locked, so the level starts normally.
                viewController.PurchaseSuccessful = () => Async.DoAfter(0.3, () => FlowManager.Shared.LevelSelected(args.Level));

                PresentController(new NavigationController(viewController), true);
                return;
            }

			// A progress alert stays up while the level's first step is updated. On failure an
			// error is shown, and the flow is not opened.
			ShowProgress(Strings.ProgressTitle);

			var step = args.Level.Steps.First();
            // Passes the first step's ID with a null value to AppData.UpdateStep before the level
            // flow opens.
            var result = await AppData.UpdateStep(step.ID, null, cancellationToken: cts.Token);

            if (result.Error != null)
            {
                ShowError("An error has occured, could not start the level. Please try again.");
                return;
            }

			// The progress alert is dismissed only on success. In the error branch, ShowError
			// takes its place.
			HideAlert();
            PresentFlowController(quest2, args.Level, null, true);
        }

        async void PresentFirstTimeSelfAwareness(Level level)
        {
            var cts = new CancellationTokenSource();
            ShowProgress(Strings.ProgressTitle);

            // Starts the level the same way LevelSelected does, by updating its first step, before
            // the flag is set.
            var result = await AppData.UpdateStep(level.Steps.First().ID, null, cancellationToken: cts.Token);

            if (result.Error != null)
            {
                ShowError("An error has occured, could not start the level. Please try again.");
                return;
            }

			HideAlert();
            var quest = AppData.Quests.FirstOrDefault(q => q.ID == level.QuestID);
			PresentFlowController(quest, level, null, true);
			// The flag is set only after a successful update and after the flow is presented, so a
			// failed start leaves the user in first-use mode.
			Settings.StartedSelfAwareness = true;

			// After 0.6 s, this screen switches to In Progress, shows the tab bar, collapses the
			// info pager and scrolls up. It also tells the root controller of the first tab,
			// expected to be a DashboardController inside a NavigationController, to change its
			// display mode.
			Async.DoAfter(0.6f, () =>
			{
				SwitchToMode(QuestViewMode.InProgress);
				UpdateViewsVisibility();
				ScrollToTopNative();
				((TabBarController.Controllers[0] as NavigationController).Controllers[0] as DashboardController).SwitchToDisplayMode();
			});
        }

        /// <summary>
        /// Tapping a NotStarted or Locked step does nothing. Tapping an in-progress step
        /// opens its level with no step, while a completed step opens on that step.
        /// </summary>
        void StepSelected(StepSelectedEventArgs args)
        {
            // Same tab-index guard as LevelSelected.
            if (TabBarController?.SelectedIndex != 1)
                return;

            var step = args.Step;
            // The step's status comes from user data, matched by step ID.
            var status = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == step.ID).Status;

            if (status == Status.NotStarted || status == Status.Locked)
                return;

            // A null step makes the flow open at the level rather than at a specific step. A
            // completed step keeps its value and opens on that step.
            if (status == Status.InProgress)
                step = null;

            // A step can only belong to one quest
            var quest = AppData.Quests.Single(q => q.Levels.FirstOrDefault(l => l.ID == args.Step.QuestLevelID) != null);

            // The level is taken from the quest found above, using the step's QuestLevelID. Single
            // throws if no quest, or more than one, contains that level.
            var level = quest.Levels.FirstOrDefault(l => l.ID == args.Step.QuestLevelID);

            PresentFlowController(quest, level, step, false);
        }

        void PresentFlowController(Quest quest, Level level, Step step, bool shouldNotify)
        {
            // The quest flow is presented in a new navigation controller.
            var nav = new NavigationController(new SkillsQuestFlowController(quest, level, step));
            PresentController(nav, false);

            // When the flow was started from here, a StepStateChanged for the level's first step
            // is raised after 0.6 s. That reaches StepUpdated and rebuilds this list.
            if (shouldNotify)
            {
				Async.DoAfter(0.6f, () =>
				{
					FlowManager.Shared.StepStateChanged(level.Steps.First());
				});
            }
        }

        void StepUpdated(StepSelectedEventArgs args)
        {
            // Keeps the current mode, except that In Progress falls back to Upcoming once no
            // chapter-1 level is in progress. The indicator moves in every mode except first-use.
            SwitchToMode(
                currentMode == QuestViewMode.InProgress ? (HasLevelsInProgress() ? currentMode : QuestViewMode.Upcoming) : currentMode,
                currentMode == QuestViewMode.None ? false : true
            );
            
            // Also lets the chart add a segment after a step change.
            chartView.AddSegmentIfNeeded();
        }

        public void SwitchToSkillsQuestUpcoming()
        {
            // Always scrolls to the top. The mode switch runs 0.3 s later, and only if the list is
            // not already in Upcoming.
            ScrollToTopNative();

            if (currentMode != QuestViewMode.Upcoming)
            {
				Async.DoAfter(0.3, () => 
				{
					SwitchToMode(QuestViewMode.Upcoming, true);
                });
            }
        }

        void ReloadUI()
        {
            // Uses the same mode choice as StepUpdated, but does not touch the chart.
            SwitchToMode(
                currentMode == QuestViewMode.InProgress ? (HasLevelsInProgress() ? currentMode : QuestViewMode.Upcoming) : currentMode, 
                currentMode == QuestViewMode.None ? false : true
            );
        }
    }
}
