/*
 * Supplies a single-section collection view with achievement rows, each paired with its quest and
 * a collapsed flag. The constructor stores both lists and marks every row collapsed. BindItem
 * copies the row's achievement, matching quest and flag into the cell, and OnItemActioned flips
 * that flag before raising RowActioned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
    public class AchievementsDetailBinder : ICollectionViewBinder
    {
        public event EventHandler RowActioned;
        public event EventHandler NeedsLayout;

        private List<Achievement> _achievements = new List<Achievement>();
        /// <summary>
        /// Indexed in step with _achievements, and read by row in both BindItem and GetDataForItem.
        /// </summary>
        private List<bool> isCollapsedList = new List<bool>();
        List<Quest> quests;

        public List<Achievement> achievements
        {
            get
            {
                return _achievements;
            }
            // Replacing the list leaves the flags alone, so ResetSelections must follow to keep
            // both lists the same length.
            set
            {
                _achievements = value;
            }
        }

        public AchievementsDetailBinder(List<Achievement> achievements, List<Quest> quests)
        {

            this.achievements = achievements;
            this.quests = quests;
            ResetSelections();
        }

        /// <summary>
        /// Builds one true per achievement, so three achievements give [true, true, true]; a null
        /// list throws in the loop.
        /// </summary>
        public void ResetSelections()
        {
            isCollapsedList.Clear();
            foreach (var item in achievements)
            {
                isCollapsedList.Add(true);
            }
        }

        /// <summary>
        /// The quest is the first whose ID equals the achievement's QuestID, or null if none does.
        /// A cell of another type turns the as-cast null, and the first assignment throws.
        /// </summary>
        public void BindItem(ICollectionViewItem item, Position position)
        {
            (item as AchievementDetailCollectionItem).Achievement = achievements[position.Row];
            (item as AchievementDetailCollectionItem).Quest = quests.FirstOrDefault((q) => { return q.ID == achievements[position.Row].QuestID; });
            (item as AchievementDetailCollectionItem).Collapsed = isCollapsedList[position.Row];
            (item as AchievementDetailCollectionItem).Bind();
        }

        public void BindSectionHeader(ICollectionViewItem item, int section)
        {

        }

        public bool DisplaySectionHeaders()
        {
            return false;
        }

        /// <summary>
        /// Returns a boxed (Achievement, bool) tuple of the row and its collapsed flag.
        /// </summary>
        public object GetDataForItem(Position position)
        {
            Achievement achievement = achievements[position.Row];
            bool isCollapsed = isCollapsedList[position.Row];
            return (achievement, isCollapsed);
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return achievements.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(AchievementDetailCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        public void OnItemActioned(Position position)
        {
            // With no RowActioned handler attached, the flag is not flipped either.
            if (RowActioned != null)
            {
                isCollapsedList[position.Row] = !isCollapsedList[position.Row];
                RowActioned(this, new CollectionViewItemEventArgs(position));
            }
        }
    }
}
