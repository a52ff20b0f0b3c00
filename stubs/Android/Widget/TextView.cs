// Stand-in for Android.Widget.TextView, EditText and Button (Mono.Android): keep text, hint, colours, typeface, gravity and the rest; text changes call the listeners.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        private string text = string.Empty;
        private ICharSequence formatted;
        private Drawable[] compoundDrawables = new Drawable[4];

        public TextView(Context context) : base(context) { }

        protected TextView(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The text shown. Setting it (as a user typing would) raises TextChanged.</summary>
        public virtual string Text
        {
            get => text;
            set => ReplaceText(value ?? string.Empty, null);
        }

        /// <summary>The text with its spans, if it was set with spans; else the plain text.</summary>
        public ICharSequence TextFormatted
        {
            get => formatted ?? new SpannableString(text);
            set => ReplaceText(value?.ToString() ?? string.Empty, value);
        }

        public void SetText(string value) => Text = value;

        public void SetText(ICharSequence value, BufferType type) => TextFormatted = value;

        public void SetText(int resid) => Text = Context?.GetString(resid);

        public void Append(string value) => Text = text + value;

        private void ReplaceText(string value, ICharSequence spanned)
        {
            var old = text;
            text = value;
            formatted = spanned;
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Hint { get; set; }

        public Color CurrentTextColor { get; private set; } = Color.Black;
        /// <summary>
        /// TextColors becomes null here, while TextView wraps the colour in a ColorStateList, so
        /// its TextColors is not null after this call.
        /// </summary>
        public void SetTextColor(Color color) { CurrentTextColor = color; TextColors = null; }
        public ColorStateList TextColors { get; private set; }
        public void SetTextColor(ColorStateList colors) { TextColors = colors; CurrentTextColor = new Color(colors?.DefaultColor ?? 0); }
        public Color CurrentHintTextColor { get; private set; }
        public void SetHintTextColor(Color color) => CurrentHintTextColor = color;
        public Color LinkTextColor { get; private set; }
        public void SetLinkTextColor(Color color) => LinkTextColor = color;

        public virtual Typeface Typeface { get; set; }
        /// <summary>
        /// style is ignored here, while TextView applies it to the typeface, faking bold or italic
        /// the font lacks.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

        /// <summary>Text size in scaled pixels as set (the getter gives pixels, as Android's does).</summary>
        public float TextSize
        {
            get => textSizePx;
            set => textSizePx = value * Util.DisplayMetrics.Default.ScaledDensity;
        }
        private float textSizePx = 14 * 3;
        public void SetTextSize(Util.ComplexUnitType unit, float size) => textSizePx = Util.TypedValue.ApplyDimension(unit, size, Util.DisplayMetrics.Default);

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        public int MaxLines { get; private set; } = int.MaxValue;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public bool IsSingleLine { get; private set; }
        public void SetSingleLine() => SetSingleLine(true);
        public void SetSingleLine(bool singleLine)
        {
            IsSingleLine = singleLine;
            // Turning single line off leaves MaxLines as it was here, while TextView resets it to
            // no limit.
            if (singleLine) MaxLines = 1;
        }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public float LetterSpacing { get; set; }
        public float LineSpacingExtra { get; private set; }
        public float LineSpacingMultiplier { get; private set; } = 1f;
        public void SetLineSpacing(float add, float mult) { LineSpacingExtra = add; LineSpacingMultiplier = mult; }
        public TextPaint Paint { get; } = new TextPaint();

        /// <summary>Lines of text: the text's own line breaks, capped at MaxLines (no measuring).</summary>
        public int LineCount => System.Math.Min(MaxLines, text.Length == 0 ? 0 : text.Split('\n').Length);

        public Layout Layout => new Layout(text, textSizePx);

        /// <summary>
        /// Compound drawables are left out here, whereas on Android the total padding adds the left
        /// drawable's width and padding (the top one's for TotalPaddingTop).
        /// </summary>
        public int TotalPaddingLeft => PaddingLeft;
        public int TotalPaddingTop => PaddingTop;

        public IMovementMethod MovementMethod { get; set; }
        public ITransformationMethod TransformationMethod { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
            => compoundDrawables = new[] { left, top, right, bottom };
        public Drawable[] GetCompoundDrawables() => (Drawable[])compoundDrawables.Clone();

        /// <summary>A touch goes to the movement method first (which clicks links), then to the view.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (MovementMethod != null && formatted is ISpannable spannable && MovementMethod.OnTouchEvent(this, spannable, e)) return true;
            return base.OnTouchEvent(e);
        }

        /// <summary>Android's pre-draw hook of the text view (the stand-in never draws, so it is not called).</summary>
        public virtual bool OnPreDraw() => true;

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; Clickable = true; }

        protected EditText(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; Focusable = true; Gravity = GravityFlags.Center; }

        protected Button(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
    }
}
