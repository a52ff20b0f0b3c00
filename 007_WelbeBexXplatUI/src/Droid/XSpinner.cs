/*
 * An activity indicator built on an indeterminate Android ProgressBar. Start and Stop only toggle
 * visibility, so IsHidden and Start/Stop are two views of the same Visibility state, and a new
 * spinner stays hidden until Start.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// An activity indicator: shown and spinning between Start and Stop, hidden otherwise.
    /// </summary>
    public class XSpinner : ProgressBar, ISpinner
    {
        Colour colour = Colour.Black;

        public XSpinner(Context context) : base(context)
        {
            Indeterminate = true;
            Visibility = ViewStates.Gone;
        }

        public Colour Colour
        {
            get => colour;
            set
            {
                // The colour is kept in a field so the getter can return it; it is not read back
                // from the tint list.
                colour = value;
                IndeterminateTintList = ColorStateList.ValueOf(value);
            }
        }

        public void Start() => Visibility = ViewStates.Visible;

        public void Stop() => Visibility = ViewStates.Gone;

        public Colour BackgroundColour
        {
            // Only a plain ColorDrawable reads back as a colour; any other background, or none,
            // reads as Transparent.
            get => Background as ColorDrawable ?? Colour.Transparent;
            set => Background = value;
        }

        public bool IsHidden
        {
            get => Visibility == ViewStates.Gone;
            set => Visibility = value ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
