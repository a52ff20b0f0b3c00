/*
 * An EditText that exposes framework-style properties. The colour getters read Android's current
 * text and hint colours back, and every edit is reported again as TextChanged carrying the whole
 * new text. A new field starts single-line.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// An editable text with a placeholder; TextChanged reports each new text.
    /// </summary>
    public class XTextField : EditText
    {
        bool isMultiLine;

        public XTextField(Context context) : base(context)
        {
            // Set through the property so that the field and the Android single-line state agree
            // from the start.
            IsMultiLine = false;
            // Forwards Android's event. The new event below hides it, so code holding the view as
            // an EditText still gets Android's own arguments.
            base.TextChanged += (sender, e) => TextChanged?.Invoke(this, new TextChangedEventArgs(Text));
        }

        public new event EventHandler<TextChangedEventArgs> TextChanged;

        public bool IsMultiLine
        {
            get => isMultiLine;
            set
            {
                isMultiLine = value;
                SetSingleLine(!value);
            }
        }

        public Colour TextColour
        {
            get => Colour.FromArgb(CurrentTextColor.ToArgb());
            set => SetTextColor(value);
        }

        public string PlaceholderText
        {
            get => Hint;
            set => Hint = value;
        }

        public Colour PlaceholderTextColour
        {
            get => Colour.FromArgb(CurrentHintTextColor.ToArgb());
            set => SetHintTextColor(value);
        }

        public Colour BackgroundColour
        {
            // The default EditText background is not a ColorDrawable, so it reads as Transparent.
            get => Background as ColorDrawable ?? Colour.Transparent;
            set => Background = value;
        }
    }
}
