/*
 * Holds shared layout sizes converted from dp to pixels, plus a small-screen flag, all computed
 * once when the class is first used.
 */
using WelbeBex.Xplat.UI.Droid;
using WelbeBex.Xplat;

namespace Pelnetix
{
    public static class Constants
    {

        public static readonly int Padding = DroidExtensions.dp(24);
        public static readonly int Padding2 = DroidExtensions.dp(16);
        /// <summary>
        /// Derived from Padding declared above; if dp(24) gives 48 px, PaddingDoubled is 96 and
        /// PaddingHalfed is 24, and integer division drops any remainder.
        /// </summary>
        public static readonly int PaddingDoubled = Padding * 2;
        public static readonly int PaddingHalfed = Padding / 2;


        /// <summary>
        /// Not readonly, so it can be reassigned. It reads Bootstrapper.HostInfo at first use of
        /// Constants, so the host info must be available by then.
        /// </summary>
        public static bool SmallScreen = Bootstrapper.HostInfo.ScreenHeightPoints < 680;

    }
}
