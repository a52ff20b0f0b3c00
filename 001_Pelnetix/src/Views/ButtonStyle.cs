/*
 * Names the visual styles a button can take, from filled and outlined to transparent variants.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Views
{
    /// <summary>
    /// Values are implicit and count from 0 in declaration order, so inserting or reordering
    /// members changes any stored number.
    /// </summary>
    public enum ButtonStyle
    {
        TransparentWhite,
        FilledOrangeWithShadow,
        FilledPurpleWithShadow,
        FilledMagentaWithShadow,
        FilledBlueWithShadow,
        FilledPepperWithShadow,
        FilledYellowWithShadow, 
        FilledCranberryWithShadow,
        FilledTealWithShadow,
        FilledElectricWithShadow,
        OutlinedWhite,
        FilledWhite,
        FilledOrangeWithIcon,
        OutlinedWhiteWithIcon,
        NoFillOrange,
        NoFillNoBorderWithIcon,
        FilledGreyNoIcon,
        TransparentWhiteBorder,
        TransparentDarkBorder,
        TransparentOrangeBorder,
    }
}
