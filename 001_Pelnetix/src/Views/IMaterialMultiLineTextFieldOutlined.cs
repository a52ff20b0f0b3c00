/*
 * Contract for a multi-line container view with readable and writable label text and value text.
 */
using System;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Views
{
    public interface IMaterialMultiLineTextFieldOutlined : IContainerView
    {
        string LabelText { get; set; }
        string ValueText { get; set; }
        /// <summary>
        /// This is a delegate property rather than an event, so assigning it replaces any earlier
        /// handler.
        /// </summary>
        EventHandler<TextfieldEventArgs> TextDidChanged { get; set; }
    }
}
