/*
 * Serves icons from SVG files embedded as manifest resources under a fixed namespace-based prefix.
 * GetIconNames lists those resources and trims the prefix and the ".svg" suffix to get bare names.
 * GetIconData turns a bare name back into the resource name, loads it through GetSvgXml, and takes
 * the canvas size from the root viewBox. It then builds one icon path from each top-level path
 * element. A missing resource and an SVG with no usable paths both give null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using WelbeBex.Graphics;

namespace WelbeBex.Graphics.Icons.MaterialDesign
{
    public class MaterialDesignExtended : IXIconSource
    {
        /// <summary>
        /// Ignore lets SVGs that carry a DOCTYPE load instead of throwing, as the default Prohibit
        /// setting would.
        /// </summary>
        private static readonly XmlReaderSettings xmlReaderSettings = new()
        {
            DtdProcessing = DtdProcessing.Ignore,
        };

        private static readonly string resourcePrefix = $"{typeof(MaterialDesignExtended).Namespace}.Resources.extended.svg.";

        private XDocument GetSvgXml(string name)
        {
            Type myType = GetType();

            var assembly = myType.GetTypeInfo().Assembly;

            // The name sits between the prefix and ".svg", matching the bare names from
            // GetIconNames; an unknown name gives a null stream.
            using var stream = assembly.GetManifestResourceStream($"{myType.Namespace}.Resources.extended.svg.{name}.svg");
            if (stream is null)
                return null;
            using var reader = XmlReader.Create(stream, xmlReaderSettings);
            return XDocument.Load(reader);
        }

        public string DisplayName => "Material Design Extended";

        public string DisplayVersion => "5.9.55";

        public string[] GetIconNames()
            => GetType()
                .Assembly
                .GetManifestResourceNames()
                .Where(i => i.StartsWith(resourcePrefix, StringComparison.Ordinal) && i.EndsWith(".svg"))
                .Select(i => i.Remove(i.Length - 4).Substring(resourcePrefix.Length)).ToArray();

        XIconData? IXIconSource.GetIconData(string iconName)
        {
            var icon = new XIconData() { SecondaryPathOpacity = 0.4f };

            var svg = GetSvgXml(iconName);

            if (svg is null)
                return null;

            var viewBox = XIconData.ParseSvgViewBox(svg.Root);

            icon.CanvasSize = viewBox.Size;

            var paths = new List<XIconPath>();

            // Only direct children of the root are scanned, so paths nested inside groups are not
            // picked up; a path that parses to null is skipped.
            foreach (var element in svg.Root.Elements())
            {
                XIconPath? path = null;

                switch (element.Name.LocalName)
                {
                    case "path":
                        path = XIconPath.ParseFromSvgPathElement(element);
                        break;
                }

                if (path is not null) paths.Add(path);
            }

            icon.Paths = [.. paths];

            if (icon.Paths.Length == 0)
                return null;

            return icon;
        }
    }
}
