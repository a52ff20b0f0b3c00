/*
 * Container view contract for a tab bar with write-only items and colours, a readable and writable
 * selected position, and a selection event.
 */
using WelbeBex.Xplat.UI;
using System;

namespace Pelnetix.Views
{
    public interface IMaterialTabBar : IContainerView
    {
        /// <summary>
        /// Write-only, so the items cannot be read back through this interface.
        /// </summary>
        string[] Items { set; }
        Colour TintColour { set; }
        Colour SelectedItemTintColour { set; }
        Colour UnSelectedItemTintColour { set; }
        Colour BottomLineColour { set; }
        Colour TopLineColour { set; }
        int SelectedItemPosition { get; set; }
        event EventHandler<TabBarItemSelectedEventArgs> SegmentChanged;
    }
}
