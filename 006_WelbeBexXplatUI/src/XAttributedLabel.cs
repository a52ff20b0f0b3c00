/*
 * Android label that shows XAttributedText, can shrink its font so the text fits the view's width,
 * and forwards clicks on its link spans as one LinkActioned event. Setting AttributedText moves
 * link hooks from the old text to the new one and stores a SpannableString copy, sized to the
 * label's Font once one has been set. fittedWidth is the state shared by the setters and
 * OnPreDraw: resetting it to -1 forces the next draw to refit.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using Java.Lang;

namespace WelbeBex.Xplat.UI
{
    using Droid;

    public class XAttributedLabel : XLabel, IAttributedLabel
    {
        /// <summary>
        /// Until Font is set through this property, AttributedText keeps the text's own sizes
        /// instead of applying the label's Font size.
        /// </summary>
        private bool hasSetFont;

        /// <summary>
        /// Width the text was last fitted to before a draw; -1 when the text must be fitted again.
        /// </summary>
        private float fittedWidth = -1;

        public new Font Font 
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                hasSetFont = true;
                fittedWidth = -1;
            }
        }

        public virtual XAttributedText AttributedText
        {
            get
            {
                if (TextFormatted is XAttributedText attributedTextFormatted)
                {
                    return attributedTextFormatted;
                }
                else if (TextFormatted is ISpannable spannable)
                {
                    return new XAttributedText(spannable);
                }
                else
                {
                    return new XAttributedText();
                }
            }
            set
            {
                // Link spans of the old text are unhooked first so a replaced text no longer
                // raises LinkActioned.
                if (TextFormatted is ISpannable spannable)
                {
                    RemoveLinkActions(spannable);
                }

                // Spans are hooked on the given object; the SpannableString copy stored below
                // holds the same span objects, so clicks still reach this label.
                AddLinkActions(value);
                fittedWidth = -1;

                if (value == null)
                {
                    TextFormatted = null;
                }
                else if (Font == null || !hasSetFont)
                {
                    TextFormatted = new SpannableString(value);
                }
                else if (AdjustsFontSizeToFitWidth)
                {
                    // Shrinks from the Font size one step at a time until the measured width fits
                    // WidthFloat, then sets that size over the whole text.
                    TextFormatted = new SpannableString(value.WithFontSize(value.FontSizeThatFitsWidth(Font, this.WidthFloat).Value));
                }
                else
                {
                    // The label's Font size is set as an absolute size span over the whole text.
                    TextFormatted = new SpannableString(value.WithFontSize(Font.Size.Value));
                }
            }
        }

        public XAttributedLabel(Context context) : base(context)
        {
            BackgroundColour = Colour.Transparent;
            MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
        }

        /// <summary>
        /// Fits the text again before a draw when the width changed or the text or font was set,
        /// so the size follows width changes after layout.
        /// </summary>
        public override bool OnPreDraw()
        {
            // E.g. after a reset to -1, a 320-wide label refits once and records 320, so later
            // draws at 320 skip fitting.
            if (AdjustsFontSizeToFitWidth && this.WidthFloat != fittedWidth)
            {
                fittedWidth = this.WidthFloat;
                // Setting TextFormatted directly bypasses the AttributedText setter, so link hooks
                // are left as they are.
                TextFormatted = new SpannableString(AttributedText.WithFontSize(AttributedText.FontSizeThatFitsWidth(Font, this.WidthFloat).Value));
            }

            return base.OnPreDraw();
        }

        private void RemoveLinkActions(ISpannable spannable)
        {
            if (spannable is null)
            {
                return;
            }

            var spans = spannable.GetSpans(0, spannable.Length(), Java.Lang.Class.FromType(typeof(URLSpan)));
            foreach (var span in spans)
            {
                if (span is LinkTextAttachment link)
                {
                    link.Actioned -= LinkSpan_Actioned;
                }
            }
        }

        private void AddLinkActions(ISpannable spannable)
        {
            if (spannable is null)
            {
                return;
            }

            var spans = spannable.GetSpans(0, spannable.Length(), Java.Lang.Class.FromType(typeof(URLSpan)));
            foreach (var span in spans)
            {
                if (span is LinkTextAttachment link)
                {
                    link.Actioned += LinkSpan_Actioned;
                }
            }
        }

        private void LinkSpan_Actioned(Uri uri)
        {
            LinkActioned?.Invoke(uri);
        }

        public void SetLinkTextColour(Colour color)
        {
            SetLinkTextColor(color);
        }

        public bool AdjustsFontSizeToFitWidth
        {
            get; set;
        }

        public event Action<Uri> LinkActioned;
    }
}
