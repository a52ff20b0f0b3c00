/*
 * A snap helper that, with a LinearLayoutManager, snaps to the first visible item; other layout
 * managers keep the base behaviour.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// Snaps the first visible item to the start of the list.
    /// </summary>
    public class StartSnapHelper : DirectionalLinearSnapHelper
    {
        public override ScrollDirection ScrollDirection { get; set; }

        public override View FindSnapView(RecyclerView.LayoutManager layoutManager)
        {
            if (layoutManager is LinearLayoutManager linear && linear.FindFirstVisibleItemPosition() is var first && first >= 0)
            {
                // Returns null when that position has no view holder yet, which gives no snap
                // target.
                return layoutManager.RecyclerView?.FindViewHolderForAdapterPosition(first)?.ItemView;
            }
            return base.FindSnapView(layoutManager);
        }
    }
}
