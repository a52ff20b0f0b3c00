/*
 * Builds and runs the mini quest tab. Shared views are created in OnViewLoadedShared, which also
 * registers four FlowManager listeners that OnViewUnloadedShared removes. OnViewLoadedNative
 * places the views in a constraint layout inside a scroll view, and OnAfterViewLoadedNative fills
 * the list in All mode. SwitchToMode rebuilds the shared views list from AppData categories
 * filtered by the user's quest statuses, and LayoutSkillQuestsViews copies that list into the
 * quest container. Level, step and user-data events open the purchase or flow screens, or rebuild
 * the list, the visibility states and the badges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static WelbeBex.Xplat.UI.Droid.DroidExtensions;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Controllers
{
    /// <summary>
    /// This is the entry point controller of the Mini Quest tab.
    /// This is the list of all mini quests.
    /// </summary>
    public class MiniQuestController : ViewController
    {
        /// <summary>
        /// This layout will contain the contents of the entire screen.
        /// </summary>
        ConstraintLayout layout;

        /// <summary>
        /// This scroll view will allow the user access all of the contents on the screen.
        /// </summary>
        NestedScrollView scrollView;

        /// <summary>
        /// This view will present all of the <see cref="MiniQuestsExpandableView"/>
        /// </summary>
        LinearLayout questViewsContainer;
        /// <summary>
        /// Stacks the info panel, the badge strip and the "How this works" button vertically at the
        /// top of the constraint layout.
        /// </summary>
        LinearLayout topContainer;
        IContainerView upperContainer;
        /// <summary>
        /// Shown in place of the badge strip and "How this works" while no mini quest is complete,
        /// as decided in UpdateViewsVisibility.
        /// </summary>
        BoldInfoPanel panel;

        /// <summary>
        /// The selected item position is cast straight to MiniQuestsMode in TabBarValueChanged, so
        /// the order of Items must follow the enum's numeric values.
        /// </summary>
        MaterialTabBar modeTabBar;

        XContainerView separator;
        DashboardInfoView tipsView;
        /// <summary>
        /// Added to the quest container only when the views list is empty; SwitchToMode sets its
        /// texts for the current mode.
        /// </summary>
        NoContentView noContentView;

        #region lock views

        IContainerView unlockMiniquestsSeparator;
        ILabel unlockMiniquestTitle;
        ILabel unlockMiniquestsSubtitle;
        ITextButton tellMeMore;
        BigButton goToSkillsQuestButton;
        /// <summary>
        /// Holds the locked-state section. It is pinned below topContainer in the same place as the
        /// tab bar and quest list, and visibility decides which of them is seen.
        /// </summary>
        IContainerView unlockMiniQuestViewsContainer;
        ICollectionView badgesCollectionView;
        ICollectionViewLayout badgesCollectionviewLayout;
        /// <summary>
        /// Keeps its own list of user badges, which StepUpdated replaces before reloading the
        /// collection view.
        /// </summary>
        BadgesBinder badgesBinder;
        XTextButton howThisWorks;
        #endregion
        #region Settings
        /// <summary>
        /// Mode last applied by SwitchToMode; ReloadUI and StepUpdated rebuild the list with it.
        /// </summary>
        MiniQuestsMode currentMode;
        #endregion
        #region Computed Properties

        /// <summary>
        /// Determines whether the first level of the first quest still has to be completed
        /// before the mini quests are unlocked.
        /// </summary>
        /// <value><c>true</c> if that level is not completed yet; otherwise, <c>false</c>.</value>
        bool NeedsToCompleteSelfAwareness
        {
            get
            {
                // Takes the level numbered 1 from the first quest in AppData.Quests and finds the
                // user's record for it by comparing the record's ID, as a string, with the level
                // ID.
                var firstLevel = AppData.Quests.First().Levels.FirstOrDefault(l => l.Number == 1);
                var userLevel = App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == firstLevel.ID);
                // Any status other than Complete, Locked included, keeps the mini quests locked.
                if (userLevel.Status != Status.Complete)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// True once any mini quest in any category has a user record marked Complete; quests with
        /// no user record count as not complete. For example, with three mini quests and only one
        /// Complete, the result is true.
        /// </summary>
        bool ShouldShowBadges => AppData.MiniQuestCategories.SelectMany(c => c.Quests).Any(q => {
            var userQuest = App.UserData.Quests.FirstOrDefault(userQuest => userQuest.ID.ToString() == q.ID);
            if (userQuest == null)
                return false;
            return userQuest.Status == Status.Complete;
        });

        #endregion

        public MiniQuestController()
        {
            // The same bundled image is tinted one way for the normal tab icon and another way for
            // the selected icon.
            TabBarItem.Image = Image.FromBundle("tab_mini_quest").TintedImage(BrandColour.Stone2);
            TabBarItem.SelectedImage = Image.FromBundle("tab_mini_quest").TintedImage(BrandColour.Orange1);
            TabBarItem.Title = Strings.TabLabelMiniQuest;
            NavigationItem.Title = Strings.MiniQuestControllerTitle;
        }

        #region View Controller life cycle

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            // Views are created before the listeners are added, since the handlers write into
            // these views.
            CreateViewsShared();

            View.BackgroundColour = BrandColour.Blank;

            // Each listener added here is removed in OnViewUnloadedShared with the same method
            // group; the delegates compare equal because they share target and method, so the
            // removal matches.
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

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            // ConfigureConstraintsNative connects views by their IDs, so it must run after
            // AddSubviewsNative has created the native containers and added them to the layout.
            CreateViewsNative();
            AddSubviewsNative();
            ConfigureConstraintsNative();

            // Visibility is set once here and refreshed later by StepUpdated.
            UpdateViewsVisibility();
        }

        void CreateViewsShared()
        {
            upperContainer = this.CreateView<IContainerView>(view =>
            {
            });

            panel = this.CreateView<BoldInfoPanel>(view =>
            {
            });

            modeTabBar = this.CreateView<MaterialTabBar>(view =>
            {
                view.Items = new[] { "IN PROGRESS", "ALL" };
                // Starts on position 1 so the indicator matches the All mode that
                // OnAfterViewLoadedNative applies.
                view.SelectedItemPosition = 1;
                view.SelectedItemTintColour = BrandColour.Orange1;
                view.UnSelectedItemTintColour = BrandColour.Stone3;
                view.TintColour = BrandColour.Orange1;
                view.BottomLineColour = BrandColour.Stone3;
                view.TopLineColour = BrandColour.Stone3;

                // Only user taps reach TabBarValueChanged; code that changes the mode sets the
                // position itself where needed.
                view.SegmentChanged += TabBarValueChanged;
            });

            noContentView = this.CreateView<NoContentView>(view =>
            {
                view.BackgroundColour = Colour.White;
                // Hidden at first; SwitchToMode shows it only when no category view was built.
                view.IsHidden = true;
            });

            noContentView.ButtonTitle = "CHOOSE A MINI QUEST";
            // Rebuilds the list in All mode without moving the indicator through SwitchToMode,
            // then moves the tab bar to position 1 directly.
            noContentView.ButtonActioned = () =>
            {
                SwitchToMode(MiniQuestsMode.All, moveBarIndicator: false);
                modeTabBar.SelectedItemPosition = 1;
            };

            unlockMiniquestTitle = this.CreateView<ILabel>(view =>
            {
                view.Text = "Unlock your mini quests!";
                view.Font = BrandFont.MuliSemiBold(16);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.FieldTextDark;
            });

            unlockMiniquestsSubtitle = this.CreateView<ILabel>(view =>
            {
                view.Text = "Complete the first level of Self Awareness in the Skills Quest to unlock Mini Quests.";
                view.Font = BrandFont.MuliRegular(14);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.FieldTextDark;
            });

            tellMeMore = this.CreateView<ITextButton>(view =>
            {
                view.TextColour = BrandColour.Cranberry1;
                view.HighlightedTextColour = BrandColour.Cranberry1.WithAlpha(0.5);
                view.HighlightedBackgroundColour = Colour.Transparent;
                view.Font = BrandFont.MuliRegular(16);
                view.BorderWidth = 0;
                // Underlined text in the button colour, with a half-alpha variant as the second
                // colour.
                view.SetUnderlinedAttributedButtonText("Tell me more", view.TextColour, (Color)view.TextColour.WithAlpha(0.5));
                view.Actioned += TellMeMoreActioned;
            });

            goToSkillsQuestButton = this.CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Text = "GO TO SKILLS QUEST";

                view.Actioned += (s, e) => {
                    // Moves the tab bar controller to index 1.
                    TabBarController.SelectedIndex = 1;
                };
            });

            unlockMiniQuestViewsContainer = this.CreateView<IContainerView>(view =>
            {
            });

            unlockMiniquestsSeparator = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = BrandColour.GreyBorder;
            });
            // Badges are laid out in the horizontal direction with 12 spacing between items and
            // between lines; the section inset is set later in AddSubviewsNative.
            badgesCollectionviewLayout = new WelbeBex.Xplat.UI.Droid.GridLayout(Activity, 1) { Direction = Direction.Horizontal, InteritemSpacing = 12, LineSpacing = 12 };

            badgesCollectionView = this.CreateView<XCollectionView>(cv =>
            {
                cv.BackgroundColour = Colour.Transparent;
                cv.Layout = badgesCollectionviewLayout;
            });
            // The binder receives every mini quest from all categories together with a copy of the
            // user's current badges, taken when the view is created and again on each step update.
            badgesBinder = new BadgesBinder(AppData.MiniQuestCategories.SelectMany(m => m.Quests).ToList(), App.UserData.Badges.ToList(), false);
            // A row tap opens BadgesController at the tapped item's position; the cast assumes the
            // binder raises CollectionViewItemEventArgs.
            badgesBinder.RowActioned += (sender, e) => {
                var badgeController = new BadgesController(((CollectionViewItemEventArgs)e).Position);
                NavigationController.PushController(badgeController, true);
            };
            badgesCollectionView.Adapter = new XCollectionViewAdapter(badgesBinder);

            howThisWorks = this.CreateView<XTextButton>(view =>
            {
                view.BorderWidth = 0;
                view.HighlightedBackgroundColour = Colour.Transparent;
                view.Font = BrandFont.MuliRegular(16);
                view.SetUnderlinedAttributedButtonText("How this works", BrandColour.Orange1, (Color)BrandColour.Orange1);
                view.Actioned += HowThisWorksActioned;
            });
        }

        void AddSubviewsNative()
        {
            // The layout needs an ID because the constraint set connects children to it by ID.
            layout = new ConstraintLayout(Activity)
            {
                Id = LinearLayout.GenerateViewId()
            };

            scrollView = new NestedScrollView(Activity)
            {
                Id = LinearLayout.GenerateViewId()
            };

            questViewsContainer = new LinearLayout(Activity)
            {
                Orientation = Android.Widget.Orientation.Vertical
            };

            // Clipping is turned off here and on the layout, the scroll view and the root view, so
            // child content can draw past its parent's bounds instead of being cut.
            questViewsContainer.SetClipToPadding(false);
            questViewsContainer.SetClipChildren(false);

            topContainer = new LinearLayout(Activity)
            {
                Orientation = Android.Widget.Orientation.Vertical
            };
            // In Android layout params -1 is MATCH_PARENT and -2 is WRAP_CONTENT; the same sizes
            // are used in the AddView calls below.
            topContainer.AddView(panel.AsNative(), -1, -1, config =>
            {
                config.LeftMargin = Constants.Padding2;
                config.RightMargin = Constants.Padding2;
            });
            // The badge strip has a fixed height of 130 dp whatever the number of badges.
            topContainer.AddView(badgesCollectionView.AsNative(), -1, dp(130));
            topContainer.AddView(howThisWorks.AsNative(), -1, -1, config =>
            {
                config.LeftMargin = Constants.Padding2;
                config.RightMargin = Constants.Padding2;
                config.TopMargin = Constants.Padding2;
            });

            // An inner vertical LinearLayout stacks separator, title, subtitle, "Tell me more" and
            // the button inside the lock container.
            var unlockMiniquestViewsContainer2 = new LinearLayout(Activity)
            {
                Orientation = Android.Widget.Orientation.Vertical,
            };
            unlockMiniQuestViewsContainer.AsNative<XContainerView>().AddView(unlockMiniquestViewsContainer2, -1, -1);
            unlockMiniquestViewsContainer2.AddView(unlockMiniquestsSeparator.AsNative(), -1, dp(1), config =>
            {
            });
            unlockMiniquestViewsContainer2.AddView(unlockMiniquestTitle.AsNative(), -1, -2, config =>
            {
                config.TopMargin = Constants.Padding;
                config.RightMargin = Constants.Padding2;
                config.LeftMargin = Constants.Padding2;
            });
            unlockMiniquestViewsContainer2.AddView(unlockMiniquestsSubtitle.AsNative(), -1, -2, config =>
            {
                config.TopMargin = Constants.Padding2;
                config.RightMargin = Constants.Padding2;
                config.LeftMargin = Constants.Padding2;
            });
            unlockMiniquestViewsContainer2.AddView(tellMeMore.AsNative(), -1, -2, config =>
            {
                config.TopMargin = Constants.Padding2;
                config.RightMargin = Constants.Padding2;
                config.LeftMargin = Constants.Padding2;
            });
            unlockMiniquestViewsContainer2.AddView(goToSkillsQuestButton.AsNative(), -1, dp(58), config =>
            {
                config.TopMargin = Constants.Padding;
                config.RightMargin = Constants.Padding2;
                config.LeftMargin = Constants.Padding2;
            });


            // The tab bar and the unlock container are both attached below topContainer, so only
            // their visibility keeps them from overlapping.
            layout.AddViews(topContainer, modeTabBar, questViewsContainer, unlockMiniQuestViewsContainer.AsNative());
            layout.SetClipChildren(false);
            layout.SetClipToPadding(false);
            questViewsContainer.SetClipChildren(false);
            scrollView.SetClipChildren(false);
            View.SetClipChildren(false);
            // The whole constraint layout goes inside the scroll view, so the top section, tab bar
            // and list scroll together.
            scrollView.AddView(layout, -1, -1);
            View.AddView(scrollView, -1, -1);
            badgesCollectionviewLayout.SectionInset = new EdgeInsets(16, 0, 16, 0);
        }

        void CreateViewsNative()
        {
        }

        void ConfigureConstraintsNative()
        {
            var constraints = new ConstraintSet();

            // topContainer sits Padding below the top. The tab bar sits Padding below topContainer
            // at 48 dp high. The quest list sits below the tab bar and ends Padding2 above the
            // layout's bottom.
            constraints.Connect(topContainer.Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.Padding);
            constraints.Connect(topContainer.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            constraints.Connect(topContainer.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            constraints.ConstrainHeight(topContainer.Id, ConstraintSet.WrapContent);

            constraints.Connect(modeTabBar.AsNative().Id, (int)ConstraintSet.Top, topContainer.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(modeTabBar.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            constraints.Connect(modeTabBar.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            constraints.ConstrainHeight(modeTabBar.AsNative().Id, dp(48));

            constraints.Connect(questViewsContainer.Id, (int)ConstraintSet.Top, modeTabBar.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(questViewsContainer.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            constraints.Connect(questViewsContainer.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            constraints.Connect(questViewsContainer.Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.ConstrainHeight(questViewsContainer.Id, ConstraintSet.WrapContent);

            // The lock container gets the same top, sides and bottom as the tab bar and list, so
            // it fills their slot when they are gone.
            constraints.Connect(unlockMiniQuestViewsContainer.AsNative().Id, (int)ConstraintSet.Top, topContainer.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(unlockMiniQuestViewsContainer.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            constraints.Connect(unlockMiniQuestViewsContainer.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            constraints.Connect(unlockMiniQuestViewsContainer.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.ConstrainHeight(unlockMiniQuestViewsContainer.AsNative().Id, ConstraintSet.WrapContent);
            // ApplyTo only affects children already added to the layout, which AddSubviewsNative
            // has done.
            constraints.ApplyTo(layout);
        }

        void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }

        void LayoutSkillQuestsViews()
        {
            // Clearing first means each call rebuilds the container from the views list instead of
            // appending to it.
            questViewsContainer.RemoveAllViews();

            // With no category views, only the no-content view is added and the loop below adds
            // nothing.
            if (views.Count == 0)
                questViewsContainer.AddView(noContentView.AsNative(), -1, -2, config =>
                {
                    config.BottomMargin = Constants.PaddingDoubled;
                });
            

            // Each view is added full width with wrap-content height and a top margin of Padding.
            foreach (var view in views.ToArray())
            {
                questViewsContainer.AddView(view, -1, -2, config =>
                {
                    config.TopMargin = Constants.Padding;
                });

                if (view == separator)
                {
                    separator.LayoutParameters.Height = 1;
                }
                // The separator and tips views also get side margins of Padding2, and the
                // separator is forced to 1 dp high.
                if (view == separator || view == tipsView)
                {
                    var separatorParams = ((Android.Views.View)view).LayoutParameters as LinearLayout.LayoutParams;
                    separatorParams.LeftMargin = Constants.Padding2;
                    separatorParams.RightMargin = Constants.Padding2;
                    if (view == separator)
                        separatorParams.Height = dp(1);
                    ((Android.Views.View)view).LayoutParameters = separatorParams;
                }
            }
        }

        public void UpdateViewsVisibility()
        {
            // Each property is evaluated on every use, so all six lines read the current user
            // data. Example: first level not complete and no mini quest complete gives lock
            // section shown, tab bar and list gone, info panel shown, badges and "How this works"
            // gone.
            unlockMiniQuestViewsContainer.AsNative().Visibility = NeedsToCompleteSelfAwareness ? ViewStates.Visible : ViewStates.Gone;
            modeTabBar.AsNative().Visibility = NeedsToCompleteSelfAwareness ? ViewStates.Gone : ViewStates.Visible;
            questViewsContainer.Visibility = NeedsToCompleteSelfAwareness ? ViewStates.Gone : ViewStates.Visible;
            badgesCollectionView.AsNative().Visibility = ShouldShowBadges ? ViewStates.Visible : ViewStates.Gone;
            panel.AsNative().Visibility = ShouldShowBadges ? ViewStates.Gone : ViewStates.Visible;
            howThisWorks.AsNative().Visibility = ShouldShowBadges ? ViewStates.Visible : ViewStates.Gone;
        }

        #endregion

        /// <summary>
        /// Filled by SwitchToMode and read by LayoutSkillQuestsViews; at most one view per
        /// category.
        /// </summary>
        List<XContainerView> views = new List<XContainerView>();

        public override void OnAfterViewLoadedNative()
        {
            base.OnAfterViewLoadedNative();

            // Runs after the native views exist, because LayoutSkillQuestsViews writes into
            // questViewsContainer.
            SwitchToMode(MiniQuestsMode.All);
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            AnalyticsHelper.LogScreenView("Mini quests");
            // Sends an analytics event with the operating system name and the analytics distinct
            // ID.
            Mixpanel.Instance.Track("Mini Quest Screen Viewed", new { operatingSystem = App.Instance.OperatingSystemName, userId = Mixpanel.Instance.DistinctId });
        }

        void TabBarValueChanged(object sender, TabBarItemSelectedEventArgs e)
        {
            // The tapped index becomes the mode directly; the indicator has already moved, so it
            // is not moved again.
            SwitchToMode((MiniQuestsMode)e.Index, moveBarIndicator: false);
        }

        /// <summary>
        /// Sets the mode of <see cref="MiniQuestController"/>
        /// </summary>
        /// <param name="mode">Mode.</param>
        public void SwitchToMode(MiniQuestsMode mode, bool moveBarIndicator = false)
        {
            // The tab bar position changes only when moveBarIndicator is set, after the mode's
            // value is compared with the item count.
            if (moveBarIndicator && (int)mode <= modeTabBar.Items.Count())
                modeTabBar.SelectedItemPosition = (int)mode;
            views.Clear();
            var currentCategoryIndex = 0;
            var userCategories = AppData.MiniQuestCategories;
            foreach (var category in userCategories)
            {
                MiniQuestsExpandableView categoryView = null;

                switch (mode)
                {
                    case MiniQuestsMode.InProgress:
                        // In Progress keeps quests that have no user record or whose status is not
                        // Complete. Example: A Complete, B InProgress, C with no record keeps B
                        // and C.
                        var incompleteMiniQuests = (from q in category.Quests where !(App.UserData.Quests.FirstOrDefault(l => l.ID.ToString() == q.ID) is UserQuest userQuest && userQuest.Status == Status.Complete) select q).ToList();
                        if (incompleteMiniQuests != null && incompleteMiniQuests.Count > 0)
                        {
                            // The filtered array is set on a clone rather than on the AppData
                            // category, so later modes still filter from the full quest list.
                            var newCategory = category.Clone();
                            newCategory.Quests = incompleteMiniQuests.ToArray();

                            categoryView = new MiniQuestsExpandableView(newCategory);
                        }
                        break;
                    case MiniQuestsMode.All:
                        // All drops only Locked quests. Example: A Complete, B Locked, C with no
                        // record keeps A and C.
                        var notLockedMiniQuests = (from q in category.Quests where !(App.UserData.Quests.FirstOrDefault(l => l.ID.ToString() == q.ID) is UserQuest userQuest && userQuest.Status == Status.Locked) select q).ToList();
                        if (notLockedMiniQuests != null && notLockedMiniQuests.Count > 0)
                        {
                            var newCategory = category.Clone();
                            newCategory.Quests = notLockedMiniQuests.ToArray();

                            categoryView = new MiniQuestsExpandableView(newCategory);
                        }
                        break;
                }

                // A category whose filtered list is empty adds no view, so an empty views list
                // means no quest matched in any category.
                if (categoryView != null)
                    views.Add(categoryView);

                // Set inside the loop, so with no categories currentMode keeps its previous value
                // and the texts below follow that value.
                currentMode = mode;
                currentCategoryIndex++;
            }

            switch (currentMode)
            {
                case MiniQuestsMode.InProgress:
                    noContentView.titleLabel.Text = "Start a mini quest!";
                    noContentView.subtitleLabel.Text = "You don't have any mini quests in progress.";
                    break;
                case MiniQuestsMode.All:
                    noContentView.titleLabel.Text = "All your levels have already been completed or are coming up";
                    noContentView.subtitleLabel.Text = "You can earn additional points by re-attempting already completed levels when you improve your results.";
                    break;
            }
            // The no-content view is hidden whenever at least one category view was built.
            noContentView.IsHidden = views.Count != 0;
            LayoutSkillQuestsViews();
        }

        async void LevelSelected(LevelSelectedEventArgs args)
        {
            // Handles the event only while the tab bar's selected index is 2.
            if (TabBarController?.SelectedIndex != 2)
                return;
                
            var cts = new System.Threading.CancellationTokenSource();

            // Looks up the level's quest among all mini quests by QuestID; miniquest stays null if
            // none matches.
            var userQuests = AppData.MiniQuestCategories.SelectMany(m => m.Quests).ToList();
            var miniquest = userQuests.FirstOrDefault(q => q.ID == args.Level.QuestID);

            var userLevel = App.UserData.QuestLevels.FirstOrDefault(l => l.ID.ToString() == args.Level.ID);

            // A locked level opens the purchase screen. After a successful purchase, LevelSelected
            // is raised again after 0.3 seconds so this handler runs again with the updated
            // status.
            if (userLevel.Status == Status.Locked)
            {
                var purchaseController = new IAPController(miniquest, args.Level, true);
                this.Log.Debug("Setting the purchaseController.PurchaseSuccessful action to our Reload method");
                purchaseController.PurchaseSuccessful = () =>
                {
                    Async.DoAfter(0.3, () => FlowManager.Shared.LevelSelected(args.Level));
                };

                PresentController(new NavigationController(purchaseController), true);
            }
            else
            {
                // An unlocked level first sends an update for its first step and awaits the
                // response. On error it shows a message and stops; otherwise it hides the progress
                // and opens the flow with notification on.
                ShowProgress(Strings.ProgressTitle);

                var step = args.Level.Steps.First();

                var response = await AppData.UpdateStep(step.ID, null, cts.Token);

                if (response.Error != null)
                {
                    ShowError("An error has occured, could not start the level. Please try again.");
                    return;
                }
                this.HideAlert();

                PresentFlowController(miniquest, args.Level, null, true);
            }
        }

        void StepSelected(StepSelectedEventArgs args)
        {
            if (TabBarController?.SelectedIndex != 2)
                return;
            
            var step = args.Step;
            var userStep = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == step.ID);

            // Locked and NotStarted steps are ignored. InProgress passes a null step to the flow
            // controller, and any other status passes the selected step.
            switch (userStep.Status)
            {
                case Status.Locked:
                case Status.NotStarted:
                    return;
                case Status.InProgress:
                    step = null;
                    break;
            }

            // Single needs exactly one mini quest that owns the step's level; zero or several
            // matches throw.
            var miniquest = AppData.MiniQuestCategories.SelectMany(m => m.Quests).ToList()
                .Single(q => q.Levels.FirstOrDefault(l => l.ID == args.Step.QuestLevelID) != null);
            var level = miniquest.Levels.FirstOrDefault(l => l.ID == args.Step.QuestLevelID);

            PresentFlowController(miniquest, level, step, false);
        }

        void PresentFlowController(Quest quest, Level level, Step step, bool shouldNotify)
        {
            // The flow controller is wrapped in its own navigation controller and presented
            // without animation.
            var viewController = new NavigationController(new SkillsQuestFlowController(quest, level, step));
            PresentController(viewController, false);

            if (shouldNotify)
            {
                // After 0.6 seconds it raises StepStateChanged for the level's first step, which
                // reaches StepUpdated here and refreshes the list, visibility and badges.
                Async.DoAfter(0.6f, () => FlowManager.Shared.StepStateChanged(level.Steps.First()));
            }
        }

        void StepUpdated(StepSelectedEventArgs args)
        {
            SwitchToMode(currentMode);
            UpdateViewsVisibility();
            // The binder gets a new copy of the user's badges before the reload, so the collection
            // view shows badges earned since the last update.
            badgesBinder.userBadges = App.UserData.Badges.ToList();
            badgesCollectionView.Reload();
        }

        void TellMeMoreActioned(object sender, EventArgs e)
        {

            // TellMeMoreActioned and HowThisWorksActioned open the same page ID; when that page is
            // absent from AppData.Pages, nothing happens.
            var page = AppData.Pages.FirstOrDefault(p => p.Id == "103");

            if (page != null)
            {
                var pageController = new PageDetailController(page, true);
                var navigationController = new NavigationController(pageController);
                NavigationController.PresentController(navigationController, true);
            }
        }

        void HowThisWorksActioned(object sender, EventArgs e)
        {
            var page = AppData.Pages.FirstOrDefault(p => p.Id == "103");

            if (page != null)
            {
                var pageController = new PageDetailController(page, true);
                var navigationController = new NavigationController(pageController);
                NavigationController.PresentController(navigationController, true);
            }
        }

        void ReloadUI()
        {
            // Rebuilds only the quest list; visibility and badges are refreshed only in
            // StepUpdated.
            SwitchToMode(currentMode);
        }

    }
}
