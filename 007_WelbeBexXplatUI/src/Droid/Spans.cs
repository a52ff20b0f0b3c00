/*
 * Text spans that set a typeface on a range of text. A TypefaceSpan built from a Font also applies
 * that font's size, in sp, whenever the text is drawn or measured.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// Sets a range of text in a font: its typeface and size.
    /// </summary>
    public class TypefaceSpan : Android.Text.Style.TypefaceSpan
    {
        readonly Font font;

        public TypefaceSpan(Font font) : base((Typeface)font) { this.font = font; }

        public TypefaceSpan(string family) : base(family) { }

        public TypefaceSpan(Parcel src) : base(src) { }

        protected TypefaceSpan(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void UpdateDrawState(TextPaint ds)
        {
            base.UpdateDrawState(ds);
            ApplySize(ds);
        }

        public override void UpdateMeasureState(TextPaint paint)
        {
            base.UpdateMeasureState(paint);
            ApplySize(paint);
        }

        /// <summary>
        /// Size is applied to both the draw paint and the measure paint, so layout measures the
        /// text at the size it is drawn with. Spans made from a family name, a parcel or a Java
        /// reference have no font and keep the paint's size.
        /// </summary>
        void ApplySize(TextPaint paint)
        {
            if (font != null)
            {
                paint.TextSize = font.Size.Value.sp();
            }
        }
    }

    /// <summary>
    /// Sets a range of text in a typeface.
    /// </summary>
    public class CustomTypefaceSpan : Android.Text.Style.TypefaceSpan
    {
        public CustomTypefaceSpan(Typeface typeface) : base(typeface) { }
    }
}
