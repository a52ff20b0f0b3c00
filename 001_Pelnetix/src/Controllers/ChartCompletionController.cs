/*
 * Shared half of the completion screen that shows the quest chart after a level, quest, status or
 * mini-quest is finished. SetupViews builds each view, with text chosen from the completion type
 * and IsFinalScreen, and the Android partial then positions the views and fades the screen in.
 * When the screen appears, it logs analytics and animates the newly earned chart segment with
 * sounds. It then reveals the achievement and continue button. Continuing either dismisses the
 * whole switcher or hands over to the sidekick reveal.
 */
using System;
using System.Linq;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using WelbeBex.Xplat;
using Pelnetix.Models;
using Pelnetix.Views;
using Pelnetix.Services;
using static Pelnetix.Constants;

namespace Pelnetix.Controllers
{
    public partial class ChartCompletionController : ViewController
    {
        Level level;
        Quest quest;
        CompletionType completionType;
        bool IsFinalScreen;

        ILabel title;
        IContainerView chartBackground;
        ChartView chartView;
        ILabel subtitle;
        BigButton continueButton;
        AchievementView achievementView;

        /// <summary>
        /// True for every type except Level, so level completions never show an achievement panel.
        /// </summary>
        bool ShowsAchievement => completionType != CompletionType.Level;

        public ChartCompletionController(Quest quest, Level level, CompletionType type, bool IsFinalScreen = false)
        {
            this.quest = quest;
            this.level = level;
            completionType = type;
            this.IsFinalScreen = IsFinalScreen;
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            SetupViews();
            AnimateViewNative();
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

            // 1-based position of the quest in AppData.Quests, so the second quest at level 3 logs
            // "Q2L3: Completion - Segment reveal"; a quest missing from the list gives Q0.
            var questNumber = AppData.Quests.ToList().IndexOf(quest) + 1;
            var levelNumber = level.Number;
            AnalyticsHelper.LogScreenView($"Q{questNumber}L{levelNumber}: Completion - Segment reveal");

            SoundsManager.Instance.PlaySound("segment_reveal");
            // The success sound plays from the animation's completion callback, after the
            // segment_reveal sound that starts it.
            chartView.AnimateSegment(quest, level, () => {
                SoundsManager.Instance.PlaySound("quest_success");
            });

            // With an achievement, the achievement and continue button appear together after
            // Async.DoAfter's delay of 3; otherwise only the button is revealed, straight away.
            if (ShowsAchievement && achievementView.Achievement is not null)
            {
                Async.DoAfter(3, () => {
                    RevealAchievementNative();
                    RevealContinueButtonNative();
                });
            }
            else
            {
                RevealContinueButtonNative();
            }
        }

        void SetupViews()
        {
            // Starts transparent so AnimateViewNative can fade the screen in.
            View.Alpha = 0;

            View.BackgroundColour = Colour.FromString(quest.ColorHexString);

            title = CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliExtraBold(22);
                view.TextColour = Colour.White;
                view.VerticalGravity = VerticalGravity.Centre;
                view.HorizontalGravity = HorizontalGravity.Centre;
                view.MaximumLines = 0;

                // On the final screen the user's status title is used, on one line; otherwise this
                // matches the Quest text.
                var completeQuest = IsFinalScreen ? App.UserData.Status.Title + " Quest Complete" : quest.Title + "\nQuest Complete";

                // MiniQuest leaves the title text unset.
                switch (completionType)
                {
                    case CompletionType.Level: view.Text = $"Level {level.Number} Complete"; break;
                    case CompletionType.Quest: view.Text = quest.Title + "\nQuest Complete"; break;
                    case CompletionType.Status: view.Text = completeQuest; break;
                    case CompletionType.MiniQuest: break;
                }
            });

            subtitle = CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliExtraBold(18);
                view.TextColour = Colour.White;
                view.VerticalGravity = VerticalGravity.Centre;
                view.HorizontalGravity = HorizontalGravity.Centre;
                view.MaximumLines = 0;
                // Only level completions get a subtitle; other types leave it empty.
                if (completionType == CompletionType.Level)
                {
                    view.Text = $"New levels unlocked";
                }
            });

            // The chart always shows the chapter 1 quests, whatever chapter the current quest
            // belongs to.
            var mainquestChart = AppData.Quests.Where(q => q.ChapterID == 1).ToList();

            chartView = new ChartView(mainquestChart, false);

            chartBackground = CreateView<IContainerView>(view => {
                view.BackgroundColour = Colour.White;
            });

            continueButton = CreateView<BigButton>(view => {
                view.Text = IsFinalScreen ? "SEE WHAT'S NEXT!" : "TAP TO CONTINUE";
                view.Style = IsFinalScreen ? ButtonStyle.FilledPurpleWithShadow : ButtonStyle.TransparentWhite;
                view.TextColour = Colour.White;
                view.Alpha = 0;
                // Starts hidden and transparent until RevealContinueButtonNative shows it.
                view.IsHidden = true;

                view.Actioned += ContinueActioned;
            });

            achievementView = CreateView<AchievementView>(view => {
                view.Alpha = 0;

                if (ShowsAchievement)
                {
                    // First achievement matching this quest, or null if there is none, in which
                    // case OnViewAppearedShared skips the achievement reveal.
                    view.Achievement = App.UserData.Achievements.FirstOrDefault(a => a.QuestID == quest.ID);
                }

                view.IsHidden = !ShowsAchievement;
            });
        }

        async void ContinueActioned(object sender, EventArgs e)
        {
            // The final screen closes the parent switcher and passes true so that it also raises
            // DismissParent; other screens replace this controller with the sidekick reveal inside
            // the same switcher.
            if (IsFinalScreen)
            {
                (ParentController as CompletionControllerSwitcher).Dismiss(true);
                return;
            }

            var controller = new SidekickRevealController(quest, level, completionType);
            (ParentController as CompletionControllerSwitcher).SwitchToViewController(controller);
        }
    }
}
