/*
 * A label whose padding is an EdgeInsets value; setting Padding stores it and pushes all four
 * sides to the native view.
 */
using Android.Content;
using Android.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class PaddedLabel : XLabel
    {
        /// <summary>
        /// The constructor does not apply this default of 5 on each side; it shows only once the
        /// setter runs.
        /// </summary>
        EdgeInsets padding = new EdgeInsets(5, 5, 5, 5);

        public PaddedLabel(Context Activity) : base(Activity)
        {
        }

        void UpdatePaddingNative()
        {
            this.SetPadding(padding.Left, padding.Top, padding.Right, padding.Bottom);
        }

        public EdgeInsets Padding
        {
            get
            {
                return padding;
            }

            set
            {
                padding = value;

                UpdatePaddingNative();
            }
        }
    }
}
