using Xunit;

namespace Pelnetix.Tests
{
    /// <summary>Jobs J01-J09: launch, onboarding, sign-up, registration, log in, forgot password, log out, dashboard.</summary>
    public class GettingInTests
    {
        [Fact]
        public void J01_LaunchLoadsTheAppDataAndMovesOn()
        {
            using var device = AppHarness.Launch(onboarded: false);

            Assert.True(device.WaitForText("NEXT"), device.Screen());
        }
    }
}
