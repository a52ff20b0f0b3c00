/*
 * Joins attributed texts into one, skipping the separator while the result is still empty; e.g.
 * "a" and "b" with ", " give "a, b".
 */
using System.Collections.Generic;
using System.Linq;

namespace WelbeBex.Xplat.UI
{
    public static class XAttributedTextExtensions
    {
        public static XAttributedText Join(this XAttributedText[] list, string separator = "") => list.Aggregate(new XAttributedText(), (total, current) => total.Appending(current, total.Length() == 0 ? "" : separator));

        public static XAttributedText Join(this IEnumerable<XAttributedText> list, string separator = "") => list.Aggregate(new XAttributedText(), (total, current) => total.Appending(current, total.Length() == 0 ? "" : separator));
    }
}
