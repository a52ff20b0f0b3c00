/*
 * Carries a step to FlowManager's step-selected and step-state-changed listeners.
 */
using System;
using Pelnetix.Models;
using Pelnetix.Views;

namespace Pelnetix
{
    public class StepSelectedEventArgs : EventArgs
    {
        public Step Step;

        public StepSelectedEventArgs(Step Step)
        {
            this.Step = Step;
        }
    }
}
