/*
 * Span that makes the spanned text use a given Font for both drawing and measuring, setting the
 * paint's typeface and a text size converted with sp().
 */
using System;

using Android.Graphics;
using Android.OS;
using Android.Text.Style;

namespace WelbeBex.Xplat.UI.Droid
{
    internal class FontTextAttachment : TypefaceSpan {
        readonly Font _font;

        public FontTextAttachment(Font font) : base(string.Empty) {
            _font = font;
        }

        public FontTextAttachment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer) { }

        public FontTextAttachment(Parcel src) : base(src) { }

        public FontTextAttachment(string family) : base(family) { }

        public override void UpdateDrawState(Android.Text.TextPaint ds) {
            ApplyTypeface(ds, _font);
        }

        /// <summary>
        /// Measuring with the same typeface and size as drawing keeps layout widths and line
        /// heights in step with what is drawn.
        /// </summary>
        public override void UpdateMeasureState(Android.Text.TextPaint paint) {
            ApplyTypeface(paint, _font);
        }

        static void ApplyTypeface(Paint paint, Font f) {
            paint.SetTypeface (f);
            paint.TextSize = f.Size.Value.sp ();
        }
    }
}
