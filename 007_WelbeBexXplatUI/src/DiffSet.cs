/*
 * Compares a saved snapshot of old item hashes with the new items so that RecyclerView's DiffUtil
 * can work out the updates. The old side keeps only (hash, reload flags) tuples, while the new
 * side holds live objects whose GetHashCode is compared with those hashes. Any ItemBinder whose
 * reload flags are set on either side never counts as equal, so it is always rebound.
 */
using System;
using System.Linq;
using AndroidX.RecyclerView.Widget;

namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// This implementation is essentially the equivalent of the Default List Diff callback in:
    /// https://developer.android.com/reference/kotlin/androidx/recyclerview/widget/AsyncListDiffer
    ///
    /// It's just applied to an Enumerable instead of a Collection
    /// </summary>
    public class DiffSet : DiffUtil.Callback
    {
        private readonly object[] newList;
        private readonly int newListSize;
        private readonly (int hash, bool? mustReload, bool? mustReloadIfDifferentHash)[] oldHashList;
        private readonly int oldListSize;

        public override int NewListSize => newListSize;

        public override int OldListSize => oldListSize;

        public DiffSet((int hash, bool? mustReload, bool? mustReloadIfDifferentHash)[] oldHashes, object[] newList)
        {
            // A null list becomes an empty array, so the size is 0 and DiffUtil sees every old
            // item as removed.
            this.newList = newList ?? Array.Empty<object>();
            ItemDiffer.WarnIfDiffHashCodesNotUnique(this.newList.Select(ic => ic.GetHashCode()).ToArray(), "will not correspond to section");

            newListSize = this.newList.Count();
            // A null snapshot likewise becomes empty, so every new item counts as an insertion.
            oldHashList = oldHashes ?? Array.Empty<(int hash, bool? mustReload, bool? mustReloadIfDifferentHash)>();
            oldListSize = oldHashList.Count();
        }

        public override bool AreContentsTheSame(int oldItemPosition, int newItemPosition)
        {
            var old = oldHashList.ElementAtOrDefault(oldItemPosition);
            var next = newList.ElementAtOrDefault(newItemPosition);

            var retVal = old.hash.Equals(next.GetHashCode());
            if (next is ItemBinder binder)
            {
                var (_, mustReload, mustReloadIfDifferentHash) = old;
                // A flag from the old snapshot or from the new binder is enough. For example, if
                // the old mustReload is null and binder.AlwaysReload is true, alwaysReload is true
                // and the items differ even when the hashes match.
                var alwaysReload = mustReload.GetValueOrDefault() || binder.AlwaysReload;
                var reloadIfDifferent = mustReloadIfDifferentHash.GetValueOrDefault() || binder.ReloadIfDifferent;

                retVal = retVal && (!(alwaysReload || reloadIfDifferent));
            }

            return retVal;
        }

        public override bool AreItemsTheSame(int oldItemPosition, int newItemPosition)
        {
            // Identity uses the same test as contents, so a changed hash shows up as a removal
            // plus an insertion rather than an in-place change.
            return AreContentsTheSame(oldItemPosition, newItemPosition);
        }
    }
}
