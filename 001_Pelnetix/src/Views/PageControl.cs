/*
 * Draws a row of small circular dots that marks the current page. Changing NumberOfPages or either
 * tint colour discards and recreates every dot, because each Dot copies its two colours when it is
 * built, and then reapplies the selected page. Setting CurrentPage alone just flags which child is
 * selected, and each dot picks its colour from that flag when it draws.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class PageControl : LinearLayout
    {
        int numberOfPages;
        int currentPage;
        /// <summary>
        /// Unselected dots default to half-transparent white, and the current dot defaults to
        /// opaque white.
        /// </summary>
        Color pageIndicatorTintColor = Color.Argb(128, 255, 255, 255);
        Color currentPageIndicatorTintColor = Color.Argb(255, 255, 255, 255);

        public PageControl(Context context) : base(context)
        {
        }

        public int NumberOfPages
        {
            get
            {
                return numberOfPages;
            }

            set
            {
                numberOfPages = value;

                RebuildDots();
                // The page resets to 0 on every count change, even when the new count equals the
                // old one.
                CurrentPage = 0;
            }
        }

        public int CurrentPage
        {
            get
            {
                return currentPage;
            }

            set
            {
                // There is no range check, so a value outside 0 to ChildCount-1 leaves every dot
                // unselected. With 3 pages and value 1, child 1 is selected and children 0 and 2
                // are not.
                currentPage = value;

                for (var i = 0; i < ChildCount; i++)
                {
                    GetChildAt(i).Selected = (i == value);
                }
            }
        }

        public Color PageIndicatorTintColor
        {
            get
            {
                return pageIndicatorTintColor;
            }

            set
            {
                pageIndicatorTintColor = value;

                RebuildDots();
                // Reassigning the current value pushes the selection onto the newly built dots,
                // which start unselected.
                CurrentPage = CurrentPage;
            }
        }

        public Color CurrentPageIndicatorTintColor
        {
            get
            {
                return currentPageIndicatorTintColor;
            }

            set
            {
                currentPageIndicatorTintColor = value;

                RebuildDots();
                CurrentPage = CurrentPage;
            }
        }

        void RebuildDots()
        {
            RemoveAllViews();
            for (var i = 0; i < NumberOfPages; i++)
            {
                var dot = new Dot(Context, PageIndicatorTintColor, CurrentPageIndicatorTintColor);

                // Each dot is 10dp square with 4dp on each side, so it takes 18dp of width; 3
                // pages need 54dp.
                AddView(dot, new LinearLayout.LayoutParams(10.dp(), 10.dp())
                {
                    LeftMargin = 4.dp(),
                    RightMargin = 4.dp(),
                    Gravity = GravityFlags.CenterVertical,
                });
            }
        }

        class Dot : View
        {
            readonly Color unselectedColor;
            readonly Color selectedColor;

            public Dot(Context context, Color unselectedColor, Color selectedColor) : base(context)
            {
                this.unselectedColor = unselectedColor;
                this.selectedColor = selectedColor;
            }

            public override bool Selected
            {
                get
                {
                    return base.Selected;
                }

                set
                {
                    // base.Selected stores the flag that OnDraw reads to choose the colour.
                    base.Selected = value;
                    RequestLayout();
                }
            }

            protected override void OnDraw(Canvas canvas)
            {
                Paint circle = new Paint();
                circle.AntiAlias = true;
                circle.StrokeWidth = 0.dp();
                circle.SetStyle(Paint.Style.FillAndStroke);

                // With a zero stroke width the offset is 0, so the oval covers the whole view.
                var offset = circle.StrokeWidth;
                RectF myOval = new RectF(offset, offset, Width - offset * 2, Height - offset * 2);

                if (Selected)
                {
                    circle.Color = selectedColor;
                }
                else
                {
                    circle.Color = unselectedColor;
                }

                // Corner radii of half the height and half the width turn the 10dp square into a
                // circle.
                canvas.DrawRoundRect(myOval, myOval.Height() / 2, myOval.Width() / 2, circle);
                base.OnDraw(canvas);
            }
        }
    }
}
