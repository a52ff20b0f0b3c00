/*
 * Provides a title-style button with a bold 28 pt label on the left and a 25-size chevron icon.
 * ConfigureDefaults sets the look and then moves the native label from centred to vertically
 * centred and left-aligned. ShowChevron switches the chevron between stone-coloured and
 * transparent. A hidden chevron keeps its icon, only in a transparent colour.
 */
using Android.Content;
using Android.Widget;
using Pelnetix;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class TitleButton : XIconTextButton
    {
        public const int DefaultHeight = 45;

        /// <summary>
        /// Its initializer runs before the base constructor, so it is already true if the base
        /// calls ConfigureDefaults during construction.
        /// </summary>
        private bool showChevron = true;

        public TitleButton(Context context): base(context) { }

        private void ConfigureViewNative()
        {
            // Assumes the label sits in a RelativeLayout with RelativeLayout.LayoutParams;
            // otherwise the cast yields null and the next line throws.
            var parameters = this.FindDescendant<RelativeLayout>().FindDescendant<XLabel>().LayoutParameters as RelativeLayout.LayoutParams;
            parameters.RemoveRule(LayoutRules.CenterInParent);
            parameters.AddRule(LayoutRules.CenterVertical);
            parameters.AddRule(LayoutRules.AlignParentLeft);
        }

        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults();

            Alignment = IconTextButtonAlignment.TextOnLeftOfImage;

            BorderWidth = 0.0f;
            BackgroundColour = HighlightedBackgroundColour = Colour.Transparent;
            Font = BrandFont.MuliExtraBold(28f);
            Icon = Pelnetix.Icon.Image("chevron-right", 25, showChevron ? BrandColour.Stone2 : Colour.Transparent);
            HighlightedIcon = Pelnetix.Icon.Image("chevron-right", 25, showChevron ? BrandColour.Stone2 : Colour.Transparent);

            ConfigureViewNative();
        }

        /// <summary>
        /// Replaces both the normal and highlighted icons so the pressed state matches the chosen
        /// visibility.
        /// </summary>
        public void ShowChevron(bool showChevron)
        {
            this.showChevron = showChevron;
            Icon = Pelnetix.Icon.Image("chevron-right", 25, this.showChevron ? BrandColour.Stone2 : Colour.Transparent);
            HighlightedIcon = Pelnetix.Icon.Image("chevron-right", 25, this.showChevron ? BrandColour.Stone2 : Colour.Transparent);
        }
    }
}
