/*
 * Span that moves the spanned text off its baseline by an offset converted with sp().
 */
using Android.Graphics;
using Android.Text.Style;

namespace WelbeBex.Xplat.UI.Droid
{
    internal class BaselineOffsetTextAttachment : CharacterStyle
    {
        readonly float Offset;

        public BaselineOffsetTextAttachment(float offset) {
            Offset = offset;
        }

        public override void UpdateDrawState(Android.Text.TextPaint tp)
        {
            // Negated because a positive TextPaint baseline shift moves text down.
            tp.BaselineShift = -Offset.sp();
        }
    }
}
