/*
 * Image span that renders a string into a bitmap with a given font and colour and shows it
 * bottom-aligned in place of text, keeping the source string and an identifier alongside. From
 * builds the bitmap, sets the drawable's bounds and only then creates the span.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Style;

namespace WelbeBex.Xplat.UI.Droid
{
    public class StringImageTextAttachment : ImageSpan
    {
        public string ImageSourceText { get; private set; }
        public string Identifier { get; private set; }

        private StringImageTextAttachment(Drawable drawable) : base(drawable, SpanAlign.Bottom) { }

        public static StringImageTextAttachment From(string text, string identifier, Font font, Colour colour)
        {
            Drawable textToImage = (BitmapDrawable)ConvertTextToImage(text, font, colour);
            // Without bounds the drawable reports an empty rectangle, so the span would take no
            // space.
            textToImage.SetBounds(0, 0, textToImage.IntrinsicWidth, textToImage.IntrinsicHeight);

            return new StringImageTextAttachment(textToImage)
            {
                ImageSourceText = text,
                Identifier = identifier
            };
        }

        static Image ConvertTextToImage(string text, Font font, Colour colour)
        {
            Paint paint = new Paint {
                Color = colour,
                TextSize = font.Size.Value.dp(),
                TextAlign = Paint.Align.Left,
                AntiAlias = true,
            };

            paint.SetTypeface(font);

            Rect bounds = new Rect();
            paint.GetTextBounds(text, 0, text.Length, bounds);

            // Text is drawn with its baseline at bounds.Height(), and the paint's descent is added
            // below that so descenders fit in the bitmap.
            var height = bounds.Height() + (int)paint.Descent();

            Bitmap bitmap = Bitmap.CreateBitmap(bounds.Width(), height, Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(bitmap);
            canvas.DrawText(text, 0, bounds.Height(), paint);

            return bitmap;
        }
    }
}
