/*
 * Drives the app on a Device through launch, onboarding, sign-up, registration, log in, password
 * reset, log out and the dashboard. Each test checks both the text on screen and the records in
 * AppHarness.Store. Every Device is disposed with using, so each launch starts clean. Settings
 * carries state across launches: tests write it before a launch and read a fresh instance
 * afterwards to see what the app stored. The server address comes from the PELNETIX_API_BASE_URL
 * environment variable, which J01 points at a closed port for a moment.
 */
using System.Net;
using System.Net.Sockets;
using Pelnetix.Controllers;
using Pelnetix.Host;
using Pelnetix.Services;
using WelbeBex.Xplat.UI.Droid;
using Xunit;

namespace Pelnetix.Tests
{
    /// <summary>Jobs J01-J09: launch, onboarding, sign-up, registration, log in, forgot password, log out, dashboard.</summary>
    public class GettingInTests
    {
        [Fact]
        public void J01_AFailedLoadShowsRetryAndRetryLoadsOnceTheServerIsBack()
        {
            // The store is touched before PELNETIX_API_BASE_URL is read, so any setup the harness
            // runs on first use has already happened and the saved URL is the one the finally
            // block restores.
            _ = AppHarness.Store;
            var serverUrl = Environment.GetEnvironmentVariable("PELNETIX_API_BASE_URL");
            // Starting a listener on port 0 makes the OS assign a free loopback port, and stopping
            // it frees that port again, which leaves an address where connections are refused.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closed.Stop();
            using var device = new Device();
            device.CreateApplication();
            // The object is thrown away because the setter alone stores the flag. J03 reads the
            // value back through a new Settings, so the store is shared. With onboarding not
            // completed, a successful load lands on the onboarding panel (NEXT).
            _ = new Settings { OnboardingCompleted = false };

            // Only the launch sees the closed port. The finally block restores the real URL even
            // if an assertion throws, so Retry and later tests reach the server.
            Environment.SetEnvironmentVariable("PELNETIX_API_BASE_URL", $"http://127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}/");
            try
            {
                device.Launch();
                Assert.True(device.WaitForText("Retry"), device.Screen());
                Assert.Contains("We’re loading your data", device.Screen());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELNETIX_API_BASE_URL", serverUrl);
            }

            // Retry reloads with the restored URL. Seeing NEXT proves both that the reload worked
            // and that the onboarding flag set above took effect.
            device.Tap("Retry");
            Assert.True(device.WaitForText("NEXT"), device.Screen());
        }

        [Fact]
        public void J02_StoredCredentialsSignInAtLaunchAndRefusedOnesOpenSignUp()
        {
            // The first device is disposed before the second launch, so the two launches don't
            // share a running app.
            using (var device = AppHarness.SignedIn(out var user))
            {
                Assert.Contains("HOME", device.Screen());
                Assert.Equal(user.Email, App.UserData.User.Email);
            }

            // An email the store doesn't know makes the stored-credential sign-in fail at launch,
            // and the app falls back to the sign-up screen.
            using var refused = AppHarness.Launch("nobody@example.com");
            Assert.Contains("SIGN ME UP!", refused.Screen());
        }

        [Fact]
        public void J03_OnboardingPanelsGoOnWithNextAndSkipFinishesIt()
        {
            using var device = AppHarness.Launch(onboarded: false);
            Assert.True(device.WaitForText("NEXT"), device.Screen());

            device.Tap("NEXT");
            // Each NEXT moves to the next panel, and the panel's video shows in the screen text as
            // playing.
            Assert.True(device.WaitForText("onboarding1.mp4, playing"), device.Screen());
            device.Tap("NEXT");
            Assert.True(device.WaitForText("onboarding2.mp4, playing"), device.Screen());
            device.Tap("SKIP");

            Assert.True(device.WaitForText("SIGN ME UP!"), device.Screen());
            // SKIP stores the completed flag, read here through a fresh Settings.
            Assert.True(new Settings().OnboardingCompleted);
        }

        [Fact]
        public void J04_SignUpChecksTheFieldsThenTheServer()
        {
            using var device = AppHarness.Launch();
            device.Tap("SIGN ME UP!");
            // Fields are checked before any server call: email first, then password. Typing clears
            // the email error and the next tap brings it back for an invalid address.
            Assert.Contains("Please enter a valid email address.", device.Screen());
            device.Type("Email", "not an address");
            Assert.DoesNotContain("Please enter a valid email address.", device.Screen());
            device.Tap("SIGN ME UP!");
            Assert.Contains("Please enter a valid email address.", device.Screen());
            device.Type("Email", AppHarness.DemoEmail);
            device.Tap("SIGN ME UP!");
            Assert.Contains("Please enter a password.", device.Screen());

            device.Type("Password", "secret123");
            device.Tap("SIGN ME UP!");
            // Only once both fields pass is the server asked. DemoEmail already has an account, so
            // the server refuses it and the app shows a dialog.
            Assert.True(device.WaitForText("An account with this e-mail address already exists."), device.Screen());
            device.Tap("OK");
            device.Type("Email", "j04@example.com");
            device.Tap("SIGN ME UP!");

            Assert.True(device.WaitForText("Let's get started setting up your account"), device.Screen());
            // Passing sign-up only opens registration. The account doesn't exist until J05's
            // answers are given.
            Assert.Null(AppHarness.Store.FindByEmail("j04@example.com"));
        }

