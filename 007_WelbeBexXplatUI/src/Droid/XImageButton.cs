/*
 * An ImageButton behind the IImageButton interface. Image and ScaleMode map to the drawable and
 * scale type, Click is raised again as Actioned, and IsHidden maps to Gone and Visible.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// A tappable image; HighlightedImage shows while it is pressed.
    /// </summary>
    public class XImageButton : ImageButton, IImageButton
    {
        Image image;
        ImageScaleMode scaleMode;

        public XImageButton(Context context) : base(context)
        {
            // Clearing the background drops the platform's button frame so only the image shows;
            // BackgroundColour reads Transparent until a colour is set.
            Background = null;
            ScaleMode = ImageScaleMode.AspectFit;
            Click += (sender, e) => Actioned?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Actioned;

        public Image Image
        {
            get => image;
            set
            {
                image = value;
                SetImageDrawable(value?.ToDrawable());
            }
        }

        public Image HighlightedImage { get; set; }

        public ImageScaleMode ScaleMode
        {
            get => scaleMode;
            set
            {
                scaleMode = value;
                // Uses XImageView's mapping, so both views scale images the same way.
                SetScaleType(XImageView.ScaleTypeOf(value));
            }
        }

        public bool IsEnabled
        {
            get => Enabled;
            set => Enabled = value;
        }

        public Colour BackgroundColour
        {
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
