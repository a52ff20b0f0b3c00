/*
 * Handles finger-up touches on a TextView. When a URLSpan lies under the touch, it raises
 * LinkActioned with the span's URL and a validity flag, so the base class never opens the link
 * itself. Other touches, and taps off links, go to LinkMovementMethod.
 */
using System;

using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;

namespace Pelnetix
{
    public class CustomLinkMovementMethod : LinkMovementMethod
    {
        public event EventHandler<LinkEventArgs> LinkActioned;

        public override bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                // The touch point is relative to the view, so padding is removed and scroll is
                // added to get layout coordinates. For example, a tap at y=120 with top padding 20
                // and ScrollY 300 maps to layout y=400.
                int x = (int)e.GetX();
                int y = (int)e.GetY();

                x -= widget.TotalPaddingLeft;
                y -= widget.TotalPaddingTop;

                x += widget.ScrollX;
                y += widget.ScrollY;

                Layout layout = widget.Layout;
                int line = layout.GetLineForVertical(y);
                int off = layout.GetOffsetForHorizontal(line, x);

                var classType = Java.Lang.Class.FromType(typeof(Android.Text.Style.URLSpan));
                var link = buffer.GetSpans(off, off, classType);

                // Only the first span at the offset is reported, and returning true consumes the
                // touch.
                if (link.Length != 0)
                {
                    string url = ((Android.Text.Style.URLSpan)link[0]).URL;
                    LinkActioned?.Invoke(this, new LinkEventArgs(url, url.IsValidURL()));

                    return true;
                }
            }

            return base.OnTouchEvent(widget, buffer, e);
        }
    }
}
