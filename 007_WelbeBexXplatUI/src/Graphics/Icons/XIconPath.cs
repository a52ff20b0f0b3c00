using System.Xml.Linq;

namespace WelbeBex.Graphics.Icons
{
    /// <summary>
    /// One shape of an icon, in SVG path data.
    /// </summary>
    public class XIconPath
    {
        public string Data { get; private set; }

        /// <summary>
        /// Drawn at the icon's secondary opacity (an SVG path with opacity below 1).
        /// </summary>
        public bool IsSecondary { get; private set; }

        /// <summary>
        /// Null for a path element without path data.
        /// </summary>
        public static XIconPath? ParseFromSvgPathElement(XElement element)
        {
            var data = (string)element.Attribute("d");
            if (data is null)
                return null;
            var opacity = (double?)element.Attribute("opacity");
            return new XIconPath { Data = data, IsSecondary = opacity < 1 };
        }
    }
}
