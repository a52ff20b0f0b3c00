using System.Globalization;

namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// An sRGB colour with alpha, 8 bits a channel.
    /// </summary>
    public readonly partial record struct Colour(byte R, byte G, byte B, byte A = 255)
    {
        public static Colour White => new(255, 255, 255);
        public static Colour Black => new(0, 0, 0);
        public static Colour Transparent => new(0, 0, 0, 0);
        public static Colour Red => new(255, 0, 0);
        public static Colour Green => new(0, 255, 0);

        /// <summary>
        /// Reads "#RGB", "#RRGGBB" or "#AARRGGBB" (the '#' may be left out).
        /// </summary>
        public static Colour FromString(string hex)
        {
            var digits = hex.Trim().TrimStart('#');
            if (digits.Length == 3)
            {
                digits = string.Concat(digits.Select(c => new string(c, 2)));
            }
            if (digits.Length == 6)
            {
                digits = "FF" + digits;
            }
            if (digits.Length != 8 || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
            {
                throw new FormatException($"'{hex}' is not a #RGB, #RRGGBB or #AARRGGBB colour");
            }
            return FromArgb((int)argb);
        }

        public static Colour FromArgb(int argb) => new((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24));

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        /// <summary>
        /// The same colour with the given opacity, 0 (clear) to 1 (opaque).
        /// </summary>
        public Colour WithAlpha(double alpha) => this with { A = (byte)Math.Round(Math.Clamp(alpha, 0, 1) * 255) };

        public string ToARGBHexString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";

        /// <summary>
        /// Each step moves the colour a tenth of the way to white.
        /// </summary>
        public Colour LighterShade(int steps) => Mix(White, steps);

        /// <summary>
        /// Each step moves the colour a tenth of the way to black.
        /// </summary>
        public Colour DarkerShade(int steps) => Mix(Black, steps);

        Colour Mix(Colour target, int steps)
        {
            var amount = Math.Clamp(steps / 10.0, 0, 1);
            byte Channel(byte from, byte to) => (byte)Math.Round(from + (to - from) * amount);
            return new(Channel(R, target.R), Channel(G, target.G), Channel(B, target.B), A);
        }

        public override string ToString() => ToARGBHexString();
    }
}
