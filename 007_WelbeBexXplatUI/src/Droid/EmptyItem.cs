/*
 * Shows a centred text message as a collection item that fills its cell, taking the text from the
 * bound data when that data is a string.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using WelbeBex.Xplat.UI;
using static Android.Widget.LinearLayout;
using static Android.Widget.RelativeLayout;
using View = Android.Views.View;

namespace WelbeBex.Xplat.UI.Droid
{
    public class EmptyItem : XCollectionViewItem
    {
        XLabel label;

        public EmptyItem(Context context) : base(context)
        {
            SetupViews();

            // -1 and -2 are Android's MatchParent and WrapContent, so the label spans the row
            // width and takes its own height, with a margin of 15 on every side.
            View.AddView (label, -1, -2, config => 
            {
                config.SetMargins (15.dp(), 15.dp(), 15.dp(), 15.dp());
                config.Gravity = GravityFlags.Center;
            });
        }

        protected void SetupViews()
        {
            DynamicDimension = DimensionType.None;
            label = CreateView<XLabel> (config: view => 
            {
                view.Font = SystemFont.Regular (14);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
            });
        }

        public override void Bind()
        {
            // Data that is not a string leaves the label empty.
            label.Text = Data as string;
        }

        public override void Unbind()
        {
            // Setting None again also invalidates the view, which undoes any dimension change made
            // while the item was bound.
            DynamicDimension = DimensionType.None;
            label.Text =  null;
        }
    }
}
