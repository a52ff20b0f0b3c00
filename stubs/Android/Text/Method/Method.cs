// Stand-in for Android.Text.Method (Mono.Android): LinkMovementMethod clicks the ClickableSpan under a released touch; password masking is a marker.
using Android.Text.Style;
using Android.Views;
using Android.Widget;

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
        bool OnTouchEvent(TextView widget, ISpannable text, MotionEvent e);
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        private static LinkMovementMethod instance;

        public static IMovementMethod Instance => instance ??= new LinkMovementMethod();

        public virtual bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
        {
            // Only a released touch is handled here; Android's LinkMovementMethod also takes a
            // press on a link, selecting it and returning true.
            if (e.Action != MotionEventActions.Up) return false;
            var x = (int)e.GetX() - widget.TotalPaddingLeft + widget.ScrollX;
            var y = (int)e.GetY() - widget.TotalPaddingTop + widget.ScrollY;
            var layout = widget.Layout;
            var offset = layout.GetOffsetForHorizontal(layout.GetLineForVertical(y), x);
            var links = buffer.GetSpans(offset, offset, Java.Lang.Class.FromType(typeof(ClickableSpan)));
            if (links.Length == 0) return false;
            ((ClickableSpan)links[0]).OnClick(widget);
            return true;
        }
    }

    public interface ITransformationMethod { }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}
