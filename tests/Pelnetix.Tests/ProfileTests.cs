/*
 * Exercises the reflections, profile and account screens end to end. Each test signs in a fresh
 * copy of the demo user, edited first where the case needs it, drives the Device by visible text,
 * and checks screen text and the user's server JSON. SignedIn waits for the main tabs, and Profile
 * builds on it by tapping S and waiting for the greeting. Server returns a deep-cloned snapshot of
 * one key taken under the store lock. Tests that launch twice or create their own account call
 * AppHarness directly.
 */
using System.Text.Json.Nodes;
using Pelnetix.Host;
using Pelnetix.Server;
using Xunit;

namespace Pelnetix.Tests
{
    /// <summary>Jobs J24-J36: reflections, the profile and its screens, the account, purchases and the partner's schedule.</summary>
    public class ProfileTests
    {
        /// <summary>Signs in as a new copy of the demo user, changed first as given; Profile then opens the profile from the main tabs.</summary>
        static Device SignedIn(out ServerUser user, Action<JsonObject> change = null)
        {
            // Only change is passed, so startedSelfAwareness keeps its default of false in the
            // launch settings.
            var device = AppHarness.SignedIn(out user, change: change);
            // Returns only once HOME shows, so callers start tapping on the main tabs.
            Assert.True(device.WaitForText("HOME"), device.Screen());
            return device;
        }

        static Device Profile(out ServerUser user, Action<JsonObject> change = null)
        {
            var device = SignedIn(out user, change);
            // The label tapped matches the user's first name. J35 taps P for an account named Pat.
            device.Tap("S");
            Assert.True(device.WaitForText("Hello Sam!"), device.Screen());
            return device;
        }

        /// <summary>
        /// Clones under the same lock AppHarness holds while adding users and applying changes. The
        /// returned node is detached, so later server writes cannot alter what a test asserts on.
        /// </summary>
        static JsonNode Server(ServerUser user, string key)
        {
            lock (AppHarness.Store)
            {
                return user.Data[key].DeepClone();
            }
        }

        [Fact]
        public void J24_AddReflectionPostsItAndListsIt()
        {
            using var device = SignedIn(out var user);
            device.Tap("REFLECTIONS");
            device.Tap("ADD A REFLECTION");
            // Fields are found by their hint text. The row then reads the chosen tag, a period and
            // the text, which the wait below matches.
            device.Type("What are you grateful for today?", "A sunny walk");
            device.Tap("People");
            device.Tap("SAVE");

            Assert.True(device.WaitForText("People. A sunny walk"), device.Screen());
            // A general reflection is posted under parent_id 9016, the same parent as the general
            // reflection seeded in J25.
            Assert.Contains(Server(user, "reflections").AsArray(), r => (string)r["content"] == "A sunny walk" && (string)r["parent_id"] == "9016");
        }

        [Fact]
        public void J25_EditAQuestReflectionAndDeleteAGeneralOne()
        {
            // Seeds one general reflection in the server's field layout next to the demo copy's
            // quest reflection. After the delete, Assert.Single expects only the edited quest
            // reflection to be left.
            using var device = SignedIn(out var user, data => data["reflections"].AsArray().Add(JsonNode.Parse(
                """{"id":"g","title":"Something I'm grateful for","content":"Sunny day","tags":[],"is_action":false,"is_reflection":true,"parent_id":"9016","group_id":"g","user_id":"1","created":"2024-06-01 10:00:00"}""")));
            device.Tap("REFLECTIONS");
            Assert.Contains("Sunny day", device.Screen());
            // Tapping the quest reflection by its full shown text opens its editor on the Reflect
            // step.
            device.Tap("It went well. It went better than I expected.");
            Assert.True(device.WaitForText("Reflect step of Self-Awareness."), device.Screen());
            device.Type("Write your reflection", "Even better now");
            device.Tap("SAVE");
            Assert.True(device.WaitForText("Self-Awareness L1"), device.Screen());
            Assert.Contains("It went well. Even better now", device.Screen());

            device.Tap("delete");
            device.Tap("Delete");

            // Waits until the deleted text leaves the screen. Then the server must hold only the
            // edited reflection, still in group 1004.
            Assert.True(device.WaitFor(() => !device.Screen().Contains("Sunny day")), device.Screen());
            var reflections = Server(user, "reflections").AsArray();
            Assert.Equal("Even better now", (string)Assert.Single(reflections)["content"]);
            Assert.Equal("1004", (string)reflections[0]["group_id"]);
        }

