/*
 * Adapts a delegate to Android's grid span lookup: each item position is passed to Lookup, and a
 * null Lookup makes every item one span wide.
 */
using AndroidX.RecyclerView.Widget;
using System;
using System.Linq;
namespace WelbeBex.Xplat.UI.Droid
{
    public class GridSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        public Func<int, int> Lookup { get; set; }

        public GridSpanSizeLookup(Func<int, int> lookup)
        {
            this.Lookup = lookup;
        }

        public override int GetSpanSize(int position)
        {
            return Lookup?.Invoke(position) ?? 1;
        }
    }
}
