namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// A typeface and a size in sp. A font with a style is read from the app's assets
    /// (Fonts/{Family}-{Style}.ttf); a font without one is a system family.
    /// </summary>
    public partial class Font
    {
        public string Family { get; }
        public string Style { get; }
        public FontSizeValue Size { get; }

        public Font(string family, string style, float size)
        {
            Family = family;
            Style = style;
            Size = new FontSizeValue(size);
        }

        /// <summary>
        /// The same typeface at another size.
        /// </summary>
        public Font(Font font, float size) : this(font.Family, font.Style, size) { }

        public override string ToString() => Style == null ? $"{Family} {Size.Value}" : $"{Family}-{Style} {Size.Value}";
    }

    public readonly record struct FontSizeValue(float Value);

    public static class SystemFont
    {
        public static Font Light(float size) => new Font("sans-serif-light", null, size);
        public static Font Regular(float size) => new Font("sans-serif", null, size);
        public static Font Medium(float size) => new Font("sans-serif-medium", null, size);
    }
}
