/*
 * Applies a strikethrough span over a label's current text.
 */
using Android.Content;
using Android.Text;
using Android.Text.Style;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    /// <summary>
    /// XLabel that can strike its current text through.
    /// </summary>
    public class Label : XLabel
    {
        public Label(Context context) : base(context)
        {
        }

        public void ApplyStrikethrough()
        {
            var text = new SpannableString(Text);
            // The span covers 0 to Text.Length, the whole current text; ExclusiveExclusive leaves
            // text inserted at either end unstruck.
            text.SetSpan(new StrikethroughSpan(), 0, Text.Length, SpanTypes.ExclusiveExclusive);
            TextFormatted = text;
        }
    }
}
