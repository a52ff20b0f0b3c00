/*
 * Names icons by string keys and renders them as images sized for the current screen. Image
 * converts a size in density-independent units to pixels. It then asks the icon service, resolved
 * from the app's service provider, for an icon of that pixel size and colour, and passes the
 * screen density to AtScale on the returned image.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using static WelbeBex.Xplat.Bootstrapper;
using WelbeBex.Xplat.UI;

namespace Pelnetix
{
    public static class Icon
    {
        public const string Edit = "pencil";
        public const string Error = "alert-circle";
        public const string Delete = "delete";
        public const string Close = "close";
        public const string ChevronDown = "chevron-down";
        public const string ChevronUp = "chevron-up";
        public const string ChevronLeft = "chevron-left";
        public const string ChevronRight = "chevron-right";
        public const string Refresh = "refresh";
        public const string CheckCircle = "check-circle";
        public const string AddCircle = "plus-circle-outline";
        public const string Clock = "clock-outline";
        public const string Lock = "lock";
        public const string Info = "information";
        public const string Visibility = "eye";
        public const string Help = "help-circle-outline";

        public static Image Image(string iconName, float size, Colour colour)
        {
            var screenDensity = HostInfo.ScreenDensity;
            // The size is rounded to the nearest pixel: 24 at density 2.5 gives 60, and 18 at 1.75
            // gives 31.5, which rounds to 32.
            var pixelSize = (int)Math.Round(size * screenDensity);

            return App.Instance.ServiceProvider.GetRequiredService<global::WelbeBex.Graphics.Icons.XIconService>()
                .Get(iconName, pixelSize, colour).AtScale(screenDensity);
        }
    }
}
