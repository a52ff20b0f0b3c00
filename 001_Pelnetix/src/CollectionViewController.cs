/*
 * Declares EventArgs subclasses that carry payloads for UI events: a collection item's Position, a
 * step type with its expandable state, strength selection counts, and an actioned module. Each one
 * copies its constructor arguments into public mutable fields without validation.
 */
using System;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelbeBex.Xplat.UI.Droid;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat;

namespace Pelnetix
{
    public class CollectionViewItemEventArgs : EventArgs
    {
        public Position Position;

        public CollectionViewItemEventArgs(Position Position)
        {
            this.Position = Position;
        }
    }

    public class SkillsQuestFlowChangedEventArgs : EventArgs
    {
        public Controllers.StepType StepType;
        public Views.ExpandableStepState State;

        public SkillsQuestFlowChangedEventArgs(Controllers.StepType StepType, Views.ExpandableStepState State)
        {
            this.StepType = StepType;
            this.State = State;
        }
    }

    public class StrengthSelectionEventArgs : EventArgs
    {
        /// <summary>
        /// Nullable so an event can report a selection change with no deselection; it stays null
        /// when only the count is passed.
        /// </summary>
        public int? DeselectionNumber;
        public int SelectionsCount;

        /// <summary>
        /// The constructor takes the count first and the optional deselection second, which is the
        /// reverse of the field order.
        /// </summary>
        public StrengthSelectionEventArgs(int selectionsCount, int? deselectionNumber = null)
        {
            DeselectionNumber = deselectionNumber;
            SelectionsCount = selectionsCount;
        }
    }


    public class ArticleActionedEventArgs : EventArgs
    {
        public Models.Module Module;

        public ArticleActionedEventArgs(Models.Module Module)
        {
            this.Module = Module;
        }
    }
}
