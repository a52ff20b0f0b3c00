using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace WelbeBex.Graphics.Icons
{
    /// <summary>
    /// The vector shapes of one icon, drawn on a canvas of CanvasSize units.
    /// </summary>
    public class XIconData
    {
        public XIconPath[] Paths { get; set; }

        public SizeF CanvasSize { get; set; }

        /// <summary>
        /// Opacity of the paths marked secondary (two-tone icons), 0 to 1.
        /// </summary>
        public float SecondaryPathOpacity { get; init; }

        /// <summary>
        /// Reads the viewBox attribute ("min-x min-y width height", spaces or commas) of an svg
        /// root element.
        /// </summary>
        public static RectangleF ParseSvgViewBox(XElement svg)
        {
            var values = ((string)svg.Attribute("viewBox"))
                .Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => float.Parse(v, CultureInfo.InvariantCulture))
                .ToArray();
            return new RectangleF(values[0], values[1], values[2], values[3]);
        }
    }
}
