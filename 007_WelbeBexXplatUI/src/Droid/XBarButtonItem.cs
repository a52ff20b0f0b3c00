/*
 * Describes a navigation-bar button and builds its Android view on demand: the custom view if set,
 * else an image button, else a text button. The built buttons are created once and kept. Later
 * Title and Image changes therefore update them in place, and their taps keep raising this item's
 * Actioned.
 */
using Android.Content;
using Android.Views;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// A button of the navigation bar: a custom view, or else an image or a title that raises
    /// Actioned when tapped.
    /// </summary>
    public class XBarButtonItem
    {
        string title;
        Image image;
        XImageButton imageButton;
        XTextButton textButton;

        public event EventHandler Actioned;

        public IView CustomView { get; set; }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                if (textButton != null)
                {
                    textButton.Text = value;
                }
            }
        }

        public Image Image
        {
            get => image;
            set
            {
                image = value;
                if (imageButton != null)
                {
                    imageButton.Image = value;
                }
            }
        }

        internal View NativeView(Context context, Colour tint)
        {
            if (CustomView != null)
            {
                return CustomView.AsNative();
            }
            if (Image != null)
            {
                if (imageButton == null)
                {
                    imageButton = new XImageButton(context) { Image = Image, ContentDescription = Title };
                    // The sender passed on is this item, not the inner button.
                    imageButton.Actioned += (sender, e) => Actioned?.Invoke(this, EventArgs.Empty);
                }
                return imageButton;
            }
            if (textButton == null)
            {
                textButton = new XTextButton(context) { Text = Title };
                textButton.Actioned += (sender, e) => Actioned?.Invoke(this, EventArgs.Empty);
            }
            // The tint is applied on every call, so a bar reconfigured with a new tint recolours
            // the text button; the image button is not tinted here.
            textButton.TextColour = textButton.HighlightedTextColour = tint;
            return textButton;
        }
    }
}
