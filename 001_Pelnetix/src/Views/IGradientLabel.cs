/*
 * Container view contract that exposes a settable start colour and end colour.
 */
using WelbeBex.Xplat.UI;

namespace Pelnetix.Views
{
    public interface IGradientLabel : IContainerView
    {
        Colour StartColour { get; set; }
        Colour EndColour { get; set; }
    }
}
