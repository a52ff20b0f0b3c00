/*
 * Carries the selected level to listeners notified through FlowManager.LevelSelected.
 */
using System;
using Pelnetix.Models;
using Pelnetix.Views;

namespace Pelnetix
{
    public class LevelSelectedEventArgs : EventArgs
    {
        public Level Level;

        public LevelSelectedEventArgs(Level Level)
        {
            this.Level = Level;
        }
    }
}
