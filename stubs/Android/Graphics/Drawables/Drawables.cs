// Stand-in for Android.Graphics.Drawables (Mono.Android): drawables keep a name (resource or bitmap), colour and bounds; nothing is drawn.
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>The resource or image name this drawable shows, if known (a host prints it).</summary>
        public virtual string Name { get; set; }

        public Rect Bounds { get; private set; } = new Rect();

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public ColorFilter ColorFilter { get; private set; }

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);

        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        /// <summary>
        /// Android keeps a tint apart from the colour filter, but here the tint replaces
        /// ColorFilter with a SrcIn filter of that colour.
        /// </summary>
        public void SetTint(int tintColor) => ColorFilter = new PorterDuffColorFilter(new Color(tintColor), PorterDuff.Mode.SrcIn);

        public override string ToString() => Name ?? GetType().Name;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable() { }

        internal BitmapDrawable(string name) { Name = name; }

        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
            Name = bitmap?.Name;
        }

        public Bitmap Bitmap { get; }

        /// <summary>
        /// There is no density scaling: this is the bitmap's own width, where Android scales it to
        /// the resources' target density.
        /// </summary>
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;

        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable() { }

        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; set; }
    }

    public class GradientDrawable : Drawable
    {
        public GradientDrawable() { }

        public GradientDrawable(Orientation orientation, int[] colors) { GradientOrientation = orientation; Colors = colors; }

        public Orientation GradientOrientation { get; }
        public int[] Colors { get; set; }
        public Color Color { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }

        public void SetColor(int argb) => Color = new Color(argb);
        public void SetColor(Color color) => Color = color;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetStroke(int width, Color color) { StrokeWidth = width; StrokeColor = color; }

        public sealed class Orientation : Java.Lang.Object
        {
            private Orientation() { }
            public static readonly Orientation TopBottom = new Orientation();
            public static readonly Orientation LeftRight = new Orientation();
            public static readonly Orientation BottomTop = new Orientation();
            public static readonly Orientation RightLeft = new Orientation();
        }
    }
}
