/*
 * An Android Button whose look is rebuilt from stored fields. Every colour, border or radius
 * setter stores its value and calls ApplyColours, which makes a new pressed/default text
 * ColorStateList and a new GradientDrawable background. Taps are reported as Actioned. Font,
 * MaximumLines and HorizontalGravity are applied straight to the Button.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// A tappable text with a rounded, optionally bordered background; colours change while it is
    /// pressed (Highlighted*).
    /// </summary>
    public class XTextButton : Button, ITextButton
    {
        /// <summary>
        /// ApplyColours needs all these values every time it rebuilds, so each one is kept in a
        /// field rather than read back from the view.
        /// </summary>
        Font font;
        Colour textColour = Colour.Black;
        Colour highlightedTextColour = Colour.Black;
        Colour backgroundColour = Colour.Transparent;
        Colour highlightedBackgroundColour = Colour.Transparent;
        Colour borderColour = Colour.Transparent;
        int borderWidth;
        float cornerRadius;
        int maximumLines;
        HorizontalGravity horizontalGravity = HorizontalGravity.Center;

        public XTextButton(Context context) : base(context)
        {
            Click += (sender, e) => Actioned?.Invoke(this, EventArgs.Empty);
            // Applies the defaults at once: black text and a transparent background with no border
            // or rounding.
            ApplyColours();
        }

        public event EventHandler Actioned;

        public Font Font
        {
            get => font;
            set
            {
                font = value;
                Typeface = value;
                if (value != null)
                {
                    // The size is set in sp, so it scales with the user's font size setting.
                    SetTextSize(ComplexUnitType.Sp, value.Size.Value);
                }
            }
        }

        public Colour TextColour { get => textColour; set { textColour = value; ApplyColours(); } }
        public Colour HighlightedTextColour { get => highlightedTextColour; set { highlightedTextColour = value; ApplyColours(); } }
        public Colour BackgroundColour { get => backgroundColour; set { backgroundColour = value; ApplyColours(); } }
        public Colour HighlightedBackgroundColour { get => highlightedBackgroundColour; set { highlightedBackgroundColour = value; ApplyColours(); } }
        public Colour BorderColour { get => borderColour; set { borderColour = value; ApplyColours(); } }
        public int BorderWidth { get => borderWidth; set { borderWidth = value; ApplyColours(); } }
        public float CornerRadius { get => cornerRadius; set { cornerRadius = value; ApplyColours(); } }

        public bool IsEnabled
        {
            get => Enabled;
            set => Enabled = value;
        }

        public bool IsHidden
        {
            get => Visibility == ViewStates.Gone;
            set => Visibility = value ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// 0 means as many lines as the text needs.
        /// </summary>
        public int MaximumLines
        {
            get => maximumLines;
            set
            {
                maximumLines = value;
                // 0 or a negative value becomes int.MaxValue, so the text takes as many lines as
                // it needs.
                SetMaxLines(value > 0 ? value : int.MaxValue);
            }
        }

        public HorizontalGravity HorizontalGravity
        {
            get => horizontalGravity;
            set
            {
                horizontalGravity = value;
                // Only the horizontal part is configurable here; text is always centred
                // vertically.
                Gravity = GravityMapping.Of(value, VerticalGravity.Center);
            }
        }

        void ApplyColours()
        {
            // Android picks the first state set that matches. The empty set matches every state,
            // so it must come last; placed first, the pressed colour would never show.
            var pressed = new[] { global::Android.Resource.Attribute.StatePressed };
            SetTextColor(new ColorStateList(new[] { pressed, Array.Empty<int>() }, new[] { highlightedTextColour.ToArgb(), textColour.ToArgb() }));

            var background = new GradientDrawable();
            background.SetCornerRadius(cornerRadius);
            background.SetColor(backgroundColour);
            // A stroke of width 0 draws nothing, which is why the defaults show no border.
            background.SetStroke(borderWidth, borderColour);
            Background = background;
        }
    }
}
