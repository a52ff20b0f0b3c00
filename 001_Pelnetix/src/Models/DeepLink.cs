/*
 * Parses link URIs into a type and an identifier, and builds them back into URIs in the app's own
 * scheme. A URI with any other scheme is first rebuilt in the app scheme from the first two
 * segments of its path. Its segments then become the type keyword and the id, and only the tab,
 * app and pages keywords produce a link.
 */
using System;
using System.Linq;

namespace Pelnetix.Models
{
    // tab/home - Visit the dashboard tab
    // tab/skills - Visit the Skills tab
    // tab/compass - Visit the Compass tab
    // app/profile - Visit the profile page
    // pages/1 - Open a specific custom page by its page ID

    public class DeepLink
    {
        public const string Scheme = "hodieskills";

        public DeepLink()
        {
        }

        public DeepLink(DeepLinkType type, string identifier)
        {
            Type = type;
            Id = identifier;
        }

        public DeepLinkType Type { get; set; }
        public string Id { get; set; }

        public int? IdAsInt
        {
            get
            {
                // An Id of "1" gives 1, while "home" or a null Id gives null.
                if (int.TryParse(Id, out var result))
                {
                    return result;
                }

                return null;
            }
        }

        public Guid? IdAsGuid
        {
            get
            {
                if (Guid.TryParse(Id, out var result))
                {
                    return result;
                }

                return null;
            }
        }

        public static bool TryParse(string uriString, out DeepLink deepLink)
        {
            deepLink = null;
            // Relative or malformed strings fail Uri.TryCreate, so the method returns false and
            // leaves deepLink null.
            return Uri.TryCreate(uriString, UriKind.Absolute, out var uri) && TryParse(uri, out deepLink);
        }

        public static bool TryParse(Uri uri, out DeepLink deepLink)
        {
            deepLink = null;

            if (uri.Scheme != Scheme)
            {
                // RemoveEmptyEntries drops the empty pieces left by leading or doubled slashes;
                // for example, the path /tab/home/extra gives tab, home and extra and is rebuilt
                // as Scheme:tab/home, with the rest dropped.
                var parts = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                // We can trat the first two segments as [scheme]:[type]/[id]
                if (parts.Length >= 2)
                {
                    uri = new Uri($"{Scheme}:{parts[0]}/{parts[1]}");
                }
            }

            if (uri.Segments.Length < 2)
            {
                return false;
            }

            // For Scheme:tab/home the segments are tab/ and home; stripping the slashes leaves tab
            // and home, which yields a Tab link with Id home.
            string[] segments = uri.Segments.Select(i => i.Replace("/", string.Empty)).ToArray();
            try
            {
                switch (segments[0].ToLower())
                {
                    case "tab":
                        deepLink = new DeepLink(DeepLinkType.Tab, segments[1]);
                        break;

                    case "app":
                        deepLink = new DeepLink(DeepLinkType.App, segments[1]);
                        break;

                    case "pages":
                        deepLink = new DeepLink(DeepLinkType.Page, segments[1]);
                        break;
                }
            }
            catch
            {
                // intentionally empty
            }

            // An unrecognised first segment leaves deepLink null, so the method returns false.
            return deepLink != null;
        }

        public override string ToString()
        {
            return $"{Type}, Id = {Id}";
        }

        public Uri ToUri()
        {
            // Type is lowercased, so Tab with Id home becomes Scheme:tab/home.
            return new Uri($"{Scheme}:{Type.ToString().ToLower()}/{Id}");
        }
    }
}
