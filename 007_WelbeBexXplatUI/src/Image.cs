namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// An image: a drawable of the app's resources by name, or a bitmap drawn by the app, with an
    /// optional tint and scale.
    /// </summary>
    public partial class Image
    {
        /// <summary>
        /// The resource name of a bundled image (the address of a downloaded one); null for a
        /// drawn one.
        /// </summary>
        public string Name { get; private set; }

        public Colour? Tint { get; private set; }

        /// <summary>
        /// Pixels per point of a drawn bitmap; 1 for a bundled image.
        /// </summary>
        public float Scale { get; private set; } = 1;

        public static Image FromBundle(string name) => new Image { Name = name };

        /// <summary>
        /// An image downloaded from the address, known by it.
        /// </summary>
        internal static Image FromURL(string url) => new Image { Name = url };

        public Image TintedImage(Colour colour)
        {
            var image = (Image)MemberwiseClone();
            image.Tint = colour;
            return image;
        }

        public Image AtScale(float scale)
        {
            var image = (Image)MemberwiseClone();
            image.Scale = scale;
            return image;
        }

        /// <summary>
        /// A blurred copy. No pixels are processed here, so the copy's name records the blur.
        /// </summary>
        public Image Blurred()
        {
            var image = (Image)MemberwiseClone();
            image.Name = $"{Name} (blurred)";
            return image;
        }

        public override string ToString() => Name ?? "image";
    }
}
