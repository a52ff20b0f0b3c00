/*
 * Carries a module and one of four selection types (log, logged, delete, deleted) to listeners
 * notified by FlowManager.UpdateAction, which builds one instance per listener.
 */
using System;
using Pelnetix.Models;
using Pelnetix.Views;
using Newtonsoft.Json;

namespace Pelnetix
{
    public class ActionSelectedEventArgs: EventArgs
    {
        public Module Module;
        public ActionSelectionType Type;

        public enum ActionSelectionType
        {
            Log,
            Logged,
            Delete,
            Deleted
        }

        public ActionSelectedEventArgs(Module Module, ActionSelectionType Type)
        {
            this.Module = Module;
            this.Type = Type;
        }
    }
}
