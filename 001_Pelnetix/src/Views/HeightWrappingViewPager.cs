using Android.Content;
using static Android.Views.View;
using AndroidX.ViewPager.Widget;
using MeasureSpec = Android.Views.View.MeasureSpec;
using Android.Views;

namespace Pelnetix.Views
{
    /// <summary>
    /// ViewPager that sizes its height to its tallest child when its height isn't fixed by the
    /// parent.
    /// </summary>
    public class HeightWrappingViewPager : ViewPager
    {
        public HeightWrappingViewPager(Context context) : base(context)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var mode = MeasureSpec.GetMode(heightMeasureSpec);

            // Unspecified means that the ViewPager is in a ScrollView WRAP_CONTENT.
            // At Most means that the ViewPager is not in a ScrollView WRAP_CONTENT.
            if (mode == MeasureSpecMode.Unspecified || mode == MeasureSpecMode.AtMost)
            {
                // super has to be called in the beginning so the child views can be initialized.
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

                // Starts at zero, so with no children the pager ends up measured at zero height.
                var height = 0;
                for (var i = 0; i < ChildCount; i++)
                {
                    var child = GetChildAt(i);

                    // An Unspecified height lets each child report its natural height. The width
                    // spec is passed through unchanged.
                    child.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                    var h = child.MeasuredHeight;

                    if (h > height) height = h;
                }

                // Exactly makes the final pass below give the pager the tallest child's height.
                heightMeasureSpec = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly);
            }

            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
    }

}
