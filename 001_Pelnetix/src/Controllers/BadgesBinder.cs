/*
 * Binds a single-section grid of badge cells, one row per mini quest. Rows are counted from
 * miniQuests but filled from userBadges, so rows past the end of userBadges bind a null badge. The
 * showLabels setting is passed to every cell.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
    public class BadgesBinder : ICollectionViewBinder
    {
        public event EventHandler RowActioned;

        public List<Quest> miniQuests =  new List<Quest>();
        public List<Badge> userBadges = new List<Badge>();
        public bool showLabels = true;
        public BadgesBinder(List<Quest> miniQuests, List<Badge> userBadges, bool showLabels)
        {
            this.miniQuests = miniQuests;
            this.userBadges = userBadges;
            this.showLabels = showLabels;
        }

        /// <summary>
        /// For example, 5 mini quests and 2 badges give rows 0 and 1 their badges and rows 2 to 4 a
        /// null badge.
        /// </summary>
        public void BindItem(ICollectionViewItem item, Position position)
        {
            (item as BadgeCollectionItem).badge = (position.Row < userBadges.Count) ? userBadges[position.Row] : null;
            var badgeItem = item as BadgeCollectionItem;
            badgeItem.showLabel = showLabels;
            badgeItem.Bind();
        }

        public void BindSectionHeader(ICollectionViewItem item, int section)
        {

        }

        public bool DisplaySectionHeaders()
        {
            return false;
        }

        /// <summary>
        /// Returns the badge while the row is within userBadges and otherwise the mini quest at
        /// that row, so the returned object's type differs by row.
        /// </summary>
        public object GetDataForItem(Position position)
        {
            if (position.Row < userBadges.Count)
            {
                return userBadges[position.Row];
            }
            return miniQuests[position.Row];
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return miniQuests.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(BadgeCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        /// <summary>
        /// Only forwards the position; this binder keeps no per-row state.
        /// </summary>
        public void OnItemActioned(Position position)
        {
            if (RowActioned != null)
            {
                RowActioned(this, new CollectionViewItemEventArgs(position));
            }
        }
    }
}
