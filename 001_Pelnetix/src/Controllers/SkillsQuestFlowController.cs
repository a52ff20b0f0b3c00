/*
 * Shows one quest level as a rounded white sheet that slides up over a theme-coloured background.
 * The sheet holds a header (level number, title, points, progress bar, an intro shown on request)
 * and a vertical stack of up to four step rows built from level.Steps by position.
 * OnViewLoadedShared creates the header widgets and step rows and registers handlers on the
 * FlowManager listener lists. OnViewLoadedNative then wraps them in an Android scroll view and
 * constraint layout, and it reads containerView and expandableViews, so it relies on the shared
 * setup having filled them. Step changes arrive through those listeners, are saved through
 * AppData, and are shown in the rows, the header and analytics events; they may push child
 * controllers or present a completion screen.
 */
using System;
using System.Linq;
using System.Threading;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using Android.Widget;
using Android.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;
using Pelnetix.Views;
using System.Collections.Generic;
using ProgressBar = Pelnetix.Views.ProgressBar;

namespace Pelnetix.Controllers
{
    /// <summary>
    /// Each FlowManager handler below looks up its target row in expandableViews by step type or
    /// view class. The list order therefore stands in for step order.
    /// </summary>
    public class SkillsQuestFlowController : ViewController
    {
        /// <summary>
        /// Rows are added in level.Steps index order (learning, testing, mission, reflections), so
        /// a row's list position equals its step index. ExpandableStateChanged relies on this:
        /// position + 1 is the next step.
        /// </summary>
        List<ExpandableStepView> expandableViews = new List<ExpandableStepView>();
        
        ConstraintLayout layout;
        LinearLayout stepViewsContainer;
        NestedScrollView scrollView;

        /// <summary>
        /// Set once by the constructor and read by every handler for its ID, title, points and
        /// Steps by fixed index (0 to 3).
        /// </summary>
        Level level;
        Quest quest;
        /// <summary>
        /// Set by the constructor or by ManuallyExpandView. When not null,
        /// ConfigureInitialExpandableStates collapses in-progress rows and opens this step's row.
        /// </summary>
        Step stepToExpand;

        /// <summary>
        /// The white sheet that holds the scroll view. Its Y offset and rounded outline are set in
        /// the native setup, and Dismiss animates it away.
        /// </summary>
        IContainerView containerView;
        /// <summary>
        /// Taken from the quest in the constructor. It is reused for the navigation bar, the
        /// background and every child controller pushed from here.
        /// </summary>
        Colour themeColour;
        
        ILabel levelLabel;
        ILabel titleLabel;
        ILabel pointsLabel;
        /// <summary>
        /// Redrawn at the end of ExpandableStateChanged, so its fill follows the saved points after
        /// each step change.
        /// </summary>
        ProgressBar progressBar;
        IContainerView separatorLine;
        /// <summary>
        /// Hidden for good once tapped. Its slot is then filled by levelDescription, which is
        /// anchored to the same spot.
        /// </summary>
        BigButton showDetailsButton;
        ILabel levelDescription;

        /// <summary>
        /// Replaced with a new source at the start of each delete and each step completion. Every
        /// request in that flow takes its token from this source.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;
        
        
        /// <summary>
        /// Recomputed on every read by matching level.ID against the string form of each user level
        /// record's ID. It expects a record for this level to exist in App.UserData.QuestLevels.
        /// </summary>
        int userPoints => App.UserData.QuestLevels.FirstOrDefault(l => level.ID == l.ID.ToString()).Points;

        /// <summary>
        /// The navigation bar takes the quest's theme colour, so it matches the background set in
        /// OnViewLoadedShared.
        /// </summary>
        public override Colour NavigationBarBackgroundColour => themeColour;

        
        /// <summary>
        /// A null step means no row is forced open on entry, and TrackMixpanel then treats the
        /// level's first step as the one started.
        /// </summary>
        public SkillsQuestFlowController(Quest quest, Level level, Step step = null)
        {
            // Setting Title here, before any view is loaded, makes it available to the screen name
            // built in OnViewAppearedShared.
            Title = quest.Title;
            this.level = level;
            this.quest = quest;
            this.stepToExpand = step;
            themeColour = quest.ThemeColour();
        }

        /// <summary>
        /// The order matters. SetupViewsNative creates the scroll view and row container.
        /// AddSubviewsNative puts them and the header into a new constraint layout with a generated
        /// ID. ConfigureConstraintsNative can only link views that already sit inside that layout.
        /// </summary>
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
            SetupViewsNative();
            AddSubviewsNative();
            ConfigureConstraintsNative();
        }

        /// <summary>
        /// Builds the analytics screen name from the quest's one-based position in AppData.Quests
        /// and the level number. For example, the quest at index 0, level 2, title "Focus" gives
        /// "Q1L2: Focus". A quest missing from the list gets IndexOf -1, which gives "Q0".
        /// </summary>
        public override void OnViewAppearedShared (bool animated)
        {
            base.OnViewAppearedShared (animated);
            var questNumber = AppData.Quests.ToList().IndexOf(quest) + 1;
            var currentLevel = level.Number;
            var screenName = $"Q{questNumber}L{currentLevel}: {Title}";
            AnalyticsHelper.LogScreenView(screenName);
        }

        /// <summary>
        /// Runs the shared half of view loading: it builds the header widgets, subscribes to
        /// app-wide events, creates one row per step and applies the saved step states.
        /// </summary>
        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            // The view starts transparent. AddSubviewsNative fades it to alpha 1 while the sheet
            // slides up, and Dismiss reverses both.
            View.Alpha = 0;
            View.BackgroundColour = themeColour;
            
            containerView = CreateView<IContainerView>(view => { ((IView)view).BackgroundColour = Colour.White; });

            // A one-pixel-tall grey rule (its height is set in ConfigureConstraintsNative) between
            // the header and the step rows.
            separatorLine = CreateView<IContainerView>(
                view => { ((IView)view).BackgroundColour = BrandColour.GreyBorder; });

            levelLabel = CreateView<ILabel>(label =>
            {
                label.Text = $"LEVEL {level.Number}";
                label.Font = BrandFont.MuliSemiBold(size: 12);
                label.TextColour = BrandColour.Stone2;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0; //little fix for android so the labels can become flexible
            });
            
            // Holds the level intro. It stays hidden until the "Show details" button calls
            // ShowDescriptionNative, which also reattaches the separator below it.
            levelDescription = CreateView<ILabel>(label =>
            {
                label.Text = level.Intro;
                label.Font = BrandFont.MuliRegular(size: 12);
                label.TextColour = BrandColour.Stone2;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                label.IsHidden = true;
            });

