using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Pelnetix.Host;
using Pelnetix.Server;
using Pelnetix.Services;

namespace Pelnetix.Tests
{
    /// <summary>
    /// Runs the app as the start does: the web API stand-in in this process, and the app on a
    /// Device that plays Android's part.
    /// </summary>
    public static class AppHarness
    {
        public const string DemoEmail = "sam@example.com";
        public const string Password = "password";

        private static readonly WebApplication server;
        private static int users;

        static AppHarness()
        {
            server = ServerHost.Start("http://127.0.0.1:0");
            var url = server.Urls.First();
            Environment.SetEnvironmentVariable("PELNETIX_API_BASE_URL", url + "/");
            Environment.SetEnvironmentVariable("LOGDNA_INGESTION_URL", url + "/logs/ingest");
            Environment.SetEnvironmentVariable("PELNETIX_DATA", Directory.CreateTempSubdirectory("pelnetix").FullName);
        }

        public static ServerStore Store => server.Store();

        /// <summary>A new account on the server with the demo user's data, so a test changes no other test's user.</summary>
        public static ServerUser NewDemoUser()
        {
            var data = Store.FindByEmail(DemoEmail).Data.DeepClone().AsObject();
            data["user"]["email"] = $"user{Interlocked.Increment(ref users)}@example.com";
            var user = new ServerUser { Data = data };
            lock (Store)
            {
                Store.Users.Add(user);
            }
            return user;
        }

        /// <summary>
        /// Starts the app with the settings a returning user has (onboarding done, the given stored
        /// credentials, Self-Awareness started or not), and runs it until the launch has finished.
        /// </summary>
        public static Device Launch(string email = null, string password = Password, bool onboarded = true, bool startedSelfAwareness = false)
        {
            var device = new Device();
            // A launch is a new process: the app's static listener lists start empty.
            foreach (var field in typeof(FlowManager).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                (field.GetValue(null) as System.Collections.IList)?.Clear();
            device.CreateApplication();
            _ = new Settings { OnboardingCompleted = onboarded, StartedSelfAwareness = startedSelfAwareness, Email = email, Password = email == null ? null : password };
            device.Launch();
            device.WaitFor(() => !(device.Activity is { } activity && ((WelbeBex.Xplat.UI.Droid.BaseActivity)activity).ContentController is Controllers.LaunchController));
            return device;
        }

        /// <summary>Starts the app signed in as a new copy of the demo user, changed first as given, on the main tabs.</summary>
        public static Device SignedIn(out ServerUser user, bool startedSelfAwareness = false, Action<JsonObject> change = null)
        {
            user = NewDemoUser();
            lock (Store)
            {
                change?.Invoke(user.Data);
            }
            return Launch(user.Email, startedSelfAwareness: startedSelfAwareness);
        }

        /// <summary>The view and every view below it.</summary>
        public static IEnumerable<Android.Views.View> Views(Android.Views.View view) =>
            view is Android.Views.ViewGroup group ? new[] { view }.Concat(Enumerable.Range(0, group.ChildCount).SelectMany(i => Views(group.GetChildAt(i)))) : new[] { view };
    }
}
