using Android.Graphics;
using Android.Text.Style;

namespace WelbeBex.Xplat.UI.Droid
{
    internal class KernTextAttachment : CharacterStyle
    {
        readonly float Kern;

        public KernTextAttachment(float kern) {
            Kern = kern;
        }

        public override void UpdateDrawState(Android.Text.TextPaint tp)
        {
            // Kern is in sp; it is converted to pixels and expressed in ems of the current text size,
            // so a larger Kern gives wider spacing and a Kern of zero gives no extra spacing.
            tp.LetterSpacing = Kern * 1.sp () / tp.TextSize;
        }
    }
}
