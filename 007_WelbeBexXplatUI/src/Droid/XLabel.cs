/*
 * A TextView behind ILabel. Each property stores its value in a field and pushes the Android
 * equivalent, so getters return what was set rather than reading the view back. The exception is
 * TextColour, which reads the current colour.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI.Droid
{
    public class XLabel : TextView, ILabel
    {
        Font font;
        int maximumLines;
        HorizontalGravity horizontalGravity;
        VerticalGravity verticalGravity;
        LineTruncation lineTruncationMode;

        public XLabel(Context context) : base(context) { }

        public Colour TextColour
        {
            get => Colour.FromArgb(CurrentTextColor.ToArgb());
            set => SetTextColor(value);
        }

        public Colour BackgroundColour
        {
            get => Background as ColorDrawable ?? Colour.Transparent;
            set => Background = value;
        }

        /// <summary>
        /// The typeface and its size in sp.
        /// </summary>
        public Font Font
        {
            get => font;
            set
            {
                font = value;
                // The implicit conversion supplies the typeface. Size is set separately in sp so
                // it follows the user's font scale, and a null font leaves the size as it was.
                Typeface = value;
                if (value != null)
                {
                    SetTextSize(ComplexUnitType.Sp, value.Size.Value);
                }
            }
        }

        /// <summary>
        /// 0 means as many lines as the text needs.
        /// </summary>
        public int MaximumLines
        {
            get => maximumLines;
            set
            {
                maximumLines = value;
                // Any value of 0 or below becomes int.MaxValue, so 0 or -1 means unlimited, while
                // 2 clips to two lines.
                SetMaxLines(value > 0 ? value : int.MaxValue);
            }
        }

        public HorizontalGravity HorizontalGravity
        {
            get => horizontalGravity;
            set
            {
                horizontalGravity = value;
                // Both gravity setters rebuild Gravity from both stored values, so setting one
                // axis keeps the other.
                Gravity = GravityMapping.Of(horizontalGravity, verticalGravity);
            }
        }

        public VerticalGravity VerticalGravity
        {
            get => verticalGravity;
            set
            {
                verticalGravity = value;
                Gravity = GravityMapping.Of(horizontalGravity, verticalGravity);
            }
        }

        public LineTruncation LineTruncationMode
        {
            get => lineTruncationMode;
            set
            {
                lineTruncationMode = value;
                // Only End adds an ellipsis; any other value clears it.
                Ellipsize = value == LineTruncation.End ? TextUtils.TruncateAt.End : null;
            }
        }

        public bool IsHidden
        {
            get => Visibility == ViewStates.Gone;
            set => Visibility = value ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Meaningful only after a measure pass; before that it is 0.
        /// </summary>
        public float WidthFloat => MeasuredWidth;

        public TextView AsNative() => this;
    }
}
