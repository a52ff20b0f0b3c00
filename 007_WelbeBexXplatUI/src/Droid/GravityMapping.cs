/*
 * Turns a horizontal and a vertical gravity into one Android GravityFlags value by OR-ing one flag
 * per axis. Unlisted values fall back to Left and Top; for example, Center with Bottom gives
 * CenterHorizontal | Bottom.
 */
using Android.Views;

namespace WelbeBex.Xplat.UI.Droid
{
    static class GravityMapping
    {
        public static GravityFlags Of(HorizontalGravity horizontal, VerticalGravity vertical) => (horizontal switch
        {
            HorizontalGravity.Center => GravityFlags.CenterHorizontal,
            HorizontalGravity.Right => GravityFlags.Right,
            HorizontalGravity.Fill => GravityFlags.FillHorizontal,
            _ => GravityFlags.Left,
        }) | (vertical switch
        {
            VerticalGravity.Center => GravityFlags.CenterVertical,
            VerticalGravity.Bottom => GravityFlags.Bottom,
            _ => GravityFlags.Top,
        });
    }
}
