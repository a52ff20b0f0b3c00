/*
 * Exercises the quest screens: the mini quest list and its locked state, the skills quest tab,
 * starting a level, and the learn and test steps. Each test checks screen text along with the
 * step, level and points values the server records. StartSelfAwarenessLevel1 creates a fresh
 * account with nothing started, resets the stored settings, and opens Self-Awareness level 1 at
 * its learn step. Settings values are written through throwaway Settings objects, because their
 * values outlive the object, as RuleTests checks for reattempts.
 */
using Android.Webkit;
using Pelnetix.Host;
using Pelnetix.Server;
using Pelnetix.Services;
using Xunit;

namespace Pelnetix.Tests
{
    /// <summary>Jobs J10-J15: mini quests, the skills quest, starting a level, the learning and test steps.</summary>
    public class QuestTests
    {
        /// <summary>A new account (nothing started) on the skills quest tab, with Self-Awareness level 1 opened.</summary>
        static Device StartSelfAwarenessLevel1(out ServerUser user)
        {
            lock (AppHarness.Store)
            {
                // The store is shared across tests, so adding a user happens under its lock. The
                // random address keeps accounts apart.
                user = AppHarness.Store.AddUser($"{Guid.NewGuid():N}@example.com", AppHarness.Password, "Alex");
            }
            var device = AppHarness.Launch(user.Email);
            // The object itself is not kept, since its setters store the values. Self-Awareness
            // counts as started, and no earlier reattempt counts apply.
            new Settings { StartedSelfAwareness = true, QuestStepsReattempts = new Dictionary<string, int>() };
            device.Tap("SKILLS QUEST");
            device.Tap("START HERE!");
            Assert.True(device.WaitForText("Learn step of Self-Awareness."), device.Screen());
            return device;
        }

        [Fact]
        public void J10_MiniQuestsAreLockedUntilSelfAwarenessLevel1IsCompleteThenListed()
        {
            var user = AppHarness.NewDemoUser();
            // Giving level 1 status 1 leaves Self-Awareness level 1 unfinished. The mini quests
            // tab then shows its unlock prompt and no IN PROGRESS filter.
            user.Data["levels"]["1"]["status"] = 1;
            using (var locked = AppHarness.Launch(user.Email))
            {
                locked.Tap("MINI QUESTS");
                Assert.Contains("Unlock your mini quests!", locked.Screen());
                Assert.DoesNotContain("IN PROGRESS", locked.Screen());
            }

            // An unchanged demo user has level 1 complete. The default list shows finished mini
            // quests, and IN PROGRESS switches to the ones under way.
            using var device = AppHarness.SignedIn(out _);
            device.Tap("MINI QUESTS");
            Assert.Contains("(image unrevealed_badge)", device.Screen());
            Assert.Contains("MINI QUEST COMPLETE", device.Screen());
            Assert.DoesNotContain("Running Great Meetings", device.Screen());
            device.Tap("IN PROGRESS");
            Assert.DoesNotContain("Better Sleep", device.Screen());
            Assert.Contains("Running Great Meetings", device.Screen());
        }

        [Fact]
        public void J11_GetStartedStartsAMiniQuestAndALockedOneOpensThePurchaseScreen()
        {
            using var device = AppHarness.SignedIn(out var user);
            device.Tap("MINI QUESTS");
            device.Tap("GET STARTED");
            Assert.True(device.WaitForText("Learn: Saying No"), device.Screen());
            // Starting the mini quest marks its first step, 1049, with status 1 on the server.
            Assert.Equal(1, (int)user.Data["steps"]["1049"]["status"]);

            device.Tap("icon_arrow_left");
            device.Tap("IN PROGRESS");
            // In the in-progress list, GET STARTED on a locked quest opens the purchase screen
            // naming it. Level 104 keeps status -1.
            device.Tap("GET STARTED");
            Assert.Contains("'Running Great Meetings'", device.Screen());
            Assert.Equal(-1, (int)user.Data["levels"]["104"]["status"]);
        }

        [Fact]
        public void J12_TheSkillsQuestShowsPointsStatusChartAndItsLists()
        {
            using var device = AppHarness.SignedIn(out _);
            // Only the setter matters here: it marks Self-Awareness as started for the tab.
            new Settings().StartedSelfAwareness = true;
            device.Tap("SKILLS QUEST");
            var screen = device.Screen();
            // ReplaceLineEndings normalises line breaks, so the multi-line expectations hold
            // whatever newline the screen dump uses.
            Assert.Contains("460\nAdventurer", screen.ReplaceLineEndings("\n"));
            Assert.Contains("(image pelnetix_graphs_communicatingwithimpact_1)\nSelf-Awareness\nCommunicating with Impact", screen.ReplaceLineEndings("\n"));
            // The default list shows a level's progress in points. COMPLETE switches to finished
            // levels at full points, and COMING UP switches to later levels.
            Assert.Contains("30 / 100 pts", screen);
            device.Tap("COMPLETE");
            Assert.Contains("100 / 100 pts", device.Screen());
            device.Tap("COMING UP");
            Assert.Contains("Level 4 of Self-Awareness.", device.Screen());
            device.Tap("HOW THIS WORKS");
            device.Tap("SHOW ME");
            Assert.Contains("Each quest is made of levels", device.Screen());
        }

