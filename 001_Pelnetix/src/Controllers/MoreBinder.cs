/*
 * Supplies a single-section list of pages, shows each page's title in a cell and reports taps by
 * position through RowActioned.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
    public class MoreBinder : ICollectionViewBinder
    {
        public event EventHandler RowActioned;

        /// <summary>
        /// Holds the caller's list by reference rather than a copy, so pages added there change
        /// GetItemCount on its next query.
        /// </summary>
        public List<Page> Pages = new List<Page>();
        public MoreBinder(List<Page> Pages) { 

            this.Pages = Pages;
           
        }

        /// <summary>
        /// Only the title reaches the cell, while GetDataForItem hands out the whole page.
        /// </summary>
        public void BindItem(ICollectionViewItem item, Position position)
        {
            (item as MoreCollectionItem).Title = Pages[position.Row].Title;
            (item as MoreCollectionItem).Bind();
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
            return Pages[position.Row];
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return Pages.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(MoreCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        /// <summary>
        /// Raises RowActioned with the position wrapped in CollectionViewItemEventArgs; nothing
        /// happens when no handler is attached.
        /// </summary>
        public void OnItemActioned(Position position)
        {
            RowActioned?.Invoke(this, new CollectionViewItemEventArgs(position));
        }
    }
}
