// Stand-in for Android.Util (Mono.Android): fixed display metrics (1080 x 2340 px at density 3) and dimension conversion.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>The one display the stand-in has.</summary>
        public static DisplayMetrics Default { get; } = new DisplayMetrics();

        /// <summary>
        /// Android's new DisplayMetrics() leaves every field at zero until SetToDefaults; this
        /// constructor fills in the fixed display at once.
        /// </summary>
        public DisplayMetrics()
        {
            WidthPixels = 1080;
            HeightPixels = 2340;
            Density = 3f;
            DensityDpi = DisplayMetricsDensity.Xxhigh;
            ScaledDensity = 3f;
        }

        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }
        public float ScaledDensity { get; set; }
    }

    public enum DisplayMetricsDensity { Low = 120, Medium = 160, Tv = 213, High = 240, Xhigh = 320, Xxhigh = 480, Xxxhigh = 640 }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public class TypedValue : Java.Lang.Object
    {
        /// <summary>
        /// Pt, In and Mm give 0 here; Android converts them using the display's xdpi.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Px => value,
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            _ => 0f,
        };
    }
}
