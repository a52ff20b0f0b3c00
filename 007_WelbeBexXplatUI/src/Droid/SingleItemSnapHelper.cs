/*
 * Snap helper for linear layouts that moves by one step per fling. A fast fling jumps to the
 * visible item at the edge in the fling's direction, and a slower one keeps the item chosen by
 * FindSnapView.
 */
using Android.Graphics;
using AndroidX.RecyclerView.Widget;
using WelbeBex.Xplat.UI;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace WelbeBex.Xplat.UI.Droid
{
    public class SingleItemSnapHelper : DirectionalLinearSnapHelper
    {
        public override ScrollDirection ScrollDirection { get; set; }

        public override int FindTargetSnapPosition(RecyclerView.LayoutManager layoutManager, int velocityX, int velocityY)
        {
            // A layout manager that is not a scroll-vector provider or not linear, or one with no
            // snap view, yields NoPosition.
            if (layoutManager is RecyclerView.SmoothScroller.IScrollVectorProvider)
            {
                var snapView = FindSnapView(layoutManager);
                if (snapView != null)
                {
                    var ll = layoutManager as LinearLayoutManager;
                    if (ll != null)
                    {
                        var firstVisibleItem = ll.FindFirstVisibleItemPosition();
                        var lastVisibleItem = ll.FindLastVisibleItemPosition();
                        var position = ll.GetPosition(snapView);
                        // ScrollDirection decides which velocity counts. For example, a vertical
                        // velocity of 900 targets the last visible item, -900 the first, and 300
                        // keeps the snap view's position.
                        var vel = ScrollDirection == ScrollDirection.Vertical ? velocityY : velocityX;

                        if (vel > 400)
                        {
                            position = lastVisibleItem;
                        }
                        else if (vel < -400)
                        {
                            position = firstVisibleItem;
                        }
                        
                        return position;
                    }
                }
            }
            return RecyclerView.NoPosition;
        }
    }
}
