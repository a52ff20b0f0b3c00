/*
 * Acts as an in-process event hub: components add callbacks to the public static listener lists,
 * and calls on the Shared instance invoke every callback in the matching list synchronously, in
 * the order they were added. The instance holds no state of its own, so the lists are shared
 * program-wide, and nothing here removes a callback. Each notify method builds a fresh event-args
 * object for each callback, so callbacks never share one args instance. An exception thrown by a
 * callback stops the loop and propagates to the caller.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Controllers;
using Pelnetix.Models;
using Pelnetix.Views;

namespace Pelnetix
{
    public class FlowManager
    {
        /// <summary>
        /// The private constructor plus this static field make Shared the only instance.
        /// </summary>
        public static readonly FlowManager Shared = new FlowManager();
        private FlowManager()
	    {
	    }

        /// <summary>
        /// Each list is a plain List iterated with foreach, so a callback that adds to or removes
        /// from the list being notified causes an InvalidOperationException from the enumerator.
        /// </summary>
        public static List<Action<LevelSelectedEventArgs>> LevelSelectedListeners = new List<Action<LevelSelectedEventArgs>>();
        public static List<Action<ActionSelectedEventArgs>> ActionChangedListeners = new List<Action<ActionSelectedEventArgs>>();
        public static List<Action<StepSelectedEventArgs>> StepSelectedListeners = new List<Action<StepSelectedEventArgs>>();
        public static List<Action<ActionLoggedEventArgs>> ReflectionsAddedListeners = new List<Action<ActionLoggedEventArgs>>();
        public static List<Action<ActionNoteEventArgs>> NoteChangedListeners = new List<Action<ActionNoteEventArgs>>();
        public static List<Action<SkillsQuestFlowChangedEventArgs>> ExpandableStateChangedListeners = new List<Action<SkillsQuestFlowChangedEventArgs>>();
        public static List<Action<SkillsQuestFlowChangedEventArgs>> NextStepListeners = new List<Action<SkillsQuestFlowChangedEventArgs>>();
        public static List<Action<StepSelectedEventArgs>> StepStateChangedListeners = new List<Action<StepSelectedEventArgs>>();
        public static List<Action> UserDataUpdatedListeners = new List<Action>();

        public static List<Action<int>> SwitchToTabBarControllerListeners = new List<Action<int>>();

        public void ExpandableStateChanged(StepType step, ExpandableStepState state)
        {
            foreach(var Handler in ExpandableStateChangedListeners)
            {
                Handler(new SkillsQuestFlowChangedEventArgs(step, state));
            }
        }

        public void StepStateChanged(Step step)
        {
            foreach (var Handler in StepStateChangedListeners)
            {
                Handler(new StepSelectedEventArgs(step));
            }
        }

        public void LevelSelected(Level level)
        {
            foreach (var Handler in LevelSelectedListeners)
            {
                Handler(new LevelSelectedEventArgs(level));
            }
        }

        public void UpdateAction(Module module, ActionSelectedEventArgs.ActionSelectionType type)
        {
            foreach (var Handler in ActionChangedListeners)
            {
                Handler(new ActionSelectedEventArgs(module, type));
            }
        }

        public void ReflectionsAdded(List<UserReflection> Reflections)
        {
            foreach (var Handler in ReflectionsAddedListeners)
            {
                Handler(new ActionLoggedEventArgs(Reflections));
            }
        }

        /// <summary>
        /// actionNoteType defaults to Update, so a caller that passes only the note reports an
        /// update.
        /// </summary>
        public void UpdateNote(UserNote userNote, ActionNoteType actionNoteType = ActionNoteType.Update)
        {
            foreach (var Handler in NoteChangedListeners)
            {
                Handler(new ActionNoteEventArgs(userNote, actionNoteType));
            }
        }


        public void StepSelected(Step Step)
        {
            foreach (var Handler in StepSelectedListeners)
            {
                Handler(new StepSelectedEventArgs(Step));
            }
        }

        // Tab bar
        public void SwitchToTabBarChildController(int i)
        {
            // The raw index is passed to each listener without a range check, and the listeners
            // decide what it means.
            foreach (var Handler in SwitchToTabBarControllerListeners)
            {
                Handler(i);
            }
        }

        public void UserDataUpdated()
        {
            foreach(var Handler in UserDataUpdatedListeners)
	        {
                // Listeners receive no arguments; the updated data is not passed along with the
                // call.
                Handler();
	        }
        }
    }
}
