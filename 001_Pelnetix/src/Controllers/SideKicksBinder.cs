/*
 * Supplies a single-section list of sidekick rows that start collapsed and toggle when actioned.
 * The Sidekicks setter rebuilds the collapsed flags. BindItem pairs each sidekick with the first
 * quest whose ID matches its QuestID, and OnItemActioned flips the row's flag before raising
 * RowActioned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
    public class SideKicksBinder : ICollectionViewBinder
    {
        public event EventHandler RowActioned;

        private List<Sidekick> _sidekicks = new List<Sidekick>();
        private List<bool> isCollapsedList = new List<bool>();

        public List<Sidekick> Sidekicks {
            get {
                return _sidekicks;
            }
            // Any assignment, including the constructor's, resets every row to collapsed; a null
            // list throws in the loop.
            set {
                _sidekicks = value;

                isCollapsedList.Clear();
                foreach (var item in value)
                {
                    isCollapsedList.Add(true);
                }
            }
        }

        /// <summary>
        /// A plain field, so reassigning it touches no flags and affects only later binds.
        /// </summary>
        public List<Quest> Quests;
        public SideKicksBinder(List<Sidekick> Sidekick, List<Quest> Quests) { 

            Sidekicks = Sidekick;
            this.Quests = Quests;

        }

        public void BindItem(ICollectionViewItem item, Position position)
        {
            ProfileSideKickCollectionItem cell = item as ProfileSideKickCollectionItem;
            cell.Sidekick = Sidekicks[position.Row];
            // Quest is null when no quest ID matches the sidekick's QuestID.
            cell.Quest = Quests.FirstOrDefault(q => q.ID == (cell.Sidekick.QuestID));
            cell.Collapsed = isCollapsedList[position.Row];
            cell.Bind();
        }

        public void BindSectionHeader(ICollectionViewItem item, int section)
        {

        }

        public bool DisplaySectionHeaders()
        {
            return false;
        }

        /// <summary>
        /// Returns a boxed (Sidekick, bool) tuple of the row and its collapsed flag.
        /// </summary>
        public object GetDataForItem(Position position)
        {
            return (Sidekicks[position.Row], isCollapsedList[position.Row]);
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return Sidekicks.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(ProfileSideKickCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        public void OnItemActioned(Position position)
        {
            // Flips even with no subscriber, so the next bind of this row shows the new state.
            isCollapsedList[position.Row] = !isCollapsedList[position.Row];
            RowActioned?.Invoke(this, new CollectionViewItemEventArgs(position));
        }
    }
}
