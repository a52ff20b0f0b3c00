/*
 * Supplies a single-section list of badge rows that each start collapsed and toggle when actioned.
 * Setting badges rebuilds the collapsed flags. BindItem copies a row's badge and flag into the
 * cell, and OnItemActioned flips the flag before raising RowActioned.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
    public class BadgesDetailBinder : ICollectionViewBinder
    {
        public event EventHandler RowActioned;
        public event EventHandler NeedsLayout;

        public List<Badge> badges
        {
            get
            {
                return _badges;
            }
            // Keeps the flags in step with the list: assigning a new list resets every row to
            // collapsed.
            set
            {
                _badges = value;
                ResetSelections();
            }
        }

        public void ResetSelections()
        {
            isCollapsedList.Clear();
            foreach (var item in badges)
            {
                isCollapsedList.Add(true);
            }
        }
        private List<Badge> _badges = new List<Badge>();
        /// <summary>
        /// Field initializers run before the constructor body, so this list already exists when the
        /// constructor's badges assignment calls ResetSelections.
        /// </summary>
        private List<bool> isCollapsedList = new List<bool>();
        public BadgesDetailBinder(List<Badge> badges)
        {

            this.badges = badges;
            // Runs a second time after the setter has already done so; the result is the same
            // all-true list.
            ResetSelections();
        }

        public void BindItem(ICollectionViewItem item, Position position)
        {
            (item as BadgeDetailCollectionItem).Badge = badges[position.Row];
            (item as BadgeDetailCollectionItem).Collapsed = isCollapsedList[position.Row];
            (item as BadgeDetailCollectionItem).Bind();
        }

        public void BindSectionHeader(ICollectionViewItem item, int section)
        {

        }

        public bool DisplaySectionHeaders()
        {
            return false;
        }

        /// <summary>
        /// Returns a boxed (Badge, bool) tuple of the row and its collapsed flag.
        /// </summary>
        public object GetDataForItem(Position position)
        {
            return (badges[position.Row], isCollapsedList[position.Row]);
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return badges.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(BadgeDetailCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        public void OnItemActioned(Position position)
        {
            // The flag flips even when no handler is attached; in that case the null-conditional
            // invoke simply skips the event.
            isCollapsedList[position.Row] = !isCollapsedList[position.Row];
            RowActioned?.Invoke(this, new CollectionViewItemEventArgs(position));
        }
    }
}