        [Fact]
        public void J05_RegistrationCreatesTheAccountWithTheAnswers()
        {
            using var device = AppHarness.Launch();
            device.Type("Email", "j05@example.com");
            device.Type("Password", "secret123");
            device.Tap("SIGN ME UP!");
            Assert.True(device.WaitForText("First name"), device.Screen());
            device.Type("First name", "Alex");
            device.Tap("NEXT");
            Assert.True(device.WaitForText("Do you manage other people?"), device.Screen());
            // No leads to the improvement question, and Focus is the answer checked below in the
            // stored quiz and in About Me.
            device.Tap("No");
            device.Tap("Focus");

            Assert.True(device.WaitForText("HOME"), device.Screen());
            var user = AppHarness.Store.FindByEmail("j05@example.com");
            // The typed first name is stored as user.username in the server's JSON.
            Assert.Equal("Alex", (string)user.Data["user"]["username"]);
            Assert.Contains("Focus", user.Data["quiz"].ToJsonString());
            // The tapped letter is the first letter of the name typed above.
            device.Tap("A");
            device.Tap("gear");
            device.Tap("About Me");
            Assert.True(device.WaitForText("What would you most like to improve?"), device.Screen());
            Assert.Contains("Focus", device.Screen());
        }

        [Fact]
        public void J06_LogInRefusesAWrongPasswordThenOpensTheMainTabs()
        {
            var user = AppHarness.NewDemoUser();
            using var device = AppHarness.Launch();
            device.Tap("LOG IN");
            device.Type("Email", user.Email);
            device.Type("Password", "wrong password");
            device.Tap("LOG IN");
            Assert.True(device.WaitForText("No user matching the supplied credentials could be found."), device.Screen());

            // Only the password is retyped, so the email field keeps its value after the error
            // dialog is dismissed.
            device.Tap("OK");
            device.Type("Password", AppHarness.Password);
            device.Tap("LOG IN");

            Assert.True(device.WaitForText("HOME"), device.Screen());
            // A successful log in stores the email in Settings, which a later launch uses to sign
            // in on its own.
            Assert.Equal(user.Email, new Settings().Email);
        }

        [Fact]
        public void J07_ForgotPasswordSendsTheResetEmail()
        {
            var user = AppHarness.NewDemoUser();
            using var device = AppHarness.Launch();
            device.Tap("LOG IN");
            device.Tap("Forgot password?");
            device.Type("Email", "nobody@example.com");
            device.Tap("SEND EMAIL");
            // An unknown address gets an error dialog, and the second attempt uses an address the
            // store knows.
            Assert.True(device.WaitForText("An error has occured while trying to reset the password"), device.Screen());

            device.Tap("OK");
            device.Type("Email", user.Email);
            device.Tap("SEND EMAIL");

            Assert.True(device.WaitForText("The email has been sent."), device.Screen());
            // Outbox holds (email, kind) pairs for each mail the store sent.
            Assert.Contains((user.Email, "password_reset"), AppHarness.Store.Outbox);
        }

        [Fact]
        public void J08_LogOutReturnsToSignUpAndANewStartStaysSignedOut()
        {
            using (var device = AppHarness.SignedIn(out _))
            {
                device.Tap("S");
                device.Tap("gear");
                device.Tap("Log out");
                Assert.True(device.WaitForText("SIGN ME UP!"), device.Screen());
            }

            // A new device starts after the first is disposed. Log out must have cleared the
            // stored email, or this launch would sign in again.
            using var again = new Device();
            again.Start();
            Assert.True(again.WaitForText("SIGN ME UP!"), again.Screen());
            Assert.Null(new Settings().Email);
        }

        [Fact]
        public void J09_DashboardUploadsTheTokenOnceResendsTheMailAndSwitchesTabs()
        {
            var user = AppHarness.NewDemoUser();
            // An unvalidated account makes the dashboard show the confirm-email prompt used below.
            user.Data["user"]["validated"] = false;
            // Launches with stored credentials. On first use, StartedSelfAwareness is false, which
            // shows "Begin your skills quest!", and the upload flag is cleared so the token is
            // sent. Otherwise the upload flag keeps whatever the first run stored.
            Device Start(bool firstUse)
            {
                var device = new Device();
                device.CreateApplication();
                var settings = new Settings { OnboardingCompleted = true, Email = user.Email, Password = AppHarness.Password, StartedSelfAwareness = !firstUse };
                if (firstUse)
                {
                    settings.DidUploadPushNotificationToken = false;
                }
                device.Launch();
                Assert.True(device.WaitForText("HOME"), device.Screen());
                return device;
            }
            // Reads the selected tab from the activity's MainController. The casts throw if the
            // screen shown isn't the main tabs.
            int Tab(Device device) => ((MainController)((BaseActivity)device.Activity).ContentController).SelectedIndex;

            using (var device = Start(firstUse: true))
            {
                Assert.Contains("Begin your skills quest!", device.Screen());
                // Exactly one token reached the server, and it equals the native push token held
                // in Settings.
                Assert.Equal(new Settings().NativePushToken, (string)Assert.Single(user.DeviceTokens).Value["deviceTokenString"]);
                device.Tap("Confirm your email address to earn 100 bonus points");
                device.Tap("RESEND VALIDATION EMAIL");
                Assert.True(device.WaitForText("Check your inbox"), device.Screen());
                Assert.Contains((user.Email, "validation"), AppHarness.Store.Outbox);
                device.Tap("OK");
                device.Tap("GET STARTED");
                Assert.Equal(1, Tab(device));
            }

            // The tokens are cleared so the final Assert.Empty proves the second launch uploaded
            // nothing.
            user.DeviceTokens.Clear();
            using (var device = Start(firstUse: false))
            {
                Assert.Contains("CONTINUE MY MISSION", device.Screen());
                device.Tap("Skills Quest");
                Assert.Equal(1, Tab(device));
                device.Tap("HOME");
                device.Tap("Mini Quests");
                Assert.Equal(2, Tab(device));
            }
            Assert.Empty(user.DeviceTokens);
        }
    }
}
