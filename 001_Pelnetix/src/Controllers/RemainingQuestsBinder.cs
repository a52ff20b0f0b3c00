/*
 * Supplies a single-section list of quests, pairing each with the sidekick tied to it. BindItem
 * finds the first sidekick whose QuestID matches the quest's ID and passes both to the cell. Taps
 * are forwarded as RowActioned with the row's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
    public class RemainingQuestsBinder : ICollectionViewBinder
    {
        public event EventHandler RowActioned;

        /// <summary>
        /// Searched in full on every bind, so the cost of binding grows with the number of
        /// sidekicks.
        /// </summary>
        List<Sidekick> sidekicks = new List<Sidekick>();
        List<Quest> quests = new List<Quest>();
        public RemainingQuestsBinder(List<Sidekick> sidekicks, List<Quest> quests)
        {

            this.sidekicks = sidekicks;
            this.quests = quests;
        }

        public void BindItem(ICollectionViewItem item, Position position)
        {
            Quest quest = quests[position.Row];
            // Null when no sidekick has this quest's ID; if several match, only the first in list
            // order is used.
            Sidekick sidekick = sidekicks.FirstOrDefault(s => s.QuestID==quest.ID);
            (item as RemainingQuestCollectionItem).Quest = quest;
            (item as RemainingQuestCollectionItem).Sidekick = sidekick;
            (item as RemainingQuestCollectionItem).Bind();
        }

        public void BindSectionHeader(ICollectionViewItem item, int section)
        {

        }

        public bool DisplaySectionHeaders()
        {
            return false;
        }

        /// <summary>
        /// Returns just the quest; the sidekick is not part of the item data.
        /// </summary>
        public object GetDataForItem(Position position)
        {
            return quests[position.Row];
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return quests.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(RemainingQuestCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        public void OnItemActioned(Position position)
        {
            RowActioned?.Invoke(this, new CollectionViewItemEventArgs(position));
        }
    }
}
