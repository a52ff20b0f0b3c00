// Stand-in for Android.Text.Style (Mono.Android): span objects keep their settings; ClickableSpan/URLSpan click as Android's do.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
        protected CharacterStyle() { }

        protected CharacterStyle(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract void UpdateDrawState(TextPaint tp);
    }

    public abstract class MetricAffectingSpan : CharacterStyle
    {
        protected MetricAffectingSpan() { }

        protected MetricAffectingSpan(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract void UpdateMeasureState(TextPaint textPaint);
    }

    public class TypefaceSpan : MetricAffectingSpan
    {
        /// <summary>
        /// A span made from a family name alone changes nothing when drawn here, since only a
        /// Typeface is applied; Android applies the named family.
        /// </summary>
        public TypefaceSpan(string family) { Family = family; }

        public TypefaceSpan(Typeface typeface) { Typeface = typeface; Family = typeface?.Name; }

        /// <summary>
        /// The parcel is ignored, so Family and Typeface stay null.
        /// </summary>
        public TypefaceSpan(Parcel src) { }

        protected TypefaceSpan(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Family { get; }

        public Typeface Typeface { get; }

        public override void UpdateDrawState(TextPaint ds) { if (Typeface != null) ds.SetTypeface(Typeface); }

        public override void UpdateMeasureState(TextPaint paint) { if (Typeface != null) paint.SetTypeface(Typeface); }
    }

    public abstract class ClickableSpan : CharacterStyle
    {
        protected ClickableSpan() { }

        protected ClickableSpan(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract void OnClick(View widget);

        public override void UpdateDrawState(TextPaint ds)
        {
            ds.Color = new Color(ds.LinkColor);
            ds.UnderlineText = true;
        }
    }

    /// <summary>A link span: clicking it starts a VIEW intent for its address (recorded in Activity.StartedIntents).</summary>
    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url) { URL = url; }

        public string URL { get; }

        public override void OnClick(View widget) => widget.Context.StartActivity(new Intent(Intent.ActionView, Net.Uri.Parse(URL)));
    }

    public class UnderlineSpan : CharacterStyle
    {
        public override void UpdateDrawState(TextPaint ds) => ds.UnderlineText = true;
    }

    public class StrikethroughSpan : CharacterStyle
    {
        public override void UpdateDrawState(TextPaint ds) => ds.StrikeThruText = true;
    }

    public class AbsoluteSizeSpan : MetricAffectingSpan
    {
        public AbsoluteSizeSpan(int size) : this(size, false) { }

        public AbsoluteSizeSpan(int size, bool dip) { Size = size; Dip = dip; }

        public int Size { get; }

        public bool Dip { get; }

        public override void UpdateDrawState(TextPaint ds) => UpdateMeasureState(ds);

        /// <summary>
        /// A dip size is scaled by the fixed DisplayMetrics.Default density, not the paint's own
        /// density as in Android; with the default density of 3, size 10 becomes 30.
        /// </summary>
        public override void UpdateMeasureState(TextPaint ds) => ds.TextSize = Dip ? Size * Util.DisplayMetrics.Default.Density : Size;
    }

    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(Color color) { ForegroundColor = color; }

        public Color ForegroundColor { get; }

        public override void UpdateDrawState(TextPaint ds) => ds.Color = ForegroundColor;
    }

    public class BackgroundColorSpan : CharacterStyle
    {
        public BackgroundColorSpan(Color color) { BackgroundColor = color; }

        public Color BackgroundColor { get; }

        public override void UpdateDrawState(TextPaint ds) => ds.BgColor = BackgroundColor;
    }

    public enum SpanAlign { Bottom = 0, Baseline = 1, Center = 2 }

    public abstract class DynamicDrawableSpan : MetricAffectingSpan
    {
        protected DynamicDrawableSpan(SpanAlign verticalAlignment) { VerticalAlignment = verticalAlignment; }

        public SpanAlign VerticalAlignment { get; }

        public abstract Drawable Drawable { get; }

        public override void UpdateDrawState(TextPaint ds) { }

        public override void UpdateMeasureState(TextPaint ds) { }
    }

    public class ImageSpan : DynamicDrawableSpan
    {
        private readonly Drawable drawable;

        public ImageSpan(Drawable drawable) : this(drawable, SpanAlign.Bottom) { }

        public ImageSpan(Drawable drawable, SpanAlign verticalAlignment) : base(verticalAlignment) { this.drawable = drawable; }

        public override Drawable Drawable => drawable;
    }
}