        [Fact]
        public void J26_ProfileShowsPointsLeaderboardPartnerAndCollections()
        {
            using var device = Profile(out _);
            // Each string is matched whole, newlines included, so the order of those lines on the
            // profile is part of the check.
            foreach (var text in new[] { "460\n320\nYou're in the top 25% this month!\nCurrent leader: 2450", "CURRENT CHAPTER\nAdventurer", "Self-Awareness Master",
                "2 levels to go until sidekick reveal!", "Better Sleep", "You're a Example Co program participant\n[SCHEDULE]\n[LEADERBOARD]" })
            {
                Assert.Contains(text, device.Screen());
            }
        }

        [Fact]
        public void J27_PointsBalanceListsTheHistory()
        {
            using var device = Profile(out _);
            device.Tap("Points");
            // Show More expands the history, and the screen then offers Show Less.
            device.Tap("Show More");

            var screen = device.Screen();
            Assert.Contains("Your points balance", screen);
            Assert.Contains("Reflect: Self-Awareness", screen);
            Assert.Contains("[Show Less]", screen);
        }

        [Fact]
        public void J28_StatusProgressCountsTheLevelsLeft()
        {
            using var device = Profile(out _);
            device.Tap("Skills Quest chapter");

            var screen = device.Screen();
            Assert.Contains("Current status\nAdventurer\nAdventurer status.", screen);
            // The count of levels left and the next status name both come from the demo copy's
            // level statuses.
            Assert.Contains("Complete 8 more levels\nTrailblazer", screen);
        }

        [Fact]
        public void J29_AchievementsBadgesAndSidekicksOpenTheirDetails()
        {
            // With level 6 set to status 2, the achievement's detail shows 57%.
            using var device = Profile(out _, data => data["levels"]["6"]["status"] = 2);
            device.Tap("Self-Awareness Master");
            device.Tap("chevron-down");
            Assert.Contains("You mastered Self-Awareness.", device.Screen());
            Assert.Contains("57%", device.Screen());
            // Back returns to the profile, so each list is opened from there in turn.
            device.Back();
            device.Tap("Mini Quest badges");
            device.Tap("chevron-down");
            Assert.Contains("You completed Better Sleep.", device.Screen());
            device.Back();
            device.Tap("My Sidekicks");
            device.Tap("chevron-down");

            var screen = device.Screen();
            Assert.Contains("Sidekick 2", screen);
            Assert.Contains("\nYour companion for Communicating with Impact.\n", screen);
            Assert.Contains("Complete all levels in the Self-Awareness quest to reveal this sidekick.", screen);
        }

        [Fact]
        public void J29_ASidekickRowOpensItsOwnSidekickWhenAnEarlierOneIsNotListed()
        {
            using var device = Profile(out _, data =>
            {
                // Reopening level 5 and completing levels 7 and 11 leaves Sidekick 2 unlisted. The
                // first row's chevron must then open the sidekick that row shows, not an earlier
                // one.
                data["levels"]["5"]["status"] = 0;
                data["levels"]["7"]["status"] = 2;
                data["levels"]["11"]["status"] = 2;
            });
            device.Tap("My Sidekicks");
            Assert.DoesNotContain("Sidekick 2", device.Screen());
            device.Tap("chevron-down");

            Assert.Contains("\nYour companion for Working Together.\n", device.Screen());
        }

        [Fact]
        public void J30_SuperpowersShowTopAndBottomFiveShareAndProfilePage()
        {
            using var device = Profile(out var user);
            device.Tap("Superpowers");
            Assert.Contains("Creativity", device.Screen());
            device.Tap("BOTTOM 5");
            Assert.Contains("Spirituality", device.Screen());
            device.Tap("icon_share");
            // The share hands the public profile URL out of the app, and Outside records it. The
            // here link then opens the strengths profile as an in-app web page.
            Assert.Contains(device.Outside, o => o.Contains((string)user.Data["user"]["public_profile_url"]));
            device.Tap("here");

            Assert.Contains($"(web page {user.Data["user"]["strengths_profile"]})", device.Screen());
        }