            titleLabel = CreateView<ILabel>(label =>
            {
                label.Text = level.Title;
                label.Font = BrandFont.MuliExtraBold(size: 21);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
            });
            
            // Shows the user's points against the level total. ExpandableStateChanged rewrites the
            // same string after each step change.
            pointsLabel = CreateView<ILabel>(label =>
            {
                label.Font = BrandFont.MuliSemiBold(size: 20);
                label.TextColour = BrandColour.Stone1;
                label.VerticalGravity = VerticalGravity.Center;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.MaximumLines = 0;
                
                label.SetPointsAttributedString(userPoints, level.Points, BrandColour.Stone1);
            });
            
            
            
            // Tints the filled and empty parts of the bar, then sets its starting fill.
            progressBar = CreateView<ProgressBar>(bar =>
            {
                bar.BarBackgroundColour = BrandColour.Blue2;
                bar.BackgroundColour = BrandColour.Sky5;
                // The cast to float avoids integer division. For example, 30 of 120 points gives
                // 0.25, whereas 30 / 120 in integers would be 0. A level worth 0 points shows an
                // empty bar instead of dividing by zero.
                bar.Progress = level.Points == 0 ? 0 : (float) userPoints / level.Points;
            });

            // Styled as a borderless text button with a leading plus icon.
            showDetailsButton = CreateView<BigButton>(button =>
            {
                button.TextNormal = "Show details";
                button.Style = ButtonStyle.NoFillNoBorderWithIcon;
                button.Icon = Icon.Image("plus-circle-outline", 24, BrandColour.Stone3);
                button.HighlightedTextColour = BrandColour.Stone1;
                button.TextColour = BrandColour.Stone3;
                
                // The only action is to reveal the intro. Nothing in this class hides it again or
                // brings the button back.
                button.Actioned += (s, e) =>
                {
                    ShowDescriptionNative();
                };
            });
            
            // Back button
            ConfigureNavigationBar();

            
            //App level listeners
            FlowManager.NoteChangedListeners.Add(UpdateNote);
            // Together with the note listener registered just above, these four subscriptions are
            // matched one for one by the removals in OnViewDisappearedShared. Adding a new
            // listener here needs a matching removal there.
            FlowManager.ActionChangedListeners.Add(MissionActionChanged);
            FlowManager.ExpandableStateChangedListeners.Add(ExpandableStateChanged);
            FlowManager.UserDataUpdatedListeners.Add(UserDataUpdated);
            
            
            // Rows are created by index: 0 is learning, 1 is testing, 2 is mission and 3 is
            // reflections. A level with fewer steps gets only the leading rows, and steps past the
            // fourth get no row.
            if (level.Steps.Count() > 0)
            {
                // Tapping an article in the learning row opens that article's module through
                // LearningArticleActioned.
                var learningView = new LearningStepView(level.Steps[0]);
                learningView.ArticleActioned = evt => LearningArticleActioned(evt.Module);
                expandableViews.Add(learningView);
            }
            if (level.Steps.Count() > 1)
            {
                // Its results callback pushes the results screen with the answers the row already
                // holds.
                var testView = new TestingStepView(level.Steps[1]);
                testView.SeeResultsActioned = () => SeeTestingResultsActioned();
                expandableViews.Add(testView);
            }
            if (level.Steps.Count() > 2)
            {
                
                //Special case for mission step on Self Awareness
                if (level.QuestID.Equals("1") && level.ID.Equals("1"))
                {
                    // Quest "1", level "1" (compared as strings) gets the survey-based mission row
                    // with three callbacks, instead of the notes-based row used by every other
                    // level.
                    var missionView = new SelfAwarenessMissionStepView(level.Steps[2]);
                    missionView.SurveyActioned = () => MissionSurveyActioned();
                    missionView.EnterResultsActioned = () => MissionEnterResultsActioned();
                    missionView.AlreadyDoneActioned = () => AlreadyDoneActioned();
                    expandableViews.Add(missionView);
                }
                else
                {
                    // The standard mission row. Its notes event carries the module in
                    // ArticleActionedEventArgs.
                    var missionView = new MissionStepView(level.Steps[2]);
                    // Opens the note screen for the tapped module, using this row's step and the
                    // theme colour.
                    missionView.MyNotesActioned += (sender, e) => {
                        var args = (ArticleActionedEventArgs)e;
                        var controller = new ActionViewNoteController(missionView.Step, args.Module, themeColour);
                        NavigationController.PushController(controller, true);
                    };
                    expandableViews.Add(missionView);
                }
            }

            if (level.Steps.Count() > 3)
            {
                var reflectionsView = new ReflectionsStepView(level.Steps[3]);
                expandableViews.Add(reflectionsView);
            }
            
