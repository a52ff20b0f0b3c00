/*
 * Builds Font values for the Muli family, with one factory per weight and italic pairing. Each
 * passes the family name, a face-style string and the caller's size straight to the Font
 * constructor, creating a new Font on every call with no caching.
 */
using WelbeBex.Graphics;
using WelbeBex.Xplat.UI;

namespace Pelnetix
{
    public static class BrandFont
    {
        /// <summary>
        /// size is passed through unchecked, so whatever units and range Font accepts apply here.
        /// </summary>
        public static Font MuliBlack(float size) { return new Font("Muli", "Black", size); }
        public static Font MuliBlackItalic(float size) { return new Font("Muli", "BlackItalic", size); }

        public static Font MuliBold(float size) { return new Font("Muli", "Bold", size); }
        public static Font MuliBoldItalic(float size) { return new Font("Muli", "BoldItalic", size); }

        public static Font MuliExtraBold(float size) { return new Font("Muli", "ExtraBold", size); }
        /// <summary>
        /// Passes "BoldItalic", the same style string as MuliBoldItalic, so both methods return the
        /// same face.
        /// </summary>
        public static Font MuliExtraBoldItalic(float size) { return new Font("Muli", "BoldItalic", size); }

        public static Font MuliExtraLight(float size) { return new Font("Muli", "ExtraLight", size); }
        public static Font MuliExtraLightItalic(float size) { return new Font("Muli", "ExtraLightItalic", size); }

        public static Font MuliLight(float size) { return new Font("Muli", "Light", size); }
        public static Font MuliLightItalic(float size) { return new Font("Muli", "LightItalic", size); }

        /// <summary>
        /// Passes "Regular", so MuliMedium and MuliRegular yield identical fonts, while
        /// MuliMediumItalic asks for a separate "MediumItalic" face.
        /// </summary>
        public static Font MuliMedium(float size) { return new Font("Muli", "Regular", size); }
        public static Font MuliMediumItalic(float size) { return new Font("Muli", "MediumItalic", size); }

        public static Font MuliRegular(float size) { return new Font("Muli", "Regular", size); }
        /// <summary>
        /// The italic counterpart of Regular uses the style string "Italic" alone.
        /// </summary>
        public static Font MuliRegularItalic(float size) { return new Font("Muli", "Italic", size); }

        public static Font MuliSemiBold(float size) { return new Font("Muli", "SemiBold", size); }
        public static Font MuliSemiBoldItalic(float size) { return new Font("Muli", "SemiBoldItalic", size); }
    }
}