        [Fact]
        public void J31_AnOfferOpensTheEmailComposerWithItsAddress()
        {
            using var device = Profile(out _);
            device.Tap("Book coaching");
            device.Tap("REQUEST SESSION");

            // The request leaves the app as a SENDTO intent with a mailto address and the offer's
            // title, checked by its prefix in Outside.
            Assert.Contains(device.Outside, o => o.StartsWith("android.intent.action.SENDTO mailto:events@example.com A place at a strengths workshop"));
            device.Tap("How it works");
            Assert.True(device.WaitForText("Request a session and a coach replies"), device.Screen());
        }

        [Fact]
        public void J32_AboutMeSharesTheCodeAndSavesNewAnswers()
        {
            using var device = Profile(out var user);
            device.Tap("gear");
            device.Tap("About Me");
            Assert.Contains("Your code: SAM123", device.Screen());
            device.Tap("SHARE CODE");
            Assert.Contains(device.Outside, o => o.EndsWith("SAM123"));
            device.Tap("EDIT MY RESPONSES");
            // The answers are given in order, No and then Relationships. The summary lists both,
            // and the server's quiz holds the new choice.
            device.Tap("No");
            device.Tap("Relationships");

            Assert.True(device.WaitForText("My situation"), device.Screen());
            Assert.Contains("No\nWhat would you most like to improve?\nRelationships", device.Screen());
            Assert.Contains("Relationships", Server(user, "quiz").ToJsonString());
        }

        [Fact]
        public void J33_EditProfileRefusesBadOrTakenEmailsAndSavesValidDetails()
        {
            // The other account is created before signing in, so its email is already taken when
            // it is typed.
            var other = AppHarness.NewDemoUser();
            using var device = Profile(out var user);
            var email = user.Email;
            device.Tap("gear");
            device.Tap("About Me");
            device.Tap("pencil");
            device.Type("Email", "not-an-address");
            device.Tap("SAVE");
            // No wait is needed before this assert, so the format check shows its message straight
            // after SAVE.
            Assert.Contains("Please enter a valid email address.", device.Screen());
            device.Type("Email", other.Email);
            device.Tap("SAVE");
            // The taken address is refused in a dialog that OK closes, leaving the form open for
            // the next edit.
            Assert.True(device.WaitForText("An account with this e-mail address already exists."), device.Screen());
            device.Tap("OK");

            // Prefixing the test's own address keeps the new email unique among the copies.
            device.Type("Email", "renamed-" + email);
            device.Type("First name", "Samuel");
            device.Tap("SAVE");
            Assert.True(device.WaitForText("Your details have been changed."), device.Screen());
            device.Tap("OK");

            Assert.Contains("Samuel\nrenamed-", device.Screen());
            var details = Server(user, "user");
            // The first name entered is stored under the server's username field.
            Assert.Equal(("renamed-" + email, "Samuel"), ((string)details["email"], (string)details["username"]));
        }

        [Fact]
        public void J34_ChangePasswordChecksTheOldOneAndTheNewOneSignsIn()
        {
            ServerUser user;
            // The first device is disposed before the second launch, which signs in with only the
            // new password.
            using (var device = Profile(out user))
            {
                device.Tap("gear");
                device.Tap("About Me");
                device.Tap("pencil");
                device.Tap("Change your password");
                device.Type("Old password", "wrong");
                device.Type("New password", "new#secret");
                device.Tap("SAVE");
                Assert.True(device.WaitForText("Your old password is incorrect"), device.Screen());
                device.Type("Old password", AppHarness.Password);
                device.Tap("SAVE");
                Assert.True(device.WaitForText("Your password has been changed."), device.Screen());
            }

            // Launch stores this email and password as the saved credentials, so reaching HOME
            // shows the new password is accepted.
            using var next = AppHarness.Launch(user.Email, "new#secret");
            Assert.True(next.WaitForText("HOME"), next.Screen());

            // A '#' in the old password is checked whole.
            next.Tap("S");
            next.Tap("gear");
            next.Tap("About Me");
            next.Tap("pencil");
            next.Tap("Change your password");
            next.Type("Old password", "new#secret");
            next.Type("New password", "newer-secret");
            // Success here means the old password was matched including its '#' and the characters
            // after it.
            next.Tap("SAVE");
            Assert.True(next.WaitForText("Your password has been changed."), next.Screen());
        }