            // Every row reports tap-to-expand to the same handler, which decides whether the tap
            // changes anything.
            foreach (var view in expandableViews)
            {
                view.ExpandActioned += ManuallyExpandView;
            }
            // Analytics runs before the states are applied. Passing the possibly null stepToExpand
            // lets TrackMixpanel fall back to the first step.
            TrackMixpanel(stepToExpand);
            // true asks ConfigureInitialExpandableStates to scroll to the forced-open row after
            // 0.3 s.
            ConfigureInitialExpandableStates(true);
        }

        /// <summary>
        /// Replaces the default back arrow with a white-tinted arrow wired to CloseButtonTapped, so
        /// leaving always runs the slide-down animation in Dismiss.
        /// </summary>
        private void ConfigureNavigationBar()
        {
            NavigationItem.LeftBarButtonItem = new XBarButtonItem();
            NavigationItem.LeftBarButtonItem.Image = Image.FromBundle("icon_arrow_left").TintedImage(Colour.White);;
            NavigationItem.LeftBarButtonItem.Actioned += CloseButtonTapped;
        }

        /// <summary>
        /// Handlers are removed only when the navigation stack holds a single controller. When a
        /// child screen has been pushed over this one, the count is higher and the listeners stay,
        /// so events raised from the child still update these rows.
        /// </summary>
        public override void OnViewDisappearedShared(bool animated)
        {
            base.OnViewDisappearedShared(animated);
            if (NavigationController.Controllers.Count() == 1)
            {
                // Remove listeners
                FlowManager.ExpandableStateChangedListeners.Remove(ExpandableStateChanged);
                FlowManager.ActionChangedListeners.Remove(MissionActionChanged);
                FlowManager.NoteChangedListeners.Remove(UpdateNote);
                FlowManager.UserDataUpdatedListeners.Remove(UserDataUpdated);
                // Each row drops its own event subscriptions too, mirroring the FlowManager
                // removals above.
                foreach (var view in expandableViews)
                    view.UnsubscribeHandlers();
            }
        }

        

        /// <summary>
        /// Always sends a step-started event. If the step is the level's first step (matched by
        /// Number), it also sends learning-started and level-started. If, in addition, the level is
        /// the quest's first level, it sends quest-started. For example, opening level 1 with no
        /// step given sends four events.
        /// </summary>
        private void TrackMixpanel(Step step)
        {
            // A null step means the screen opened without a target, which is treated as starting
            // at the first step.
            if (step == null)
                step = level.Steps.First();

            Mixpanel.Instance.Track(
                "Quest Level Step Started",
                new
                {
                    Platform = App.Instance.OperatingSystemName,
                    DistinctId = Mixpanel.Instance.DistinctId,
                    QuestID = quest.ID,
                    QuestName = quest.Title,
                    LevelID = level.ID,
                    LevelName = level.Title,
                    StepType = step.Type,
                    StepName = step.Title
                });

            // Steps are compared by Number, not by reference, so any Step object with the first
            // step's number counts as a level start.
            if (step.Number == level.Steps[0].Number)
            {
                Mixpanel.Instance.Track(
                    "Quest Level Learning Started",
                    new
                    {
                        Platform = App.Instance.OperatingSystemName,
                        DistinctId = Mixpanel.Instance.DistinctId,
                        QuestID = quest.ID,
                        QuestName = quest.Title,
                        LevelID = level.ID,
                        LevelName = level.Title,
                        StepType = step.Type,
                        StepName = step.Title,
                        StepID = step.ID
                    });

                Mixpanel.Instance.Track(
                    "Quest Level Started",
                    new
                    {
                        Platform = App.Instance.OperatingSystemName,
                        DistinctId = Mixpanel.Instance.DistinctId,
                        QuestID = quest.ID,
                        QuestName = quest.Title,
                        LevelID = level.ID,
                        LevelName = level.Title,
                    });

                // Levels are compared by Number against the first entry of quest.Levels, so list
                // order defines which level starts the quest.
                if (level.Number == quest.Levels.First().Number)
                {
                    Mixpanel.Instance.Track(
                        "Quest Started",
                        new
                        {
                            Platform = App.Instance.OperatingSystemName,
                            DistinctId = Mixpanel.Instance.DistinctId,
                            QuestID = quest.ID,
                            QuestName = quest.Title,
                        });
                }
            }
        }
        
        /// <summary>
        /// Handles mission action events from FlowManager. Log opens the logging screen. Logged
        /// passes the new reflections to the mission row and sends an analytics event. Delete asks
        /// for confirmation. Deleted removes the module from the mission row.
        /// </summary>
        private async void MissionActionChanged(ActionSelectedEventArgs args)
        {
            switch (args.Type)
            {
                case ActionSelectedEventArgs.ActionSelectionType.Log:
                    // The step is chosen by matching the module's QuestStepID against this level's
                    // step IDs.
                    var controller = new LogActionController(level.Steps.FirstOrDefault(s => s.ID == args.Module.QuestStepID), args.Module, themeColour);
                    NavigationController?.PushController(controller, true);
                    break;
                
                case ActionSelectedEventArgs.ActionSelectionType.Logged:
                    // Collects every saved user action whose ParentId equals the string form of
                    // one of the module's reflection IDs, meaning the answers just logged for that
                    // module.
                    var reflectionView = expandableViews.FirstOrDefault(v => v.StepType == StepType.Mission);
                    var newReflections = App.UserData.UserActions.Where(r => args.Module.Reflections.Any(re => re.Id.ToString() == r.ParentId)).ToList();
                    (reflectionView as MissionStepView).ActionLogged(newReflections);
                    Mixpanel.Instance.Track(
                        "Quest Level Mission Results Sent",
                        new {
                            Platform = App.Instance.OperatingSystemName,
                            DistinctId = Mixpanel.Instance.DistinctId,
                            QuestID = quest.ID,
                            QuestName = quest.Title,
                            LevelID = level.ID,
                            LevelName = level.Title,
                            StepType = reflectionView.Step.ID,
                            StepName = reflectionView.Step.Title,
                            StepID = reflectionView.Step.ID
                        });
                    break;
                    
                // Only opens a confirmation here. The actual removal happens in DeleteAction, and
                // the row is updated later when the Deleted event comes back.
                case ActionSelectedEventArgs.ActionSelectionType.Delete:
                    var alert = new Alert();
                    alert.Title = "Are you sure of deleting this Action?";
                    alert.Mode = AlertMode.Stacked;
                    alert.Cancellable = true;
                    // Both choices are listed as secondary buttons with the Important type. "Yes"
                    // starts the delete, and "Cancel" just closes the alert.
                    alert.SecondaryButtons = new Alert.Button[]
                    {
                        new Alert.Button()
                        {
                            Label = "Yes",
                            Handler = () => DeleteAction(args.Module),
                            Type = Alert.ButtonType.Important
                        },
                        new Alert.Button()
                        {
                            Label = "Cancel",
                            Handler = () => this.HideAlert(),
                            Type = Alert.ButtonType.Important
                        }
                    };
                    alert.Open(this);
                    break;
                
                // Reached after a successful DeleteAction, which announces the deletion through
                // FlowManager with this same Deleted type.
                case ActionSelectedEventArgs.ActionSelectionType.Deleted:
                    
                    var view = expandableViews.FirstOrDefault(v => v.StepType == StepType.Mission);
                    (view as MissionStepView).ActionDeleted(args.Module);
                    break;
            }
        }

        /// <summary>
        /// Forwards note edits made on other screens to the mission row, found by step type.
        /// </summary>
        void UpdateNote(ActionNoteEventArgs args)
        {
            var view = expandableViews.FirstOrDefault(v => v.StepType == StepType.Mission);
            (view as MissionStepView).UpdateNote(args);
        }
        
        /// <summary>
        /// The pattern match makes this do nothing on levels without the self-awareness mission
        /// row. When that row exists, it refreshes the enter-results state from the updated user
        /// data.
        /// </summary>
        void UserDataUpdated()
        {
            var view = expandableViews.FirstOrDefault(v => v is SelfAwarenessMissionStepView);
            if (view is SelfAwarenessMissionStepView missionView) missionView.UpdateEnterResultsState();
        }

        /// <summary>
        /// Gathers the IDs of the user actions that answer any of the module's reflections,
        /// matching ParentId against each reflection ID as a string, and deletes them in one
        /// request. On error it returns without any message or broadcast. On success it announces
        /// Deleted, which MissionActionChanged uses to update the row.
        /// </summary>
        private async void DeleteAction(Module module)
        {
            this.cancellationTokenSource = new CancellationTokenSource();

            // Reflection IDs are turned into strings because UserActions store ParentId as a
            // string.
            var parentIds = module.Reflections.Select(r => r.Id.ToString()).ToList();
            var actions =
                App.UserData.UserActions
                    .Where(a => parentIds.Any(i => i == a.ParentId)).Select(a => a.ID).ToArray();
            var result = await AppData.DeleteActionReflection(actions, this.cancellationTokenSource.Token);
            if (result.Error != null)
            {
                return;
            }

            FlowManager.Shared.UpdateAction(module, ActionSelectedEventArgs.ActionSelectionType.Deleted);
        }

        
        /// <summary>
        /// Opens the learning screen for step 0, starting at the article the user picked.
        /// </summary>
        private void LearningArticleActioned(Module module)
        {
            var controller = new SkillsQuestLearningStepController(this.level.Steps[0], themeColour, module);
            NavigationController.PushController(controller, true);
        }

        /// <summary>
        /// Pushes the results screen for the testing row, passing the answers that row stores. The
        /// loop can only match the single testing row that OnViewLoadedShared builds.
        /// </summary>
        private void SeeTestingResultsActioned()
        {
            foreach (var view in expandableViews)
            {
                if (view is TestingStepView)
                {
                    var questions = (view as TestingStepView).AnsweredQuestions;
                    var controller = new SkillsQuestTestingStepController(level, level.Steps[1], themeColour, questions);
                    NavigationController?.PushController(controller, true);
                }
            }
        }

        /// <summary>
        /// Runs after the survey reports integrated results. It shows progress, reloads user data
        /// from the app, refreshes the enter-results state, closes the progress alert, and goes
        /// straight on to the strengths review.
        /// </summary>
        private async void SurveyComplete()
        {
            ShowProgress("Getting results...");
            // Awaited before reading the row state, so UpdateEnterResultsState sees the freshly
            // loaded data.
            await App.Instance.UpdateUserData();
            
            var view = expandableViews.FirstOrDefault(v => v is SelfAwarenessMissionStepView);
            if (view is SelfAwarenessMissionStepView missionView) missionView.UpdateEnterResultsState();

            this.HideAlert();

            MissionEnterResultsActioned();
        }

        /// <summary>
        /// Sends a mission-step-started event for step 2, then pushes the strengths review built
        /// from the IDs of all of the user's current strengths.
        /// </summary>
        private void MissionEnterResultsActioned()
        {
            Mixpanel.Instance.Track(
                "Quest Level Mission Step Started",
                new
                {
                    Platform = App.Instance.OperatingSystemName,
                    DistinctId = Mixpanel.Instance.DistinctId,
                    QuestID = quest.ID,
                    QuestName = quest.Title,
                    LevelID = level.ID,
                    LevelName = level.Title,
                    StepType = level.Steps[2].ID,
                    StepName = level.Steps[2].Title,
                    StepID = level.Steps[2].ID,
                });

            // The list holds every strength ID from App.UserData.Strengths, in their stored order.
            var controller = new SelfAwarenessStrengthsReviewController(App.UserData.Strengths.Select(s => s.ID).ToList(), false, level.Steps[2], themeColour);
            NavigationController.PushController(controller, true);
        }

        /// <summary>
        /// For users who say they already did the survey, this opens the strengths screen for step
        /// 2 directly.
        /// </summary>
        private void AlreadyDoneActioned()
        {
            var controller = new SelfAwarenessStrengthsController(level.Steps[2], themeColour);
            NavigationController.PushController(controller, true);
        }

        /// <summary>
        /// Users with a subscription, an enabled partner, or a purchased survey unlock go straight
        /// to the survey. Everyone else first sees the intro screen, presented modally inside its
        /// own navigation controller.
        /// </summary>
        private void MissionSurveyActioned()
        {
            // Skip displaying the survey introduction when we already know that the user will be able
            // to access (follow on) surveys
            if (App.UserData.Subscriber || App.UserData.Partner.Enabled || App.UserData.PurchasedSurveyUnlock)
            {
                SkipDirectlyToSurvey();
                return;
            }

            // The intro's callback dismisses the intro and then opens the survey 0.5 s later.
            var controller = new SurveyIntroController(quest, level, (controller) =>
            {
                controller.DismissController(true, () => 
                {
                    // Just wait a little bit to give time to the dismissal animation to complete
                    Async.DoAfter(0.5, SkipDirectlyToSurvey);
                });
            });
            
            // Wrapped in a new NavigationController so the intro has its own bar while presented
            // over this screen.
            PresentController(new NavigationController(controller), true);
        }

        /// <summary>
        /// Opens the survey web view and sends the mission-started event right away, without
        /// waiting for the survey. The callback runs SurveyComplete only when it reports
        /// isIntegrated as true.
        /// </summary>
        private void SkipDirectlyToSurvey()
        {
            // Directly display the survey
            this.OpenVIASurveyWebViewController(isIntegrated => { if (isIntegrated) this.SurveyComplete(); });
                
            Mixpanel.Instance.Track(
                "Quest Level Mission Started",
                new
                {
                    Platform = App.Instance.OperatingSystemName,
                    DistinctId = Mixpanel.Instance.DistinctId,
                    QuestID = quest.ID,
                    QuestName = quest.Title,
                    LevelID = level.ID,
                    LevelName = level.Title,
                    StepID = level.Steps[2].ID,
                });
        }

        /// <summary>
        /// Sets every row's state from its saved step status. Mission rows found in progress play
        /// their score animation after 0.1 s. If a step is targeted, every in-progress row is
        /// collapsed and the target row opens: expanded with an animated score if already complete,
        /// otherwise in progress. The scroll is optional.
        /// </summary>
        private void ConfigureInitialExpandableStates(bool scrollToView)
        {
            foreach (var stepView in expandableViews)
            {
                // Expects each row's step ID to have a matching entry in App.UserData.QuestSteps.
                var stepStatus = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == stepView.Step.ID).Status;

                // A direct cast, so Status and ExpandableStepState must keep the same numeric
                // values for shared states.
                stepView.ViewState = (ExpandableStepState)stepStatus;

                if (stepView is MissionStepView && stepView.ViewState == ExpandableStepState.InProgress)
                {
                    // The short delay lets the new state's layout settle before the score
                    // animates.
                    Async.DoAfter(0.1, () => (stepView as MissionStepView).AnimateScore());
                }
            }

            // Tapping on the step when it is InProgress shows the mini flow
            if (stepToExpand != null)
            {
                // Collapsing first guarantees the target is the only row left open in progress.
                foreach (var v in expandableViews)
                {
                    if (v.ViewState == ExpandableStepState.InProgress)
                        v.ViewState = ExpandableStepState.InProgressCollapsed;
                }

                // Expects stepToExpand to be the step of one of this level's rows.
                var view = expandableViews.FirstOrDefault(v => v.Step.ID == stepToExpand.ID);
                
                // Re-reads the saved status, not the row state, because the loop above may have
                // just collapsed this row.
                var stepIsChecked = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == view.Step.ID).Status ==
                    Status.Complete;

                if (stepIsChecked)
                {
                    view.ViewState = ExpandableStepState.CompleteExpanded;
                    Async.DoAfter(0.1, () => view.AnimateCompletionScore(true));
                }
                else
                {
                    view.ViewState = ExpandableStepState.InProgress;    
                }

                // ManuallyExpandView passes false, so a tap on a row does not scroll the sheet.
                if (scrollToView)
                    Async.DoAfter(0.3, () => ScrollToView(view));
            }
        }
        
        /// <summary>
        /// Central handler for a row changing state. It updates the row, then acts on the new
        /// state. InProgress sends a per-type analytics event and, for test, mission and
        /// reflection, opens or prepares that step. CompleteExpanded saves the step, readies the
        /// next one, or ends the level. Complete on reflections closes the screen. Finally it
        /// redraws the header points and progress.
        /// </summary>
        private async void ExpandableStateChanged(SkillsQuestFlowChangedEventArgs args)
        {
            // Picks the first row with the event's step type. Each type appears once per level
            // here.
            var viewToBeUpdated = expandableViews.Where(v => v.StepType == args.StepType).FirstOrDefault();
            viewToBeUpdated.ViewState = args.State;
            // Clears any completion overlay before the new state is handled, so an earlier score
            // display does not stay on screen.
            viewToBeUpdated.HideCompletionViews();
            
            if (args.State == ExpandableStepState.InProgress)
            {
                // Expanded but not marked as completed
                if (args.StepType == StepType.Learning)
                {
                    Mixpanel.Instance.Track(
                        "Quest Level Learning Started",
                        new
                        {
                            Platform = App.Instance.OperatingSystemName,
                            DistinctId = Mixpanel.Instance.DistinctId,
                            QuestID = quest.ID,
                            QuestName = quest.Title,
                            LevelID = level.ID,
                            LevelName = level.Title,
                            StepType = viewToBeUpdated.Step.Type,
                            StepName = viewToBeUpdated.Step.Title,
                            StepID = viewToBeUpdated.Step.ID,
                        });
                }
                else if (args.StepType == StepType.Test)
                {
                    // Create testing controller
                    Mixpanel.Instance.Track(
                        "Quest Level Test Started",
                        new
                        {
                            Platform = App.Instance.OperatingSystemName,
                            DistinctId = Mixpanel.Instance.DistinctId,
                            QuestID = quest.ID,
                            QuestName = quest.Title,
                            LevelID = level.ID,
                            LevelName = level.Title,
                            StepType = viewToBeUpdated.Step.Type,
                            StepName = viewToBeUpdated.Step.Title,
                            StepID = viewToBeUpdated.Step.ID,
                        });
                    // Builds the test screen fresh, without earlier answers, unlike
                    // SeeTestingResultsActioned, which passes the stored ones.
                    var controller = new SkillsQuestTestingStepController(level, level.Steps[1], themeColour);
                    // On completion it reports the score fraction, then stores the answers and the
                    // earned points on the testing row. For example, a 50-point step with 3 of 4
                    // correct gives 50 × 0.75 = 37.5, which the int cast truncates to 37.
                    controller.QuestionsAnswered += (s, e) => 
                    {
                        Mixpanel.Instance.Track(
                            "Quest Level Test Completed",
                            new
                            {
                                Platform = App.Instance.OperatingSystemName,
                                DistinctId = Mixpanel.Instance.DistinctId,
                                QuestID = quest.ID,
                                QuestName = quest.Title,
                                LevelID = level.ID,
                                LevelName = level.Title,
                                StepType = viewToBeUpdated.Step.Type,
                                StepName = viewToBeUpdated.Step.Title,
                                StepID = viewToBeUpdated.Step.ID,
                                Score = ((float)e.CorrectAnswersCount / e.AnsweredQuestions.Count)
                            });

                        (viewToBeUpdated as TestingStepView).AnsweredQuestions = e.AnsweredQuestions;
                        (viewToBeUpdated as TestingStepView).Points = (int)((float)viewToBeUpdated.Step.Points * ((float)e.CorrectAnswersCount / (float)e.AnsweredQuestions.Count));
                    };
                    NavigationController?.PushController(controller, true);
                }
                else if (args.StepType == StepType.Mission && viewToBeUpdated is MissionStepView)
                {
                    Mixpanel.Instance.Track(
                        "Quest Level Mission Started",
                        new
                        {
                            Platform = App.Instance.OperatingSystemName,
                            DistinctId = Mixpanel.Instance.DistinctId,
                            QuestID = quest.ID,
                            QuestName = quest.Title,
                            LevelID = level.ID,
                            LevelName = level.Title,
                            StepType = viewToBeUpdated.Step.Type,
                            StepName = viewToBeUpdated.Step.Title,
                            StepID = viewToBeUpdated.Step.ID,
                        });
                    
                    // Works out the minutes until the step's FinishDate as days × 1440 + hours ×
                    // 60 + minutes, ignoring seconds. For example, 1 day 2 h 5 min gives 1565. A
                    // past date gives negative parts and is clamped to 0, as is anything under a
                    // minute. At 0 the mission timer is restarted on the server before the row
                    // animates.
                    var context = new CancellationTokenSource();

                    var nextMissionDate = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == viewToBeUpdated.Step.ID)
                        .FinishDate;
                    var now = DateTime.Now;
                    var nextMissionDateDifference = nextMissionDate.Subtract(now);
                    var timeRemaining = nextMissionDateDifference.Days * 24 * 60 +
                                        nextMissionDateDifference.Hours * 60 + nextMissionDateDifference.Minutes;
                    timeRemaining = timeRemaining > 0 ? timeRemaining : 0;
                    if (timeRemaining == 0)
                    {
                        ShowProgress("Restarting the mission");
                        var resRestart = await AppData.RestartStepTimer(viewToBeUpdated.Step.ID, context.Token);
                        // On failure it shows an error and returns before the header redraw at the
                        // end of the method.
                        if (resRestart.Error != null)
                        {
                            ShowError("An error has occured, could not redo this mission. Please try again.");
                            return;
                        }
                        this.HideAlert();
                        AnimateMissionView(viewToBeUpdated);
                    }
                    else
                    {
                        // With time still left, no request is needed and only the score animates.
                        AnimateMissionView(viewToBeUpdated);
                    }
                }
                else if (args.StepType == StepType.Reflection)
                {
                    Mixpanel.Instance.Track(
                        "Quest Level Reflection Step Started",
                        new
                        {
                            Platform = App.Instance.OperatingSystemName,
                            DistinctId = Mixpanel.Instance.DistinctId,
                            QuestID = quest.ID,
                            QuestName = quest.Title,
                            LevelID = level.ID,
                            LevelName = level.Title,
                            StepID = viewToBeUpdated.Step.ID,
                        });
                    // Reflections open their own screen for step 3, given the quest and level.
                    var controller = new SkillsQuestReflectionsStepController(quest, level, level.Steps[3], themeColour);
                    NavigationController?.PushController(controller, true);
                }
            }

            // Completion path. It marks whether the step was already complete, saves it with the
            // row's calculated points, and sends an analytics event. It then makes the next row
            // available, starting that step on the server if it has not begun. After the last
            // step, a first completion leads to a completion screen.
            if (args.State == ExpandableStepState.CompleteExpanded)
            {
                // A fresh source whose token is shared by both the step save and the start of the
                // next step below.
                cancellationTokenSource = new CancellationTokenSource();

                // Read before the save, so it records whether this is a first completion (false)
                // or a re-scoring of an already complete step (true).
                bool isUpdatingScore = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == viewToBeUpdated.Step.ID)
                    .Status == Status.Complete;

                ShowProgress("Completing step...");
                var res = await AppData.UpdateStep(viewToBeUpdated.Step.ID, viewToBeUpdated.CalculatedPoints(),
                    cancellationTokenSource.Token);

                // Returns with the error shown, skipping the next-step logic, the broadcast and
                // the header redraw.
                if (res.Error != null)
                {
                    ShowError("An error has occured, could not complete step.");
                    return;
                }
                // The row was drawn before the save; drawn again, it shows the points just saved.
                viewToBeUpdated.ViewState = args.State;

                Mixpanel.Instance.Track(
                    "Quest Level Step Completed",
                    new
                    {
                        Platform = App.Instance.OperatingSystemName,
                        DistinctId = Mixpanel.Instance.DistinctId,
                        QuestID = quest.ID,
                        QuestName = quest.Title,
                        LevelID = level.ID,
                        LevelName = level.Title,
                        StepType = viewToBeUpdated.Step.Type,
                        StepName = viewToBeUpdated.Step.Title,
                    });

                // Uses list position for order, so the next row is the next step index.
                var nextStepIndex = expandableViews.IndexOf(viewToBeUpdated) + 1;
                if (nextStepIndex < expandableViews.Count())
                {
                    var nextView = expandableViews[nextStepIndex];

                    // A row that is already Complete keeps that state instead of being reopened as
                    // collapsed.
                    if (nextView.ViewState != ExpandableStepState.Complete)
                    {
                        nextView.ViewState = ExpandableStepState.InProgressCollapsed;
                    }

                    // Only a step still NotStarted on the server is started here. Steps already
                    // begun just get the animation.
                    if (App.UserData.QuestSteps.FirstOrDefault(s => s.ID == nextView.Step.ID).Status ==
                        Status.NotStarted)
                    {
                        ShowProgress("Preparing next step...");

                        // A null points value is passed when starting the next step, as opposed to
                        // the calculated points sent when completing one.
                        var nextStepRes = await AppData.UpdateStep(nextView.Step.ID, null, cancellationTokenSource.Token);

                        // On error the progress is replaced by the message and no animation runs.
                        // The broadcast and header redraw below still run.
                        if (nextStepRes.Error != null)
                        {
                            ShowError("Error, could not update next step.");
                        }
                        else
                        {
                            TrackMixpanel(nextView.Step);
                            HideAlertAnimateViews(viewToBeUpdated);
                        }
                    }
                    else
                    {
                        HideAlertAnimateViews(viewToBeUpdated);
                    }
                }
                else
                {
                    // Last step of the level. Only a first completion goes on to the completion
                    // screen, while a re-scored step just animates.
                    if (!isUpdatingScore)
                    {
                        HideAlertAnimateViews(viewToBeUpdated);

                        // Runs after the scroll (0.3 s) and score animation (0.6 s) started by
                        // HideAlertAnimateViews.
                        Async.DoAfter(2, () =>
                        {
                            // Searches both the main quests and every mini-quest category, because
                            // the finished level may belong to either.
                            var quests = AppData.MiniQuestCategories.SelectMany(m => m.Quests).ToList();
                            var allQuests = AppData.Quests.ToList();
                            allQuests.AddRange(quests);

                            // The quest is found by looking for a level whose ID equals the step's
                            // QuestLevelID, not by using the quest field.
                            Quest miniQuest = allQuests.FirstOrDefault(q => q.Levels.Any(l => l.ID == viewToBeUpdated.Step.QuestLevelID));

                            Level miniQuestLevel =
                                miniQuest.Levels.FirstOrDefault(l => l.ID == viewToBeUpdated.Step.QuestLevelID);

                            CompletionControllerSwitcher controller = null;
                            // A quest with exactly one level gets the mini-quest completion. Any
                            // other count gets the level completion.
                            if (miniQuest.Levels.Count() == 1)
                            {
                                // This is a mini quest
                                controller = new CompletionControllerSwitcher(miniQuest, miniQuestLevel,
                                    CompletionType.MiniQuest);
                            }
                            else
                            {
                                controller = new CompletionControllerSwitcher(miniQuest, miniQuestLevel,
                                    CompletionType.Level);
                            }

                            // When the completion screen asks its parent to close, this whole flow
                            // slides away too.
                            controller.DismissParent += (s, e) => { Dismiss(); };
                            PresentController(controller, false);
                        });
                    }
                    else
                        HideAlertAnimateViews(viewToBeUpdated);
                }

                // Sent after a successful save on every completion path, including when starting
                // the next step failed.
                FlowManager.Shared.StepStateChanged(viewToBeUpdated.Step);
            }

            // Reaching Complete on the reflections step ends the level flow. The return skips the
            // header redraw because the screen is closing.
            if (args.State == ExpandableStepState.Complete && args.StepType == StepType.Reflection)
            {
                Dismiss();
                return;
            }
            
            // The same fraction as at creation, recomputed from the current userPoints, so the
            // header shows any points just saved.
            progressBar.Progress = level.Points == 0 ? 0 : (float) userPoints / level.Points;
            pointsLabel.SetPointsAttributedString(userPoints, level.Points, BrandColour.Stone1);
        }

        /// <summary>
        /// Closes the progress alert, scrolls to the row after 0.3 s, then plays its completion
        /// score after 0.6 s so the animation starts once the row is in view.
        /// </summary>
        private void HideAlertAnimateViews(ExpandableStepView view)
        {
            this.HideAlert();
            
            Async.DoAfter(0.3, () => ScrollToView(view));
            Async.DoAfter(0.6, () => view.AnimateCompletionScore(false));
        }

        /// <summary>
        /// Only MissionStepView rows have a score animation. Other rows pass through without
        /// effect. The delay is 0.1 s.
        /// </summary>
        private void AnimateMissionView(ExpandableStepView view)
        {
            var step = App.UserData.QuestSteps.FirstOrDefault(s => s.ID == view.Step.ID);
            if (view is MissionStepView)
            {
                Async.DoAfter(0.1, () => (view as MissionStepView).AnimateScore());
            }
        }

        #region UI Interactions
        /// <summary>
        /// Wired to the left bar button in ConfigureNavigationBar.
        /// </summary>
        void CloseButtonTapped(object sender, EventArgs e)
        {
            Dismiss();
        }

        /// <summary>
        /// Only rows that are Complete or InProgressCollapsed react to a tap. Rows in other states
        /// ignore it.
        /// </summary>
        void ManuallyExpandView(object sender, EventArgs e)
        {
            var currentView = sender as ExpandableStepView;

            if (currentView.ViewState == ExpandableStepState.Complete ||
                currentView.ViewState == ExpandableStepState.InProgressCollapsed)
            {
                // The tapped step becomes the target, and every row state is rebuilt from saved
                // status with only this row opened.
                stepToExpand = currentView.Step;

                ConfigureInitialExpandableStates(false);
            }
        }

        #endregion


        #region Create views

        /// <summary>
        /// Creates the scroll view and a vertical container holding every step row at full width,
        /// wrapped height and an 8 dp top margin. It also gives the sheet a 15 dp rounded outline
        /// and clips its content to it.
        /// </summary>
        void SetupViewsNative()
        {
            // 1. Scroll view
            scrollView = new NestedScrollView(Activity);
            
            // 2. Step views container
            stepViewsContainer = new LinearLayout(Activity);
            stepViewsContainer.Orientation = Orientation.Vertical;
            // Turning off child clipping lets row content such as animations draw outside each
            // row's bounds.
            stepViewsContainer.Clickable = true;
            stepViewsContainer.SetClipChildren(false);

            // Iterates over a copy (ToArray), so the rows are added in the order the shared setup
            // built them.
            foreach (var expandableView in this.expandableViews.ToArray())
            {
                stepViewsContainer.AddView(
                    expandableView,
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.WrapContent,
                    config =>
                    {
                        config.TopMargin = (8).dp();
                    });
            }

            // The outline sets the 15 dp corner shape, and ClipToOutline on the next line makes
            // the sheet's children follow it.
            containerView.AsNative().OutlineProvider = new RoundedCornerOutlineProvider((15).dp());
            containerView.AsNative().ClipToOutline = true;
        }

        /// <summary>
        /// Builds the constraint layout, adds the header views and the row container to it,
        /// attaches the sheet to the root view, and nests the scroll view and layout inside the
        /// sheet.
        /// </summary>
        void AddSubviewsNative()
        {
            // 1. Create constraint layout
            this.layout = new ConstraintLayout(Activity);
            // The generated ID is what ConstraintSet uses to refer to this layout as the parent.
            this.layout.Id = Android.Views.View.GenerateViewId();
            this.layout.SetClipChildren(false);
            
            // 2. Add subviews
            var subviews = new View[]
            {
                this.levelLabel.AsNative(),
                this.titleLabel.AsNative(),
                this.pointsLabel.AsNative(),
                this.progressBar.AsNative(),
                this.showDetailsButton.AsNative(),
                this.levelDescription.AsNative(),
                this.separatorLine.AsNative(),
                this.stepViewsContainer,
            };

            // All these views must be inside the layout before ConfigureConstraintsNative links
            // them by ID.
            this.layout.AddViews(subviews);

            // 3. Add container view and scroll view
            ((ViewGroup) View).AddView(containerView.AsNative(), ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // Moving the sheet 1000 dp down sets a matching translation. Animating TranslationY
            // back to 0 slides it up while the root fades in, giving the entrance that Dismiss
            // reverses.
            containerView.AsNative().SetY(containerView.AsNative().GetY() + (1000).dp());
            View.Animate().Alpha(1).Start();
            containerView.AsNative().Animate().TranslationY(0).Start();
            
            ((ViewGroup) containerView.AsNative<XContainerView>()).AddView(scrollView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // The layout lives inside the scroll view, so a long step list scrolls under a fixed
            // sheet.
            scrollView.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        /// <summary>
        /// Stacks the header top to bottom: level label, title, points, progress bar (10 dp gap, 8
        /// dp tall), the details button (24 dp), a full-width 1 dp separator, then the row
        /// container pinned to the bottom. The intro is anchored to the same spot as the button and
        /// hidden until ShowDescriptionNative swaps them.
        /// </summary>
        void ConfigureConstraintsNative()
        {
            var constraints = new ConstraintSet();
            var parent = this.layout;
            
            constraints.Connect(this.levelLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top, parent.Id,
                (int)ConstraintLayout.LayoutParams.Top, Constants.Padding);
            constraints.Connect(this.levelLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Left,
                parent.Id, (int)ConstraintLayout.LayoutParams.Left, Constants.Padding);
            constraints.Connect(this.levelLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right,
                parent.Id, (int)ConstraintLayout.LayoutParams.Right, Constants.Padding);
            constraints.ConstrainHeight(this.levelLabel.AsNative().Id, ConstraintLayout.LayoutParams.WrapContent);
            
            constraints.Connect(this.titleLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top,
                this.levelLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
            constraints.Connect(this.titleLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Left,
                parent.Id, (int)ConstraintLayout.LayoutParams.Left, Constants.Padding);
            constraints.Connect(this.titleLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right,
                parent.Id, (int)ConstraintLayout.LayoutParams.Right, Constants.Padding);
            constraints.ConstrainHeight(this.titleLabel.AsNative().Id, ConstraintLayout.LayoutParams.WrapContent);
            
            constraints.Connect(this.pointsLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top,
                this.titleLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
            constraints.Connect(this.pointsLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Left,
                parent.Id, (int)ConstraintLayout.LayoutParams.Left, Constants.Padding);
            constraints.Connect(this.pointsLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right,
                parent.Id, (int)ConstraintLayout.LayoutParams.Right, Constants.Padding);
            constraints.ConstrainHeight(this.pointsLabel.AsNative().Id, ConstraintLayout.LayoutParams.WrapContent);
            
            constraints.Connect(this.progressBar.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top,
                this.pointsLabel.AsNative().Id, (int)ConstraintLayout.LayoutParams.Bottom, (10).dp());
            constraints.Connect(this.progressBar.AsNative().Id, (int)ConstraintLayout.LayoutParams.Left,
                parent.Id, (int)ConstraintLayout.LayoutParams.Left, Constants.Padding);
            constraints.Connect(this.progressBar.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right,
                parent.Id, (int)ConstraintLayout.LayoutParams.Right, Constants.Padding);
            constraints.ConstrainHeight(this.progressBar.AsNative().Id, (8).dp());
            
            constraints.Connect(this.showDetailsButton.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top,
                this.progressBar.AsNative().Id, (int)ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
            constraints.Connect(this.showDetailsButton.AsNative().Id, (int)ConstraintLayout.LayoutParams.Left,
                parent.Id, (int)ConstraintLayout.LayoutParams.Left, Constants.Padding);
            constraints.Connect(this.showDetailsButton.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right,
                parent.Id, (int)ConstraintLayout.LayoutParams.Right, Constants.Padding);
            constraints.ConstrainHeight(this.showDetailsButton.AsNative().Id, (24).dp());
            
            constraints.Connect(this.levelDescription.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top,
                this.progressBar.AsNative().Id, (int)ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
            constraints.Connect(this.levelDescription.AsNative().Id, (int)ConstraintLayout.LayoutParams.Left,
                parent.Id, (int)ConstraintLayout.LayoutParams.Left, Constants.Padding);
            constraints.Connect(this.levelDescription.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right,
                parent.Id, (int)ConstraintLayout.LayoutParams.Right, Constants.Padding);
            constraints.ConstrainHeight(this.levelDescription.AsNative().Id, ConstraintLayout.LayoutParams.WrapContent);
            
            // The separator has no side margins, so it spans the full sheet width, unlike the
            // padded header views.
            constraints.Connect(this.separatorLine.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top,
                this.showDetailsButton.AsNative().Id, (int)ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
            constraints.Connect(this.separatorLine.AsNative().Id, (int)ConstraintLayout.LayoutParams.Left,
                parent.Id, (int)ConstraintLayout.LayoutParams.Left);
            constraints.Connect(this.separatorLine.AsNative().Id, (int)ConstraintLayout.LayoutParams.Right,
                parent.Id,
                (int)ConstraintLayout.LayoutParams.Right);
            constraints.ConstrainHeight(this.separatorLine.AsNative().Id, (1).dp());
            
            constraints.Connect(this.stepViewsContainer.Id, (int)ConstraintLayout.LayoutParams.Top,
                this.separatorLine.AsNative().Id, (int)ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
            constraints.Connect(this.stepViewsContainer.Id, (int)ConstraintLayout.LayoutParams.Left,
                parent.Id, (int)ConstraintLayout.LayoutParams.Left);
            constraints.Connect(this.stepViewsContainer.Id, (int)ConstraintLayout.LayoutParams.Right,
                parent.Id,
                (int)ConstraintLayout.LayoutParams.Right);
            // Pinning the container's bottom to the parent defines the layout's height, so the
            // scroll view knows how far it can scroll.
            constraints.Connect(this.stepViewsContainer.Id, (int)ConstraintLayout.LayoutParams.Bottom,
                parent.Id,
                (int)ConstraintLayout.LayoutParams.Bottom, Constants.Padding);
            constraints.ConstrainHeight(this.stepViewsContainer.Id, ConstraintLayout.LayoutParams.WrapContent);

            // Applying the set replaces the constraints of the views it mentions with the links
            // defined above.
            constraints.ApplyTo(parent);

            // Set to Gone after the constraints are applied, so the hidden intro takes no space in
            // the layout.
            this.levelDescription.AsNative().Visibility = ViewStates.Gone;
        }

        #endregion
 
        #region Show/Hide description

        /// <summary>
        /// Reverses the entrance: the sheet slides down and the root fades out. After 0.25 s it
        /// refreshes the presenting controller's navigation bar, dismisses without a second
        /// animation, and runs the optional completion.
        /// </summary>
        public void Dismiss(bool dismissController = true, Action completion = null)
        {
            containerView.AsNative().Animate().TranslationY(1000).Start();
            View.Animate().Alpha(0).Start();
            Async.DoAfter(0.25, () =>
            {
                // Only a presenting controller that sits inside a NavigationController gets its
                // bar refreshed.
                var vc = NavigationController?.PresentingController;
                if (vc?.NavigationController is NavigationController)
                {
                    (vc.NavigationController as NavigationController)?.UpdateNavigationBar();
                }

                DismissController (false);
                completion?.Invoke();
            });
        }

        /// <summary>
        /// Swaps the button for the intro. It clones the current constraints, then moves the
        /// separator's top from below the button to below the intro, so the rows shift down by the
        /// intro's height.
        /// </summary>
        void ShowDescriptionNative()
        {
            showDetailsButton.AsNative().Visibility = ViewStates.Gone;
            levelDescription.AsNative().Visibility = ViewStates.Visible;

            var constraints = new ConstraintSet();
            constraints.Clone(layout);

            // The old top link must be cleared before the new one is added, or both anchors would
            // remain.
            constraints.Clear(separatorLine.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top);
            constraints.Connect(separatorLine.AsNative().Id, (int)ConstraintLayout.LayoutParams.Top, levelDescription.AsNative().Id, (int)ConstraintLayout.LayoutParams.Bottom, Constants.Padding);
            constraints.ApplyTo(layout);
        }
        #endregion

        #region Scrolling
        /// <summary>
        /// Scrolls smoothly until the row is in view, keeping a Padding2 offset from the edge.
        /// </summary>
        void ScrollToView(Android.Views.View view)
        {
            scrollView.ScrollToView(view, Constants.Padding2, true);
        }

        #endregion
    }
}
