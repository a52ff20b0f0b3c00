/*
 * Drives a simulated device, signed in or launched through AppHarness, across the More pages,
 * quest video, link routing, push tokens and notifications, and log and analytics shipping. Each
 * test taps by visible text or by id, reads device.Screen() as text, and checks device.Outside for
 * intents sent out of the app. FirebaseAnalytics and MixpanelClient keep their records in static
 * lists that last across tests. Anything read from AppHarness.Store is read under a lock on it.
 */
using Firebase.Analytics;
using Firebase.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mixpanel;
using Pelnetix.Controllers;
using Pelnetix.Services;
using WelbeBex.Xplat.UI.Droid;
using Xunit;

namespace Pelnetix.Tests;

// Jobs J37-J40: the More menu and info pages, quest video and in-app links, push, logging and analytics.
public class ContentTests
{
    [Fact]
    public void J37_the_More_menu_opens_a_page_in_the_app_and_a_redirect_in_the_browser()
    {
        using var device = AppHarness.SignedIn(out _);

        device.Tap("tab_more");
        Assert.Contains("Privacy Policy", device.Screen());
        device.Tap("About");
        Assert.True(device.WaitForText("About text."), device.Screen());
        device.Back();
        device.Tap("Help");

        // Help leaves the app, so the check is on the VIEW intent in device.Outside and not on the
        // screen.
        Assert.Contains("android.intent.action.VIEW https://example.com/help", device.Outside);
    }

    [Fact]
    public void J38_a_quest_video_plays_in_the_player_and_a_page_link_opens_its_page()
    {
        using var device = AppHarness.SignedIn(out _);
        device.Tap("SKILLS QUEST");
        device.Tap("COMING UP");

        device.Tap("XControl");
        Assert.IsType<VideoPlayerActivity>(device.Activity);
        Assert.Contains("(video https://example.com/videos/quest6.mp4, playing)", device.Screen());
        device.Tap("icon_close");
        // Closing the player returns to the app's main activity.
        Assert.IsType<App.AppActivity>(device.Activity);

        device.Tap("HOW THIS WORKS");
        device.Tap("SHOW ME");
        device.Tap("Reflect on your mission to complete the level and earn points.");
        Assert.True(device.WaitForText("Every step you complete earns points."), device.Screen());
    }

    [Fact]
    public void Links_go_to_the_tab_or_page_they_name_and_other_addresses_to_the_browser()
    {
        using var device = AppHarness.SignedIn(out _);
        var main = (MainController)((BaseActivity)device.Activity).ContentController;

        // tab/compass selects tab index 2 and tab/reflections index 3 on the main controller.
        App.Instance.HtmlLinkActioned("hodieskills:tab/compass");
        Assert.Equal(2, main.SelectedIndex);
        App.Instance.HtmlLinkActioned("hodieskills:tab/reflections");
        Assert.Equal(3, main.SelectedIndex);
        // The unknown page opens nothing outside the app. After Settle, the only outside intent is
        // the one for the https address.
        App.Instance.HtmlLinkActioned("hodieskills:pages/404");
        App.Instance.HtmlLinkActioned("https://example.com/quests/3");
        device.Settle();
        Assert.Equal(new[] { "android.intent.action.VIEW https://example.com/quests/3" }, device.Outside);
        App.Instance.HtmlLinkActioned("hodieskills:app/profile");
        Assert.True(device.WaitForText("Hello Sam!"), device.Screen());
        device.Tap("close");
        App.Instance.HtmlLinkActioned("hodieskills:pages/5");
        Assert.True(device.WaitForText("About Self-Awareness text."), device.Screen());
    }

    [Fact]
    public void J39_a_new_token_reaches_the_server_and_a_tapped_push_opens_the_app()
    {
        var user = AppHarness.NewDemoUser();
        using var device = AppHarness.Launch();
        FirebaseMessagingService.DeliverNewToken("token-j39");
        // Clears the recorded upload, so the sign-in below is expected to send token-j39 to the
        // server.
        new Settings().DidUploadPushNotificationToken = false;

        device.Tap("LOG IN");
        device.Type("Email", user.Email);
        device.Type("Password", AppHarness.Password);
        device.Tap("LOG IN");
        // Device tokens are read under the store's lock because the server's handlers change them
        // on other threads.
        Assert.True(device.WaitFor(() => { lock (AppHarness.Store) return user.DeviceTokens.Values.Any(t => (string)t["deviceTokenString"] == "token-j39"); }), device.Screen());

        device.Back();
        // Backing out of the root screen leaves no activity. The push below is therefore shown as
        // a notification and must relaunch the app when tapped.
        Assert.Null(device.Activity);
        device.Push("Your mission ends tomorrow");
        Assert.Contains("(notification) Pelnetix: Your mission ends tomorrow", device.Screen());
        device.Tap("Your mission ends tomorrow");

        Assert.True(device.WaitForText("SKILLS QUEST"), device.Screen());
        // Tapping the notification also dismisses it.
        Assert.DoesNotContain("Your mission ends tomorrow", device.Screen());
    }

    [Fact]
    public void J40_full_log_batches_reach_the_ingestion_address_and_screens_and_events_are_recorded()
    {
        // Both lists are static and shared, so they are cleared first so that only this test's
        // events count.
        FirebaseAnalytics.ClearEvents();
        MixpanelClient.ClearMessages();
        using var device = AppHarness.SignedIn(out _);
        device.Tap("tab_more");

        Assert.Contains(FirebaseAnalytics.Events, e => e.Name == "ScreenView" && e.Parameters.GetString("ScreenName") == "More");
        Assert.Contains(MixpanelClient.Messages, m => m.Event == "Home Screen Viewed");

        var marker = Guid.NewGuid().ToString();
        var coreLog = device.App.ServiceProvider.GetRequiredService<ILogger<CoreLog>>();
        // Writes 100 lines through each logger so that full batches form and ship. The marker
        // keeps these lines apart from those of other tests.
        for (var i = 0; i < 100; i++)
        {
            Log.Info($"app {marker}");
            coreLog.LogInformation($"core {marker}");
        }
        // Shipped lines carry the logger's category in brackets: "[Pelnetix]" for Log and
        // "[Pelnetix.CoreLog]" for the ILogger.
        bool Shipped(string line) { lock (AppHarness.Store) return AppHarness.Store.LogLines.Any(l => (string)l["line"] == line); }
        Assert.True(device.WaitFor(() => Shipped($"[Pelnetix] app {marker}") && Shipped($"[Pelnetix.CoreLog] core {marker}"), 10));
    }
}
