/*
 * Feeds a chart legend list with one row per quest in a single section, with no headers. Each row
 * is a ChartLegendCollectionItem that gets its quest and then redraws through Bind. Taps on rows
 * do nothing.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Pelnetix.Models;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Views
{
    public class ChartLegendBinder : ICollectionViewBinder
    {
        public List<Quest> quests = new List<Quest>();

        public ChartLegendBinder(List<Quest> quests)
        {
            // Keeps the caller's list rather than a copy, so the row count follows later changes
            // to it.
            this.quests = quests;
        }

        /// <summary>
        /// Assumes the view created a ChartLegendCollectionItem, as GetTypeForItem asks. Another
        /// item type would make the cast null and Bind would throw.
        /// </summary>
        public void BindItem(ICollectionViewItem item, Position position)
        {
            (item as ChartLegendCollectionItem).quest = quests[position.Row];
            (item as ChartLegendCollectionItem).Bind();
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
            return typeof(ChartLegendCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        public void OnItemActioned(Position position)
        {

        }
    }
}
