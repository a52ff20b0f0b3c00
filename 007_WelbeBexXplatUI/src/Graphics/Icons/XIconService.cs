using System;
using System.Collections.Generic;
using System.Linq;
using WelbeBex.Xplat.UI;

namespace WelbeBex.Graphics.Icons
{
    /// <summary>
    /// Looks icons up by name in the registered icon sources.
    /// </summary>
    public class XIconService
    {
        private readonly IXIconSource[] sources;

        public XIconService(IEnumerable<IXIconSource> sources)
        {
            this.sources = sources.ToArray();
        }

        /// <summary>
        /// The named icon, tinted. Nothing is drawn, so the image is known by the icon's name at
        /// any size; a name no source holds throws.
        /// </summary>
        public Image Get(string iconName, int pixelSize, Colour colour)
        {
            if (sources.All(source => source.GetIconData(iconName) == null))
            {
                throw new ArgumentException($"No icon source holds an icon named '{iconName}'.", nameof(iconName));
            }

            return Image.FromBundle(iconName).TintedImage(colour);
        }
    }
}
