// Stand-in for Android.Graphics (Mono.Android): colours, rectangles, paints, typefaces and bitmaps keep their values; nothing is drawn (measuring text uses a fixed glyph width).
using Android.Content.Res;
using Java.Lang;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        private readonly int argb;

        public Color(int argb) { this.argb = argb; }

        public Color(int r, int g, int b) : this(255, r, g, b, true) { }

        public Color(int r, int g, int b, int a) : this(a, r, g, b, true) { }

        public Color(byte r, byte g, byte b) : this(255, r, g, b, true) { }

        public Color(byte r, byte g, byte b, byte a) : this(a, r, g, b, true) { }

        private Color(int a, int r, int g, int b, bool _) { argb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff); }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public int ToArgb() => argb;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha, red, green, blue, true);

        /// <summary>Parses #RRGGBB or #AARRGGBB (and a few colour names), as Android does; anything else throws.</summary>
        public static Color ParseColor(string colorString)
        {
            if (!string.IsNullOrEmpty(colorString) && colorString[0] == '#')
            {
                var hex = colorString.Substring(1);
                // Bad hex digits throw FormatException here, and more than eight digits throw
                // OverflowException, not the IllegalArgumentException Android gives.
                var value = Convert.ToUInt32(hex, 16);
                if (hex.Length == 6) return new Color(unchecked((int)(value | 0xff000000)));
                if (hex.Length == 8) return new Color(unchecked((int)value));
            }
            else
            {
                // Only these four names are known, so names Android also accepts, such as blue,
                // gray or yellow, throw here.
                switch (colorString?.ToLowerInvariant())
                {
                    case "black": return Black;
                    case "white": return White;
                    case "red": return Red;
                    case "transparent": return Transparent;
                }
            }
            throw new IllegalArgumentException("Unknown color");
        }

        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Red => new Color(unchecked((int)0xffff0000));
        public static Color Green => new Color(unchecked((int)0xff00ff00));
        public static Color Transparent => new Color(0);

        public static implicit operator int(Color c) => c.argb;

        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => argb;
        public override string ToString() => $"#{unchecked((uint)argb):X8}";
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public bool Contains(int x, int y) => x >= Left && x < Right && y >= Top && y < Bottom;
    }

    public class RectF : Java.Lang.Object
    {
        public RectF() { }

        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
    }

    public sealed class Outline : Java.Lang.Object
    {
        public Rect Rect { get; } = new Rect();
        public float Radius { get; private set; }
        public float Alpha { get; set; } = 1f;

        public void SetRoundRect(Rect rect, float radius) { Rect.Set(rect.Left, rect.Top, rect.Right, rect.Bottom); Radius = radius; }
        public void SetRoundRect(int left, int top, int right, int bottom, float radius) { Rect.Set(left, top, right, bottom); Radius = radius; }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    /// <summary>A typeface keeps the asset or family it came from.</summary>
    public class Typeface : Java.Lang.Object
    {
        protected Typeface(string name, TypefaceStyle style) { Name = name; Style = style; }

        public string Name { get; }

        public TypefaceStyle Style { get; }

        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

        /// <summary>A typeface from a font file of the app's assets; a missing file throws, as Android's does.</summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            using (mgr.Open(path)) { }
            return new Typeface(path, TypefaceStyle.Normal);
        }

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);

        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Name ?? "sans-serif", style);

        public override string ToString() => Name;
    }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }

        public Color Color { get; set; } = Color.Black;
        public float TextSize { get; set; } = 12f;
        public bool AntiAlias { get; set; }
        public float StrokeWidth { get; set; }
        public Align TextAlign { get; set; } = Align.Left;
        public float LetterSpacing { get; set; }
        public Typeface Typeface { get; private set; }
        public Shader Shader { get; private set; }
        public Style PaintStyle { get; private set; } = Style.Fill;
        public int Alpha { get => Color.A; set => Color = Color.Argb(value, Color.R, Color.G, Color.B); }

        public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;
        public Shader SetShader(Shader shader) => Shader = shader;
        public void SetStyle(Style style) => PaintStyle = style;

        /// <summary>No font metrics here: each character is taken as 0.55 of the text size wide.</summary>
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.55f;
        /// <summary>
        /// There is no range check and the text is never read: start after end gives 0, where
        /// Android throws IndexOutOfBoundsException for a range outside the text.
        /// </summary>
        public float MeasureText(string text, int start, int end) => System.Math.Max(0, end - start) * TextSize * 0.55f;
        public float MeasureText(ICharSequence text, int start, int end) => System.Math.Max(0, end - start) * TextSize * 0.55f;
        public float MeasureText(char[] text, int index, int count) => count * TextSize * 0.55f;

        /// <summary>
        /// These are not glyph bounds: at size 20 and three characters this gives left 0, top -19
        /// (ceiling of 18.6), right 33 and bottom 0, whatever the characters are.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
            => bounds.Set(0, (int)-System.Math.Ceiling(Ascent()), (int)System.Math.Ceiling(MeasureText(text, start, end)), 0);

        /// <summary>
        /// Both are fixed fractions of the text size whatever the typeface, so at size 20 the
        /// ascent is -18.6 and the descent 4.8.
        /// </summary>
        public float Ascent() => -0.93f * TextSize;
        public float Descent() => 0.24f * TextSize;

        public sealed class Align : Java.Lang.Object
        {
            private Align() { }
            public static readonly Align Left = new Align();
            public static readonly Align Center = new Align();
            public static readonly Align Right = new Align();
        }

        public sealed class Style : Java.Lang.Object
        {
            private Style() { }
            public static readonly Style Fill = new Style();
            public static readonly Style FillAndStroke = new Style();
        }
    }

    public class Shader : Java.Lang.Object
    {
        public sealed class TileMode : Java.Lang.Object
        {
            private TileMode() { }
            public static readonly TileMode Clamp = new TileMode();
            public static readonly TileMode Mirror = new TileMode();
        }
    }

    public class LinearGradient : Shader
    {
        /// <summary>
        /// Coordinates, tile mode and any positions are dropped, and only the colours are kept.
        /// </summary>
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
        {
            Colors = new[] { color0.ToArgb(), color1.ToArgb() };
        }

        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile)
        {
            Colors = colors;
        }

        public int[] Colors { get; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            private Mode() { }
            public static readonly Mode SrcAtop = new Mode();
            public static readonly Mode SrcIn = new Mode();
        }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { Color = color; Mode = mode; }
        public Color Color { get; }
        public PorterDuff.Mode Mode { get; }
    }

    /// <summary>A bitmap has a size and, when it came from a resource, the resource's name; no pixels are kept.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height, string name) { Width = width; Height = height; Name = name; }

        public int Width { get; }
        public int Height { get; }
        public string Name { get; }

        /// <summary>
        /// The config is ignored and any size is accepted, while Android throws
        /// IllegalArgumentException when the width or height is not positive.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, null);

        internal static Bitmap Named(string name) => new Bitmap(0, 0, name);

        public sealed class Config : Java.Lang.Object
        {
            private Config() { }
            public static readonly Config Argb8888 = new Config();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// This always returns a 0 by 0 Bitmap, whatever the name lookups give, where Android
        /// returns null when the resource cannot be decoded.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => Bitmap.Named(ResourceNames.Name("Drawable", id) ?? ResourceNames.Name("Mipmap", id));
    }

    /// <summary>Drawing does nothing here: the stand-in renders no pixels.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas() { }

        public Canvas(Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }

        public int Width => Bitmap?.Width ?? 0;
        public int Height => Bitmap?.Height ?? 0;

        public void DrawText(string text, float x, float y, Paint paint) { }
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
    }
}
