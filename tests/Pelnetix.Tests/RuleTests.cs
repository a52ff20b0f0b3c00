/*
 * Checks rules that sit below the screens: deep link parsing, the per-user store of pending
 * purchases, sign-in and sign-out through the registered services, and settings that persist past
 * the object. Each test launches a device first, because the services and stored settings come
 * from the running app.
 */
using Microsoft.Extensions.DependencyInjection;
using Pelnetix.Models;
using Pelnetix.Services;
using Xunit;

namespace Pelnetix.Tests
{
    /// <summary>The rules the jobs rest on, outside the screens.</summary>
    public class RuleTests
    {
        [Fact]
        public void DeepLinksParseTabAppAndPageLinks()
        {
            // The custom scheme gives a tab or app link from its first path part. A web link gives
            // Page with its number read as an int, and the trailing path part is ignored. Unknown
            // kinds and plain text both fail.
            Assert.True(DeepLink.TryParse("hodieskills:tab/skills", out var tab));
            Assert.Equal((DeepLinkType.Tab, "skills"), (tab.Type, tab.Id));
            Assert.True(DeepLink.TryParse("hodieskills:app/profile", out var app));
            Assert.Equal(DeepLinkType.App, app.Type);
            Assert.True(DeepLink.TryParse("https://example.com/pages/12/more", out var page));
            Assert.Equal((DeepLinkType.Page, 12), (page.Type, page.IdAsInt));
            Assert.False(DeepLink.TryParse("hodieskills:unknown/1", out _));
            Assert.False(DeepLink.TryParse("not a link", out _));
        }

        [Fact]
        public void PendingPurchasesAreKeptPerUserUntilRemoved()
        {
            using var device = AppHarness.Launch();
            var purchase = new PendingTransactionManager.PurchaseStub("au.com.pelnetix.consumable.level_unlock", "token-1", "order-1", "101");

            // Pending purchases are keyed by user id, so the same purchase is not found for
            // user-b.
            PendingTransactionManager.Add(purchase, "user-a");

            Assert.True(PendingTransactionManager.Has(purchase, "user-a"));
            Assert.False(PendingTransactionManager.Has(purchase, "user-b"));
            var replayed = Assert.Single(PendingTransactionManager.GetPendingPurchases("user-a"));
            // The replayed purchase keeps its token and its level or quest identifier.
            Assert.Equal(("token-1", "101"), (replayed.PurchaseToken, replayed.LevelOrQuestIdentifier));
            PendingTransactionManager.Remove(purchase, "user-a");
            Assert.Empty(PendingTransactionManager.GetPendingPurchases("user-a"));
        }

        [Fact]
        public void SignInStoresTheCredentialsAndSignOutClearsThem()
        {
            using var device = AppHarness.Launch();
            var user = AppHarness.NewDemoUser();
            var auth = device.App.ServiceProvider.GetRequiredService<IAuthManager>();
            var settings = device.App.ServiceProvider.GetRequiredService<ISettings>();

            // A refused sign-in returns an error and leaves no email stored.
            var refused = auth.SignIn(user.Email, "wrong password", CancellationToken.None);
            device.WaitFor(() => refused.IsCompleted);
            Assert.NotNull(refused.Result.Error);
            Assert.Null(settings.Email);

            var signIn = auth.SignIn(user.Email, AppHarness.Password, CancellationToken.None);
            device.WaitFor(() => signIn.IsCompleted);
            Assert.Null(signIn.Result.Error);
            Assert.Equal((user.Email, AppHarness.Password), (settings.Email, settings.Password));

            // Sign-out clears both App.UserData and the stored email and password.
            var signOut = auth.SignOut();
            device.WaitFor(() => signOut.IsCompleted);
            Assert.Null(App.UserData);
            Assert.Equal((null, null), (settings.Email, settings.Password));
        }

        [Fact]
        public void QuestStepReattemptsOutliveTheSettingsObject()
        {
            using var device = AppHarness.Launch();
            // A value set through one Settings object is read back through a new one.
            new Settings().QuestStepsReattempts = new Dictionary<string, int> { ["1002"] = 2 };

            Assert.Equal(2, new Settings().QuestStepsReattempts["1002"]);
        }
    }
}
