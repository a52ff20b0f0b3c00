/*
 * Drives the Self-Awareness level screens end to end. Each test signs in a fresh copy of the demo
 * user through AppHarness, often rewriting that copy's JSON first. It then taps and types on the
 * Device by visible text and checks both the screen and the JSON the app wrote to the server.
 * SignedInAt and OpenMission build on AppHarness.SignedIn with Self-Awareness started, and Set
 * rewrites one status, and optionally the points, under "levels" or "steps". LogAction and Reflect
 * replay fixed form sequences that callers then wait on. Every test owns its server user, so
 * server asserts see only that test's writes.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Android.BillingClient.Api;
using Com.Google.Android.Play.Core.Review;
using Pelnetix.Host;
using Pelnetix.Server;
using Xunit;

namespace Pelnetix.Tests
{
    /// <summary>Jobs J16-J23: mission, notes, reflection, completing steps, the VIA survey, strengths, purchases, completion.</summary>
    public class LevelTests
    {
        /// <summary>
        /// The mission's action row text. OpenMission taps it by this exact label, so it must match
        /// what the screen shows word for word.
        /// </summary>
        const string Action = "Action 1: try self-awareness today";

        /// <summary>The demo user's copy is in Self-Awareness level 3, its mission timer run out; the mission opens from the dashboard.</summary>
        static Device OpenMission(out ServerUser user)
        {
            // The true is startedSelfAwareness, so the stored settings mark the quest as begun
            // before the dashboard loads.
            var device = AppHarness.SignedIn(out user, true);
            device.Tap("CONTINUE MY MISSION");
            // MARK COMPLETE appearing shows the mission screen is up, so the action tap below
            // finds its row. Passing device.Screen() as the message dumps the screen when the wait
            // fails.
            Assert.True(device.WaitForText("MARK COMPLETE"), device.Screen());
            device.Tap(Action);
            return device;
        }

        /// <summary>
        /// Fills and saves the log form with the At work context. The saved row reads the context,
        /// a period and the text, and the final wait matches that, so the helper returns only once
        /// the save is on screen. J16 and J19 log through it before editing or completing.
        /// </summary>
        static void LogAction(Device device, string text)
        {
            device.Tap("LOG THIS ACTION");
            device.Tap("At work");
            device.Type("Describe what you did", text);
            device.Tap("SAVE");
            Assert.True(device.WaitForText("At work. " + text), device.Screen());
        }

        /// <summary>
        /// AsArray only casts, so the returned array is the user's live server array and reflects
        /// whatever the app has posted by the time the caller's wait ended.
        /// </summary>
        static JsonArray Entries(ServerUser user, string key) => user.Data[key].AsArray();

        /// <summary>A copy of the demo user with the given levels' and steps' statuses, started from the dashboard.</summary>
        static Device SignedInAt(out ServerUser user, Action<JsonObject> progress) => AppHarness.SignedIn(out user, true, progress);

        /// <summary>
        /// Rewrites one entry of the "levels" or "steps" map by its string id. Points are written
        /// only when given, so Set(data, "steps", "1012", 1) keeps that step's points. An id
        /// missing from the map makes the indexer return null and the assignment throw.
        /// </summary>
        static void Set(JsonObject data, string key, string id, int status, int? points = null)
        {
            data[key][id]["status"] = status;
            if (points != null)
                data[key][id]["points"] = points;
        }

        /// <summary>Self-Awareness level 1 back in its mission (the survey), level 3 not yet started.</summary>
        static void InLevel1Mission(JsonObject data)
        {
            // Level 1 goes back to status 1 and level 3 to 0, and step 1003 is reopened while step
            // 1004 is reset, both with zero points.
            Set(data, "levels", "1", 1);
            Set(data, "levels", "3", 0);
            Set(data, "steps", "1003", 1, 0);
            Set(data, "steps", "1004", 0, 0);
            // A finish time three days ahead, in the same yyyy-MM-dd HH:mm:ss form the server data
            // uses, so the survey mission's timer is still running when the app opens it.
            data["steps"]["1003"]["finishes"] = DateTime.Now.AddDays(3).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Waits for the answer choices before picking one, since the button only starts the
        /// screen. After FINISH it returns at once, so callers wait on the result screen
        /// themselves.
        /// </summary>
        static void Reflect(Device device, string button, string text)
        {
            device.Tap(button);
            Assert.True(device.WaitForText("It went well"), device.Screen());
            device.Tap("It went well");
            device.Type("Write your reflection", text);
            device.Tap("FINISH");
        }

        [Fact]
        public void J16_MissionLogsEditsAndDeletesAnActionAndRestartsAnEndedTimer()
        {
            using var device = OpenMission(out var user);
            // The copy's mission timer has already run out, so the ended notice shows before
            // anything is logged.
            Assert.Contains("This mission has ended", device.Screen());

            LogAction(device, "Paused before replying");
            // The pencil edits the row just logged. The next two asserts check that the edit
            // replaces its content on the server rather than adding a second action.
            device.Tap("pencil");
            device.Type("Describe what you did", "Asked before replying");
            device.Tap("SAVE");
            Assert.True(device.WaitForText("At work. Asked before replying"), device.Screen());
            Assert.Single(Entries(user, "actions"), a => (string)a["content"] == "Asked before replying");
            Assert.DoesNotContain(Entries(user, "actions"), a => (string)a["content"] == "Paused before replying");

            // Deleting the only logged action brings the log button back, and no action with
            // either text is left on the server.
            device.Tap("delete");
            device.Tap("Yes");
            Assert.True(device.WaitForText("LOG THIS ACTION"), device.Screen());
            Assert.DoesNotContain(Entries(user, "actions"), a => (string)a["content"] == "Asked before replying");

            // Completing the ended mission and then revisiting it restarts the timer, checked by
            // step 1011's finishes time lying more than six days ahead.
            device.Tap("MARK COMPLETE");
            Assert.True(device.WaitForText("REVISIT MISSION"), device.Screen());
            device.Tap("REVISIT MISSION");
            Assert.True(device.WaitForText("ends in"), device.Screen());
            Assert.True(DateTime.Parse((string)user.Data["steps"]["1011"]["finishes"]) > DateTime.Now.AddDays(6));
        }

        [Fact]
        public void J17_MissionNoteIsAddedViewedEditedAndDeleted()
        {
            using var device = OpenMission(out var user);
            // A note is added from the log form's pencil and stored with parent_id 5014. The
            // delete check later uses that id to find any note left on this mission.
            device.Tap("LOG THIS ACTION");
            device.Tap("pencil");
            device.Type("Enter notes", "Ask a colleague");
            device.Tap("ADD");
            Assert.True(device.WaitForText("My notes"), device.Screen());
            Assert.Single(Entries(user, "notes"), n => (string)n["parent_id"] == "5014" && (string)n["content"] == "Ask a colleague");

            device.Tap("My notes");
            Assert.True(device.WaitForText("Ask a colleague"), device.Screen());
            device.Tap("pencil");
            // The new text holds parentheses and a backslash. Both the screen wait and the server
            // assert match it verbatim, so it has to round-trip unescaped.
            device.Type("Enter notes", @"Ask two colleagues (Sales\Support)");
            device.Tap("ADD");
            Assert.True(device.WaitForText(@"Ask two colleagues (Sales\Support)"), device.Screen());
            Assert.Single(Entries(user, "notes"), n => (string)n["content"] == @"Ask two colleagues (Sales\Support)");

            device.Tap("delete");
            device.Tap("Delete");
            // Once the note is deleted, the form's Log this action text returns and the My notes
            // row is gone from the screen.
            Assert.True(device.WaitForText("Log this action"), device.Screen());
            Assert.DoesNotContain(Entries(user, "notes"), n => (string)n["parent_id"] == "5014");
            Assert.DoesNotContain("My notes", device.Screen());
        }

        [Fact]
        public void J19_CompletingAStepPostsItsPointsOpensTheNextAndUpdatesTheHeader()
        {
            using var device = OpenMission(out var user);
            LogAction(device, "Paused before replying");

            // Completing the step posts its points and opens the next one. The header, the user's
            // total and step 1012's status 1 are then checked.
            device.Tap("MARK COMPLETE");

            // Passes 10 to WaitForText, unlike the other waits in this file.
            Assert.True(device.WaitForText("ADD SUMMARY REFLECTION", 10), device.Screen());
            Assert.Contains("60 / 100 pts", device.Screen());
            Assert.Contains("30/30", device.Screen());
            Assert.Equal(490, (int)user.Data["points"]);
            Assert.Equal("1", user.Data["steps"]["1012"]["status"].ToString());
        }

        [Fact]
        public void J18_ReflectionStepPostsTheAnswersAndFinishesTheLevel()
        {
            using var device = SignedInAt(out var user, data =>
            {
                // Puts level 3 at its reflection: step 1011 done with 30 points, step 1012 open,
                // and the level at 60 points. Finishing the reflection then shows 100 / 100 pts.
                Set(data, "steps", "1011", 2, 30);
                Set(data, "steps", "1012", 1);
                data["levels"]["3"]["points"] = 60;
            });
            // The skills quest's chart is built before the level finishes.
            device.Tap("SKILLS QUEST");
            // HOME returns to the dashboard, which offers CONTINUE MY REFLECTION for the open
            // step.
            device.Tap("HOME");
            device.Tap("CONTINUE MY REFLECTION");

            Reflect(device, "CONTINUE REFLECTION", "I notice my reactions sooner");

            Assert.True(device.WaitForText("Summary reflection complete!"), device.Screen());
            // The answer must be posted under parent_id 5015, and the level's status set to 2 on
            // the server.
            Assert.Contains(Entries(user, "reflections"), r => (string)r["content"] == "I notice my reactions sooner" && (string)r["parent_id"] == "5015");
            Assert.Equal(2, (int)user.Data["levels"]["3"]["status"]);
            Assert.Contains("100 / 100 pts", device.Screen());

            // The chart's in-progress segment for level 3 was replaced by the completed one.
            foreach (var (shown, button) in new[] { ("Level 3 Complete", "TAP TO CONTINUE"), ("pelnetix_graphs", "TAP TO CONTINUE"), ("[DONE]", "DONE"), ("[image icon_arrow_left]", "icon_arrow_left") })
            {
                Assert.True(device.WaitForText(shown), device.Screen());
                device.Tap(button);
            }
            device.Tap("SKILLS QUEST");
            // Assert.Single fails on zero or on two matches, so the chart must hold exactly one
            // level-3 image.
            Assert.Single(Regex.Matches(device.Screen(), @"\(image pelnetix_graphs_selfawareness_3\)"));
        }

        [Fact]
        public void J20_EntitledUsersReachTheSurveyOthersSeeTheIntroWhosePurchaseUnlocksNothing()
        {
            // This first copy keeps the demo partner data and reaches the survey page. Its device
            // is disposed before the second one launches.
            using (var device = SignedInAt(out _, InLevel1Mission))
            {
                device.Tap("CONTINUE MY MISSION");
                device.Tap("TAKE THE SURVEY");
                Assert.True(device.WaitForText("VIA Survey"), device.Screen());
                Assert.Contains("(web page VIA Character Strengths survey Rate how well", device.Screen());
            }

            using var unentitled = SignedInAt(out var user, data =>
            {
                InLevel1Mission(data);
                // Turning off the partner is the only change from the first copy, and it brings up
                // the paid intro instead of the survey.
                data["partner"]["enabled"] = false;
            });
            unentitled.Tap("CONTINUE MY MISSION");
            unentitled.Tap("TAKE THE SURVEY");
            Assert.True(unentitled.WaitForText("UNLOCK FOR $4.99"), unentitled.Screen());
            unentitled.Tap("UNLOCK FOR $4.99");
            // Gives the purchase a moment to settle. No purchase is queued with
            // BillingClient.TestCompleteNextPurchase here, so the intro stays and
            // purchased_survey_unlock stays false.
            unentitled.Wait(1);
            Assert.Contains("Take the survey in the app", unentitled.Screen());
            Assert.DoesNotContain("VIA Survey", unentitled.Screen());
            Assert.False((bool)user.Data["purchased_survey_unlock"]);
        }

        [Fact]
        public void J21_StrengthsArePickedSavedReviewedAndReflectedOn()
        {
            using var device = SignedInAt(out var user, data =>
            {
                InLevel1Mission(data);
                // Starts with no saved strengths, so the saved list below holds only the titles
                // picked in this test.
                data["strengths"] = new JsonArray();
            });
            device.Tap("CONTINUE MY MISSION");
            device.Tap("Already have a VIA Character Profile?");
            Assert.True(device.WaitForText("STEP 1 OUT OF 3"), device.Screen());

            // Finds the picker cells by walking the whole window view tree, and expects 24 of
            // them.
            var cells = AppHarness.Views(device.Activity.Window.DecorView).OfType<Views.StrengthsCollectionItem>().ToList();
            Assert.Equal(24, cells.Count);
            foreach (var cell in cells)
            {
                // Lets each click settle before the next. The saved titles are then compared in
                // the same order as the cells.
                cell.PerformClick();
                device.Settle();
            }
            device.Tap("SAVE");

            Assert.True(device.WaitForText("Review your super powers"), device.Screen());
            var saved = Entries(user, "strengths").Select(s => (string)s["title"]).ToList();
            Assert.Equal(cells.Select(c => c.Strength.Title), saved);
            device.Tap("NEXT");
            Assert.True(device.WaitForText("STEP 3 OUT OF 3"), device.Screen());
            device.Type("Describe what you did", "My top five fit me");
            device.Tap("NEXT");
            Assert.True(device.WaitForText("START REFLECTION"), device.Screen());
            Assert.Contains(Entries(user, "reflections"), r => (string)r["content"] == "My top five fit me" && (string)r["parent_id"] == "9001");
            // The status is read through ServerStore.Int, not the direct int casts used elsewhere
            // in this file.
            Assert.Equal(2, ServerStore.Int(user.Data["steps"]["1003"]["status"]));
        }

        [Fact]
        public void J22_UnpaidStoreUnlocksNothingAndAnUnverifiableReceiptIsRefused()
        {
            using var device = AppHarness.SignedIn(out var user, true);
            device.Tap("START LEVEL 2");
            Assert.True(device.WaitForText("Upgrade your way"), device.Screen());

            // With no purchase queued, BUY leaves no Preparing state behind, and level 6 keeps
            // status -1.
            device.Tap("BUY");
            device.Wait(1);
            Assert.DoesNotContain("Preparing...", device.Screen());
            Assert.Equal(-1, (int)user.Data["levels"]["6"]["status"]);

            // Queues a completed purchase whose receipt the server refuses, so the app shows
            // Purchase failed and level 6 stays locked. TestReset in finally clears the queue even
            // when an assert throws, so later tests start with an empty store.
            try
            {
                BillingClient.TestCompleteNextPurchase("token-1", "order-1");
                device.Tap("BUY");
                Assert.True(device.WaitForText("Purchase failed"), device.Screen());
                Assert.Equal(-1, (int)user.Data["levels"]["6"]["status"]);
            }
            finally
            {
                BillingClient.TestReset();
            }
        }

        [Fact]
        public void J23_FinishingSelfAwarenessShowsTheCompletionScreensInOrderThenAsksForAReview()
        {
            using var device = SignedInAt(out var user, data =>
            {
                // Level 3 is done at 100 points, and level 4 is at 60 with steps 1011 to 1015
                // finished and 1016 open. One reflection on step 1016 then finishes the quest.
                Set(data, "levels", "3", 2, 100);
                Set(data, "levels", "4", 1, 60);
                foreach (var step in new[] { "1011", "1012", "1013", "1014", "1015" })
                    Set(data, "steps", step, 2);
                Set(data, "steps", "1016", 1);
            });
            // A snapshot of the review-flow counter. The test compares against it rather than
            // zero, so flows launched before it started do not count.
            var reviews = ReviewManagerFactory.LaunchedFlows;
            device.Tap("CONTINUE MY REFLECTION");
            Reflect(device, "CONTINUE REFLECTION", "Done");

            Assert.True(device.WaitForText("Level 4 Complete"), device.Screen());
            device.Tap("TAP TO CONTINUE");
            Assert.True(device.WaitForText("Quest Complete"), device.Screen());
            device.Tap("TAP TO CONTINUE");
            Assert.True(device.WaitForText("Self-Awareness Master"), device.Screen());
            Assert.True(device.WaitForText("TAP TO CONTINUE"), device.Screen());
            device.Tap("TAP TO CONTINUE");
            Assert.True(device.WaitForText("Time to reveal your Self-Awareness Sidekick!"), device.Screen());
            device.Tap("Reveal\nnow!");
            Assert.True(device.WaitForText("VIEW SCHEDULE"), device.Screen());
            Assert.Contains("Sidekick 1", device.Screen());
            // No review is asked during the completion screens. Only DONE launches one, and the
            // test waits for it because it can arrive after the tap returns.
            Assert.Equal(reviews, ReviewManagerFactory.LaunchedFlows);

            device.Tap("DONE");
            Assert.True(device.WaitFor(() => ReviewManagerFactory.LaunchedFlows == reviews + 1), device.Screen());
            Assert.Equal(2, (int)user.Data["quests"]["1"]["status"]);
        }
    }
}
