/*
 * Event arguments carrying one public integer index, which the constructor sets.
 */
using System;

namespace Pelnetix
{
    public class TabBarItemSelectedEventArgs : EventArgs
    {
        public int Index;

        public TabBarItemSelectedEventArgs(int Index)
        {
            this.Index = Index;
        }
    }
}
