using AndroidX.RecyclerView.Widget;
using WelbeBex.Xplat.UI;
using Xunit;

namespace Pelnetix.Tests;

// The collection view's diffing (007): rows are matched by the hash kept for each shown row.
public class CollectionDiffTests
{
    [Fact]
    public void A_changed_list_gives_moves_inserts_and_deletes_and_a_changed_row_is_not_an_update()
    {
        var shown = new[] { "a", "b", "c", "d" };
        var next = new[] { "b", "a", "d", "c2", "e" };
        var set = new DiffSet(shown.Select(s => (s.GetHashCode(), (bool?)null, (bool?)null)).ToArray(), next);

        var diff = DiffUtil.CalculateDiff(set, true);

        // b and a swap places, d stays, c2 and e are new; c (old row 2) is deleted.
        Assert.Equal(new[] { 1, 0, 3, -1, -1 }, Enumerable.Range(0, next.Length).Select(diff.ConvertNewPositionToOld));
        Assert.True(set.AreContentsTheSame(1, 0));
        Assert.False(set.AreItemsTheSame(2, 3));
    }
}