        [Fact]
        public void J35_FreemiumUpgradeThroughTheUnpaidStoreChangesNothing()
        {
            ServerUser user;
            // AddUser changes the shared user list, so it runs under the same lock NewDemoUser
            // uses.
            lock (AppHarness.Store)
            {
                // A new account rather than a demo copy, so it starts as Freemium. The Guid keeps
                // its email unique across runs.
                user = AppHarness.Store.AddUser($"new{Guid.NewGuid():N}@example.com", AppHarness.Password, "Pat");
            }
            using var device = AppHarness.Launch(user.Email);
            device.Tap("P");
            Assert.True(device.WaitForText("Hello Pat!"), device.Screen());
            device.Tap("gear");
            device.Tap("Account settings");
            Assert.Contains("Type of account\nFreemium", device.Screen());
            device.Tap("UPGRADE TO SUBSCRIBER");
            Assert.True(device.WaitForText("RESTORE PURCHASES"), device.Screen());

            device.Tap("SUBSCRIBE");
            // Waits for the unpaid subscribe attempt to finish before restoring purchases.
            Assert.True(device.WaitFor(() => !device.Screen().Contains("Preparing...")), device.Screen());
            device.Tap("RESTORE PURCHASES");
            Assert.True(device.WaitForText("There are no prior purchases to be restored."), device.Screen());
            device.Tap("OK");
            device.Back();

            Assert.Contains("Freemium", device.Screen());
            // Nothing bought or restored changed the account: the screen still says Freemium and
            // the server's subscriber flag is false.
            Assert.False((bool)Server(user, "subscriber"));
        }

        [Theory]
        [InlineData(true, 400, false, "Sponsored by Example Co", "Valid to")]
        [InlineData(true, 3, false, "Sponsored by Example Co", "Your sponsorship is expiring soon.")]
        [InlineData(false, -3, false, "Freemium", "Example Co sponsorship expired")]
        [InlineData(false, -3, true, "Subscribed", "You can cancel or change your subscription")]
        [InlineData(true, null, true, "Sponsored by Example Co", "Your sponsorship runs indefinitely")]
        public void AccountTypeFollowsTheUsersData(bool sponsored, int? expiresInDays, bool subscriber, string type, string note)
        {
            using var device = Profile(out _, data =>
            {
                data["partner"]["enabled"] = sponsored;
                // expiresInDays shifts today's date and null clears the expiry. For example, 3
                // gives a date three days ahead and the expiring-soon note, while 400 gives Valid
                // to.
                data["partner"]["expires"] = expiresInDays is int days ? DateTime.Today.AddDays(days).ToString("yyyy-MM-dd") : null;
                data["subscriber"] = subscriber;
                data["subscription"] = subscriber ? "monthly" : null;
            });
            device.Tap("gear");
            device.Tap("Account settings");

            var screen = device.Screen();
            Assert.Contains("Type of account\n" + type, screen);
            // Notes are matched ignoring case.
            Assert.Contains(note, screen, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void J36_PartnerScheduleGoesToItsQuestsAndTheLeaderboardOpens()
        {
            using var device = Profile(out _);
            device.Tap("LEADERBOARD");
            // The leaderboard opens as an in-app web page at the partner's leaderboard URL.
            Assert.True(device.WaitForText("(web page https://example.com/leaderboards/1)"), device.Screen());
            device.Back();
            device.Tap("SCHEDULE");
            Assert.True(device.WaitForText("Week 1: Self-Awareness"), device.Screen());
            device.Tap("GO TO MINI QUESTS");

            // The selected mini quests tab icon in the screen text shows that the tab has
            // switched.
            Assert.True(device.WaitForText("nav_miniquests_selected"), device.Screen());
        }
    }
}
