/*
 * Feeds a collection view a single flat section of category and quest pairs. The view asks for
 * counts and item types and creates a MiniQuestCollectionItem for every row. BindItem then copies
 * the pair at that row onto the item before calling Bind. A tap on a row is forwarded as
 * RowActioned with its position.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Models
{
    public class MiniQuestBinder : ICollectionViewBinder
    {
        public List<(MiniQuestCategory, Quest)> categoryQuests = new List<(MiniQuestCategory, Quest)>();

        public event EventHandler<CollectionViewItemEventArgs> RowActioned;

        public MiniQuestBinder(List<(MiniQuestCategory, Quest)> categoryQuests)
        {
            // The list is stored by reference, so later changes the caller makes to it show up in
            // counts and bindings.
            this.categoryQuests = categoryQuests;
        }
        public MiniQuestBinder() : this(new List<(MiniQuestCategory, Quest)>())
        {
        }

        public void BindItem(ICollectionViewItem item, Position position)
        {
            // Only position.Row is used, since there is one section; a row at or beyond the list
            // count throws ArgumentOutOfRangeException.
            var category = categoryQuests[position.Row];
            (item as MiniQuestCollectionItem).category = category.Item1;
            (item as MiniQuestCollectionItem).Quest = category.Item2;
            (item as MiniQuestCollectionItem).Bind();
        }

        public void BindSectionHeader(ICollectionViewItem item, int section)
        {
        }

        public bool DisplaySectionHeaders()
        {
            return false;
        }

        public object GetDataForItem(Position position)
        {
            return categoryQuests[position.Row];
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return categoryQuests.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(MiniQuestCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        public void OnItemActioned(Position position)
        {
            // Checks for subscribers first, because invoking a null event would throw.
            if (RowActioned != null)
            {
                RowActioned(this, new CollectionViewItemEventArgs(position));
            }
        }
    }
}
