/*
 * Tracks which strengths in a single-section collection view are selected, and in what order. The
 * constructor builds one selection option per strength, in the same index order as the strength
 * list, and numbers the initially selected ones. The binder methods then read both lists by row
 * index. OnItemActioned toggles a row on each tap, with a swap mode in which the order of a
 * just-deselected strength passes to the next strength picked. OrderedStrengths returns the
 * selected strengths sorted by that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeBex.Xplat.UI;
using Pelnetix.Models;
using Pelnetix.Views;

namespace Pelnetix.Controllers
{
    public class StrengthsBinder : ICollectionViewBinder
    {
        private List<Strength> _strengths = new List<Strength>();
        /// <summary>
        /// Parallel to _strengths: the option at index i belongs to _strengths[i], and BindItem and
        /// OnItemActioned rely on this.
        /// </summary>
        private List<Models.StrengthSelectionOption> selectionList = new List<Models.StrengthSelectionOption>();

        private int selectionsCount
        {
            get
            {
                // This count is recomputed on every read. Callers read it after setting
                // IsSelected, so the item just selected is included.
                return selectionList.Count(v => v.IsSelected);
            }
        }

        public event EventHandler RowActioned;
        public event EventHandler<StrengthSelectionEventArgs> SelectionChanged;

        public StrengthsBinder(List<Strength> allStrengths, List<Strength> selectedStrengths)
        {
            _strengths = allStrengths;

            foreach (var str in _strengths)
            {
                // Populate the selectionList with the allStrengths data
                Models.StrengthSelectionOption option = new Models.StrengthSelectionOption(str.ID, 0, false);
                selectionList.Add(option);
            }

            // With more than ten initial selections, orders simply run 1, 2, 3 in the order of
            // selectedStrengths.
            if (selectedStrengths.Count > 10)
            {

                var viewmodelIndexOfStrength = selectedStrengths.Select(strength => _strengths.IndexOf(strength));

                foreach (var index in viewmodelIndexOfStrength)
                {
                    selectionList[index].IsSelected = true;
                    var newOrderNum = selectionsCount;
                    selectionList[index].Order = newOrderNum;
                }
            }
            else
            {

                var viewmodelIndexOfStrength = selectedStrengths.Select(strength => _strengths.IndexOf(strength));

                foreach (var index in viewmodelIndexOfStrength)
                {
                    selectionList[index].IsSelected = true;

                    // The first five selections keep their count as the order. Later ones are
                    // shifted up: the sixth gets 24 - (10 - 6) = 20, and the seventh gets 21.
                    var newOrderNum = selectionsCount > 5 ? (24 - (10 - selectionsCount)) : selectionsCount;

                    selectionList[index].Order = newOrderNum;
                }
            }
        }

        /// <summary>
        /// This holds the option most recently deselected. While it is set, the next tap on an
        /// unselected row gives that row this option's order.
        /// </summary>
        StrengthSelectionOption deselectedOption = null;
        /// <summary>
        /// This mirrors the pending option's Order for SelectionChanged. It is null when no
        /// deselection is pending.
        /// </summary>
        int? deselectionNumber = null;

        public void ResetSelections()
        {
            // Every option goes back to unselected with order 0.
            foreach (var o in selectionList)
            {
                o.Order = 0;
                o.IsSelected = false;
            }
        }

        public List<Strength> OrderedStrengths
        {
            get
            {
                // Only the Order values from this list are used. The final OrderBy sorts
                // ascending, so the result runs from lowest to highest order. OrderBy is stable,
                // so ties keep _strengths order.
                var orderedSelections = selectionList.Where(i => i.IsSelected).OrderBy(i => i.Order).Reverse().ToList();

                var list = _strengths
                    .Where(s => orderedSelections
                    .Exists(i => i.Id == s.ID))
                    .OrderBy(s =>
                        orderedSelections.FirstOrDefault(i =>
                        i.Id == s.ID).Order)
                    .ToList();

                return list;
            }

        }

        /// <summary>
        /// Bind the item.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="position">Position.</param>
        public void BindItem(ICollectionViewItem item, Position position)
        {
            (item as StrengthsCollectionItem).Strength = _strengths[position.Row];
            (item as StrengthsCollectionItem).SetIsChecked(selectionList[position.Row]);
            (item as StrengthsCollectionItem).Bind();
        }

        public void BindSectionHeader(ICollectionViewItem item, int section) { }

        public bool DisplaySectionHeaders() => false;

        public object GetDataForItem(Position position)
        {
            return _strengths[position.Row];
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        /// <summary>
        /// The section is ignored, since GetSectionCount reports a single section.
        /// </summary>
        public int GetItemCount(int section)
        {
            return _strengths.Count;
        }

        public int GetSectionCount() => 1;

        public Type GetTypeForItem(Position position)
        {
            return typeof(StrengthsCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section) => null;

        /// <summary>
        /// Tapping the row that was just deselected takes the first branch and restores it with its
        /// own order. Tapping a selected row while a deselection is pending matches no branch, so
        /// only the events fire.
        /// </summary>
        public void OnItemActioned(Position position)
        {
            // User selected a replacement for the deselected strength. It takes over the deselected strength's order
            if (deselectedOption != null && !selectionList[position.Row].IsSelected)
            {
                selectionList[position.Row].IsSelected = true;
                // For example, if a strength with order 3 was deselected, the strength tapped next
                // becomes selected with order 3. The deselected strength's number is reused rather
                // than appended.
                selectionList[position.Row].Order = deselectedOption.Order;
                deselectedOption = null;
                deselectionNumber = null;
            }

            // User attempted to deselect the strength. We need to remove it and indicate that it's deselected
            else if (selectionList[position.Row].IsSelected && deselectedOption == null)
            {
                selectionList[position.Row].IsSelected = false;
                deselectedOption = selectionList[position.Row];
                deselectionNumber = deselectedOption.Order;
            }

            // User attempted to select a strength. We need to select it
            else if (!selectionList[position.Row].IsSelected && deselectedOption == null)
            {
                selectionList[position.Row].IsSelected = true;
                var newOrderNum = selectionsCount;
                // A new selection gets the count including itself, so the third selected strength
                // gets order 3.
                selectionList[position.Row].Order = newOrderNum;
            }

            // Emit view events for the element
            SelectionChanged?.Invoke(this, new StrengthSelectionEventArgs(selectionsCount, deselectionNumber));
            // This is raised after SelectionChanged on every tap, whichever branch ran, including
            // taps that changed nothing.
            RowActioned?.Invoke(this, new CollectionViewItemEventArgs(position));
        }
    }
}