        [Fact]
        public void J13_TheFirstSelfAwarenessStartOpensLevel1AndALockedLevelOpensThePurchaseScreen()
        {
            ServerUser user;
            lock (AppHarness.Store)
            {
                user = AppHarness.Store.AddUser($"{Guid.NewGuid():N}@example.com", AppHarness.Password, "Alex");
            }
            using (var device = AppHarness.Launch(user.Email))
            {
                // Setting false makes the tab take the first-start path that offers START HERE!.
                new Settings().StartedSelfAwareness = false;
                device.Tap("SKILLS QUEST");
                Assert.DoesNotContain("[IN PROGRESS]", device.Screen());
                device.Tap("START HERE!");
                Assert.True(device.WaitForText("Learn step of Self-Awareness."), device.Screen());
                Assert.Equal(1, (int)user.Data["steps"]["1001"]["status"]);
                // Pauses before going back. The level list is then expected to mark Self-Awareness
                // as IN PROGRESS.
                device.Wait(1);
                device.Tap("icon_arrow_left");
                Assert.Contains("[IN PROGRESS]", device.Screen());
            }

            var demo = AppHarness.NewDemoUser();
            // With levels 7 to 10 at status 2, the coming-up START HERE! reaches a locked level.
            // The purchase screen names Level 2, and level 6 stays at -1.
            foreach (var level in new[] { "7", "8", "9", "10" })
            {
                demo.Data["levels"][level]["status"] = 2;
            }
            using var again = AppHarness.Launch(demo.Email, startedSelfAwareness: true);
            again.Tap("SKILLS QUEST");
            again.Tap("COMING UP");
            again.Tap("START HERE!");
            Assert.Contains("'Level 2'", again.Screen());
            Assert.Equal(-1, (int)demo.Data["levels"]["6"]["status"]);
        }

        [Fact]
        public void J14_TheLearningStepShowsItsArticlesAndFollowsALinkInOne()
        {
            using var device = StartSelfAwarenessLevel1(out var user);
            device.Tap("What is self-awareness?");
            Assert.True(device.WaitForText("NEXT ARTICLE"), device.Screen());
            // The article is rendered in a WebView. The last one in the view tree is taken as the
            // open article, and its Data holds the loaded HTML.
            var web = AppHarness.Views(device.Activity.Window.DecorView).OfType<WebView>().Last();
            Assert.Contains("class=\"content-html\"><h1>Self-Awareness</h1>", web.Data);

            // Tap returns whether it found the text, so this asserts the link inside the article
            // can be tapped.
            Assert.True(device.Tap("about Self-Awareness"));
            Assert.Contains("About Self-Awareness", device.Screen());
            device.Tap("close");
            device.Tap("NEXT ARTICLE");
            Assert.True(device.WaitForText("PREVIOUS ARTICLE"), device.Screen());
            Assert.StartsWith("Self-Awareness in practice", device.Screen());
            device.Tap("CLOSE");
            Assert.Contains("[COMPLETE]", device.Screen());

            // A link in an article's intro goes through the label's movement method to the app.
            device.Tap("what self-awareness means");
            Assert.Contains("About Self-Awareness", device.Screen());
            // Outside stays empty, which shows the intro link was handled inside the app.
            Assert.Empty(device.Outside);

            // The page presented over the level leaves it listening: COMPLETE still finishes the step.
            device.Tap("close");
            device.Tap("COMPLETE");
            Assert.True(device.WaitForText("START TESTING"), device.Screen());
            // Completing the learn step on a fresh account brings the user's total to 10 points.
            Assert.Equal(10, (int)user.Data["points"]);
        }

        [Fact]
        public void J15_TheTestStepScoresTheShareAnsweredRightAndARedoAsksTheReattemptQuestions()
        {
            using var device = StartSelfAwarenessLevel1(out var user);
            device.Tap("COMPLETE");
            Assert.True(device.WaitForText("START TESTING"), device.Screen());
            device.Tap("START TESTING");
            device.Tap("Noticing it and acting on it");
            device.Tap("Ignoring it");
            Assert.True(device.WaitForText("You answered 1 out of 2 questions correctly"), device.Screen());
            // One right answer out of two scores 10 points for step 1002.
            Assert.Equal(10, (int)user.Data["steps"]["1002"]["points"]);

            Assert.True(device.WaitForText("TRY AGAIN"), device.Screen());
            device.Tap("TRY AGAIN");
            // TRY AGAIN loads the reattempt questions, whose titles carry the (1.1) suffix.
            Assert.Contains("Self-Awareness: what helps most? (1.1)", device.Screen());
            device.Tap("Regular practice");
            device.Tap("Regular practice");
            Assert.True(device.WaitForText("You answered 2 out of 2 questions correctly"), device.Screen());
            // The redo's 2 out of 2 raises the step's stored points to 20.
            Assert.Equal(20, (int)user.Data["steps"]["1002"]["points"]);
        }

        [Fact]
        public void AStoredReattemptBeyondTheStepsRetrySetsAsksTheStepsOwnQuestions()
        {
            using var device = StartSelfAwarenessLevel1(out _);
            // A stored count of 2 reaches past the step's retry sets. The test then expects the
            // step's own questions, titled (1) rather than (1.1).
            new Settings().QuestStepsReattempts = new Dictionary<string, int> { ["1002"] = 2 };
            device.Tap("COMPLETE");
            Assert.True(device.WaitForText("START TESTING"), device.Screen());
            device.Tap("START TESTING");
            Assert.Contains("Self-Awareness: which answer fits best? (1)", device.Screen());
        }
    }
}
