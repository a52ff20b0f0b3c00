// Stand-in for Android and Java namespaces the code names only in using directives: one real type of each (no members are called) so those usings resolve.
namespace Android.Views.Accessibility
{
    public enum AccessibilityEventTypes { ViewClicked = 1, ViewFocused = 8 }
}

namespace Android.Locations
{
    public sealed class LocationManager : Java.Lang.Object { }
}

namespace Android.Database
{
    public interface ICursor { }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class RoundRectShape : Java.Lang.Object { }
}

namespace Android.Icu.Text
{
    public sealed class ListFormatter : Java.Lang.Object { }
}

namespace Android.Print
{
    public sealed class PrintAttributes : Java.Lang.Object { }
}

namespace Android.Util
{
    public readonly struct SizeF { }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object { }
}

namespace Java.Net
{
    public static class URLEncoder { }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions { }
}
