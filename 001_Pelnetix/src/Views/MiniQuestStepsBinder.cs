/*
 * Feeds a list of quest steps in a single section and keeps single-choice state in isCheckedList,
 * one flag per step. Replacing Steps or constructing the binder rebuilds those flags so their
 * count matches the steps. A tap clears every flag, sets the tapped row's flag and raises
 * RowActioned with the row's position.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Pelnetix.Models;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Views
{
    public class MiniQuestStepsBinder : ICollectionViewBinder
    {
        public event EventHandler RowActioned;

        public int currentQuestion;

        /// <summary>
        /// Setting Steps calls Init, so the check flags are rebuilt to the new length. Replacing
        /// the list without this setter would let the flags fall out of step with the rows.
        /// </summary>
        public List<Step> Steps { 
            get 
            { 
                return steps; 
            }
            set 
            { 
                steps = value;
                Init();
            }
        }

        private List<Step> steps = new List<Step>();
        List<bool> isCheckedList = new List<bool>();

        public MiniQuestStepsBinder(List<Step> steps)
        {
            this.steps = steps;
            Init();
        }

        /// <summary>
        /// Clears the flags and adds one false per step. For 4 steps the result is four unchecked
        /// flags.
        /// </summary>
        void Init()
        {
            isCheckedList.Clear();
            int index = 0;
            foreach (var questStep in steps)
            {
                isCheckedList.Add(false);
                index += 1;
            }
        }

        /// <summary>
        /// Marks where the row sits so the item can draw connectors. With 3 steps, row 0 is first,
        /// row 2 is last, and row 1 is neither.
        /// </summary>
        public void BindItem(ICollectionViewItem item, Position position)
        {
            (item as MiniQuestStepCollectionItem).Step = steps[position.Row];
            (item as MiniQuestStepCollectionItem).IsLast = position.Row == (steps.Count - 1);
            (item as MiniQuestStepCollectionItem).IsFirst = position.Row == 0;
            (item as MiniQuestStepCollectionItem).Bind();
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
            return steps[position.Row];
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        public int GetItemCount(int section)
        {
            return steps.Count;
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(MiniQuestStepCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        /// <summary>
        /// Only one flag stays set after a tap. A row index beyond the flag list would throw, so
        /// the flags must match the current steps.
        /// </summary>
        public void OnItemActioned(Position position)
        {
            for (int i = 0; i < isCheckedList.Count; i += 1)
            {
                isCheckedList[i] = false;
            }
            isCheckedList[position.Row] = true;

            if (RowActioned != null)
            {
                // Listeners receive CollectionViewItemEventArgs that carry the tapped position.
                RowActioned(this, new CollectionViewItemEventArgs(position));
            }
        }
    }
}
