/*
 * Feeds a checklist of suggestions in one section from a dictionary that maps each suggestion
 * title to its checked state. Rows follow the dictionary's enumeration order, read by position
 * with ElementAt. A tap flips the row's checked value and raises RowActioned with empty arguments,
 * so listeners read the new state from Suggestions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Pelnetix.Models;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Views
{
    public class SuggestionsBinder : ICollectionViewBinder
    {
        public event EventHandler RowActioned;

        /// <summary>
        /// The caller fills this before the list loads. Keys must be unique, so two suggestions
        /// with the same title share one row.
        /// </summary>
        public Dictionary<string, bool> Suggestions = new Dictionary<string, bool>();

        public SuggestionsBinder()
        {

        }

        public void BindItem(ICollectionViewItem item, Position position)
        {
            (item as SuggestionCollectionItem).Suggestion = Suggestions.ElementAt(position.Row).Key;
            (item as SuggestionCollectionItem).IsChecked = Suggestions.ElementAt(position.Row).Value;
            (item as SuggestionCollectionItem).Bind();
        }

        public void BindSectionHeader(ICollectionViewItem item, int section)
        {

        }

        public bool DisplaySectionHeaders()
        {
            return false;
        }

        /// <summary>
        /// Returns the boxed key/value pair, not just the title.
        /// </summary>
        public object GetDataForItem(Position position)
        {
            return Suggestions.ElementAt(position.Row);
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return Suggestions.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(SuggestionCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        /// <summary>
        /// Reassigning an existing key keeps its position, so a toggled row stays where it was. For
        /// example, {"A": false} becomes {"A": true} after tapping row 0.
        /// </summary>
        public void OnItemActioned(Position position)
        {
            var suggestionTitle = Suggestions.ElementAt(position.Row).Key;
            Suggestions[suggestionTitle] = !Suggestions[suggestionTitle];

            if (RowActioned != null)
            {
                RowActioned(this, EventArgs.Empty);
            }
        }
    }
}
