/*
 * Feeds a collection view one section per status key of an ordered dictionary, with that status's
 * quest list as the rows. Section 0 uses an in-progress item type and every later section uses a
 * start-level item type. Section headers are reported as not displayed, although header data is
 * available. Taps are forwarded as RowActioned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelnetix.Controllers;
using Pelnetix.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Models
{
    public class SkillsQuestBinder : ICollectionViewBinder
    {
        public OrderedDictionary<Status, List<Quest>> Quests = new OrderedDictionary<Status, List<Quest>>();

        public event EventHandler<CollectionViewItemEventArgs> RowActioned;

        public SkillsQuestBinder(OrderedDictionary<Status, List<Quest>> quests)
        {
            Quests = quests;
        }
        public SkillsQuestBinder() : this(new OrderedDictionary<Status, List<Quest>>())
        {
        }

        public void BindItem(ICollectionViewItem item, Position position)
        {
        }

        public void BindSectionHeader(ICollectionViewItem item, int section)
        {
        }

        public object GetDataForItem(Position position)
        {
            // Sections follow the dictionary's insertion order, so section 1, row 2 is the third
            // quest in the second entry's list.
            return Quests.ElementAt(position.Section).Value.ElementAt(position.Row);
        }

        public bool DisplaySectionHeaders()
        {
            return false;
        }

        public object GetDataForSectionHeader(int section)
        {
            return Quests.ElementAt(section).Key;
        }

        public int GetItemCount(int section)
        {
            return Quests.ElementAt(section).Value.Count();
        }

        public int GetSectionCount()
        {
            return Quests.Count();
        }

        public Type GetTypeForItem(Position position)
        {
            // The type is chosen by section index alone, so whichever status was inserted first is
            // shown with the in-progress item.
            return position.Section != 0 ? typeof(DashboardQuestStartLevelCollectionItem) : typeof(DashboardQuestInProgressCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        public void OnItemActioned(Position position)
        {
            if (RowActioned != null)
            {
                RowActioned(this, new CollectionViewItemEventArgs(position));
            }
        }
    }
}
