/*
 * Pairs a user note with the kind of note action, for listeners notified through
 * FlowManager.UpdateNote.
 */
using System;
using Pelnetix.Models;
using Pelnetix.Views;

namespace Pelnetix
{
    public class ActionNoteEventArgs : EventArgs
    {
        public UserNote UserNote;
        public ActionNoteType actionNoteType;

        public ActionNoteEventArgs(UserNote UserNote, ActionNoteType actionNoteType)
        {
            this.UserNote = UserNote;
            this.actionNoteType = actionNoteType;
        }
    }
}
