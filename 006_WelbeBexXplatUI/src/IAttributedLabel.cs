/*
 * Label contract adding attributed text, fit-to-width font sizing, link colour and a link-clicked
 * event.
 */
using System;

namespace WelbeBex.Xplat.UI
{
    using Droid;

    public interface IAttributedLabel : ILabel
    {
        XAttributedText AttributedText { get; set; }

        bool AdjustsFontSizeToFitWidth { get; set; }

        event Action<Uri> LinkActioned;
        void SetLinkTextColour(Colour color);
    }
}
