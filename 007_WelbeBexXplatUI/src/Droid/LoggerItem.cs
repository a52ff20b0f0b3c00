/*
 * Log line cell that shows green 8-point light text on black, with margins of 5 at the sides and
 * 10 above and below. Its height follows its text.
 */
using Android.Content;
using Android.Widget;
using WelbeBex.Xplat.UI;
using static Android.Widget.LinearLayout;
using static Android.Widget.RelativeLayout;
using View = Android.Views.View;

namespace WelbeBex.Xplat.UI.Droid
{
    class LoggerItem : XCollectionViewItem
    {
        XLabel label;

        public LoggerItem (Context context) : base (context)
        {
            InitialiseSubViews();
            View.AddView (label, -1, -1, layout => 
            {
                layout.LeftMargin = 5.dp();
                layout.TopMargin = 10.dp ();
                layout.RightMargin = 5.dp();
                layout.BottomMargin = 10.dp ();
            });
        }

        /// <summary>
        /// Text reads and writes the label directly, bypassing Data, so a later Bind overwrites it.
        /// </summary>
        public string Text 
        {
            get => label.Text;
            set => label.Text = value;
        }

        protected void InitialiseSubViews()
        {
            // With Height as the dynamic dimension, GetLayoutParams returns matching width and
            // wrapped height, so long entries make the row taller.
            DynamicDimension = DimensionType.Height;
            BackgroundColour = Colour.Black;
            this.label = CreateView<XLabel>(config: label => 
            {
                label.Font = SystemFont.Light (8);
                label.TextColour = Colour.Green;
                label.MaximumLines = 0;
            });
        }

        public override void Bind()
        {
            label.Text = Data as string;
        }

        public override void Unbind()
        {
            // Unbind leaves an empty string, whereas Bind sets null for data that is not a string.
            label.Text = string.Empty;
        }
    }
}
