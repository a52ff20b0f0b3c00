// Stand-in for Android.Text.Html (Mono.Android): FromHtml turns paragraphs, line breaks and list items into line breaks, links into URLSpans, decodes entities and drops other tags.
using System.Net;
using System.Text.RegularExpressions;
using Android.Text.Style;

namespace Android.Text
{
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
    }

    public static class Html
    {
        private static readonly Regex Tag = new Regex(@"<(/?)([a-zA-Z0-9]+)([^>]*)>", RegexOptions.Compiled);
        private static readonly Regex Href = new Regex(@"href\s*=\s*[""']([^""']*)[""']", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// The flags argument is ignored, and tags such as b, i or font add no style span; Android
        /// makes style spans for them.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = new SpannableStringBuilder();
            var open = new Stack<(string Url, int Start)>();
            var links = new List<(string Url, int Start, int End)>();
            var position = 0;
            foreach (Match match in Tag.Matches(source))
            {
                // Text between tags is only entity-decoded; Android also collapses runs of
                // whitespace and newlines in the source into single spaces.
                text.Append(WebUtility.HtmlDecode(source.Substring(position, match.Index - position)));
                position = match.Index + match.Length;
                var closing = match.Groups[1].Value == "/";
                switch (match.Groups[2].Value.ToLowerInvariant())
                {
                    case "br":
                        text.Append("\n");
                        break;
                    case "p":
                    case "div":
                        if (closing || text.Length() > 0)
                        {
                            text.Append("\n\n");
                        }
                        break;
                    case "li":
                        text.Append(closing ? "\n" : "• ");
                        break;
                    case "a" when !closing:
                        open.Push((Href.Match(match.Groups[3].Value).Groups[1].Value, text.Length()));
                        break;
                    case "a" when open.Count > 0:
                        var link = open.Pop();
                        links.Add((link.Url, link.Start, text.Length()));
                        break;
                }
            }
            text.Append(WebUtility.HtmlDecode(source.Substring(position)));
            foreach (var link in links)
            {
                text.SetSpan(new URLSpan(WebUtility.HtmlDecode(link.Url)), link.Start, link.End, SpanTypes.ExclusiveExclusive);
            }
            return text;
        }
    }
}
