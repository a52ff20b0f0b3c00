/*
 * Supplies a single-section list of status rows and marks as active any row whose title matches
 * the current user's status title. Taps are forwarded as RowActioned with the row's position.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
    public class StatusBinder : ICollectionViewBinder
    {
        public event EventHandler RowActioned;

        public List<UserDataStatus> statuses = new List<UserDataStatus>();
        public StatusBinder(List<UserDataStatus> statuses) { 

            this.statuses = statuses;
           
        }

        /// <summary>
        /// IsActive uses case-sensitive ordinal string equality on titles, so two statuses with the
        /// same title both show as active. If the current status title is null, calling Equals on
        /// it throws.
        /// </summary>
        public void BindItem(ICollectionViewItem item, Position position)
        {
            (item as StatusCollectionItem).Status = statuses[position.Row];
            (item as StatusCollectionItem).IsActive = App.UserData.Status.Title.Equals(statuses[position.Row].Title);
            (item as StatusCollectionItem).Bind();
        }

        public void BindSectionHeader(ICollectionViewItem item, int section)
        {

        }

        public bool DisplaySectionHeaders()
        {
            return false;
        }

        /// <summary>
        /// Returns the status only; the active state is recomputed from App.UserData on each bind.
        /// </summary>
        public object GetDataForItem(Position position)
        {
            return statuses[position.Row];
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return statuses.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(StatusCollectionItem);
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
