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
            // The spacing is 1 sp divided by Kern, so a larger Kern gives tighter spacing; a Kern
            // of zero divides by zero.
            tp.LetterSpacing = 1.sp () / Kern;
        }
    }
}
