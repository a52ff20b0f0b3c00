/*
 * Defines two trailing-icon kinds and a container view contract with label, value and hint text, a
 * chosen trailing icon, and a tap event.
 */
using System;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Views
{
    public enum TrailingIcon
    {
        Info,
        TogglePasswordVisibility
    }

    public interface IMaterialTextField : IContainerView
    {
        string LabelText { get; set; }
        string ValueText { get; set; }
        string HintText { get; set; }
        TrailingIcon TrailingIcon { get; set; }
        /// <summary>
        /// Plain EventHandler, so no tap details are passed.
        /// </summary>
        event EventHandler TrailingViewTapped;
    }
}
