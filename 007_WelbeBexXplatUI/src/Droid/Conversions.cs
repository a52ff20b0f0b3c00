using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace WelbeBex.Xplat.UI
{
    public readonly partial record struct Colour
    {
        public static implicit operator Color(Colour colour) => new Color(colour.ToArgb());

        /// <summary>
        /// A plain colour background.
        /// </summary>
        public static implicit operator Drawable(Colour colour) => new ColorDrawable(colour);

        public static implicit operator Colour(ColorDrawable drawable) => drawable == null ? Transparent : FromArgb(drawable.Color.ToArgb());
    }

    public partial class Font
    {
        static readonly Dictionary<(string, string), Typeface> typefaces = new Dictionary<(string, string), Typeface>();

        /// <summary>
        /// A styled font is the asset Fonts/{Family}-{Style}.ttf; if the app ships no such file,
        /// the typeface keeps that name without the file behind it.
        /// </summary>
        public static implicit operator Typeface(Font font)
        {
            if (font == null)
            {
                return null;
            }
            lock (typefaces)
            {
                if (!typefaces.TryGetValue((font.Family, font.Style), out var typeface))
                {
                    typeface = font.Style == null ? Typeface.Create(font.Family, TypefaceStyle.Normal) : FromAsset(font);
                    typefaces[(font.Family, font.Style)] = typeface;
                }
                return typeface;
            }
        }

        static Typeface FromAsset(Font font)
        {
            var path = $"Fonts/{font.Family}-{font.Style}.ttf";
            try
            {
                return Typeface.CreateFromAsset(Application.Context.Assets, path);
            }
            catch (IOException)
            {
                return Typeface.Create(path, TypefaceStyle.Normal);
            }
        }
    }

    public partial class Image
    {
        /// <summary>
        /// The pixels of a drawn image; null for a bundled one.
        /// </summary>
        public Bitmap Bitmap { get; private set; }

        public static implicit operator Image(Bitmap bitmap) => bitmap == null ? null : new Image { Bitmap = bitmap, Name = bitmap.Name };

        public static explicit operator BitmapDrawable(Image image) => image?.ToDrawable();

        /// <summary>
        /// A drawable showing this image: the bitmap, or the named drawable of the app's
        /// resources, tinted when a tint is set.
        /// </summary>
        public BitmapDrawable ToDrawable()
        {
            var drawable = Bitmap != null ? new BitmapDrawable(Application.Context?.Resources, Bitmap) : new BitmapDrawable { Name = Name };
            if (Tint is { } tint)
            {
                drawable.SetTint(tint.ToArgb());
            }
            return drawable;
        }
    }
}
