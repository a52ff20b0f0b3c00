/*
 * Supplies a single-section list of redeemable offers. BindItem hands each cell its offer and then
 * a callback that routes the cell's redeem action back through OnItemActioned with the bound
 * position. OnItemActioned then raises RowActioned.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
    public class RedeemBinder : ICollectionViewBinder
    {
        public event EventHandler<Position> RedeemActioned;
        public event EventHandler RowActioned;

        /// <summary>
        /// Held by reference, so the caller's list and the row count stay in step.
        /// </summary>
        public List<Offer> offers = new List<Offer>();
        public RedeemBinder(List<Offer> offers) { 

            this.offers = offers;
           
        }

        public void BindItem(ICollectionViewItem item, Position position)
        {
            (item as RedeemPointsCollectionItem).offer = offers[position.Row];
            // The cell is cast with as, so a cell of another type yields null and the first
            // assignment throws.
            var collectionItem = item as RedeemPointsCollectionItem;
            collectionItem.Bind();
            // Each bind replaces the cell's handler, so a recycled cell raises only the position
            // of its latest bind.
            collectionItem.RedeemActioned = () => OnItemActioned(position);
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
            return offers[position.Row];
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return offers.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(RedeemPointsCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        /// <summary>
        /// Row actions and the cell's redeem callback both end here with the same event arguments,
        /// so the event alone does not tell them apart.
        /// </summary>
        public void OnItemActioned(Position position)
        {
            RowActioned?.Invoke(this, new CollectionViewItemEventArgs(position));
        }
    }
}
