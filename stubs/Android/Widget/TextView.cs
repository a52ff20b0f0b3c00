// Stand-in for Android.Widget.TextView, EditText and Button (Mono.Android): keep text, hint, colours, typeface, gravity and the rest; text changes call the listeners.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        private string text = string.Empty;
        private ICharSequence formatted;
        private readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        private Drawable[] compoundDrawables = new Drawable[4];

        public TextView(Context context) : base(context) { }

        public TextView(Context context, Util.IAttributeSet attrs) : base(context) { }

        protected TextView(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The text shown. Setting it (as a user typing would) raises BeforeTextChanged, TextChanged and AfterTextChanged.</summary>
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
            foreach (var w in watchers.ToArray()) w.BeforeTextChanged(new SpannableString(old), 0, old.Length, value.Length);
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, value.Length));
            text = value;
            formatted = spanned;
            OnTextChanged(new SpannableString(value), 0, old.Length, value.Length);
            foreach (var w in watchers.ToArray()) w.OnTextChanged(new SpannableString(value), 0, old.Length, value.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
            var editable = new SpannableStringBuilder(value);
            foreach (var w in watchers.ToArray()) w.AfterTextChanged(editable);
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
        }

        protected virtual void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);
        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>Raises EditorAction as the keyboard's action key would (host-facing); true when a handler took it.</summary>
        public bool OnEditorAction(ImeAction actionCode)
        {
            if (EditorAction == null) return false;
            var args = new EditorActionEventArgs(true, actionCode, null);
            EditorAction(this, args);
            return args.Handled;
        }

        public string Hint { get; set; }
        public ICharSequence HintFormatted { get => Hint == null ? null : new SpannableString(Hint); set => Hint = value?.ToString(); }

        public Color CurrentTextColor { get; private set; } = Color.Black;
        public ColorStateList TextColors { get; private set; }
        public void SetTextColor(Color color) { CurrentTextColor = color; TextColors = null; }
        public void SetTextColor(ColorStateList colors) { TextColors = colors; CurrentTextColor = new Color(colors?.DefaultColor ?? 0); }
        public Color CurrentHintTextColor { get; private set; }
        public void SetHintTextColor(Color color) => CurrentHintTextColor = color;
        public Color LinkTextColor { get; private set; }
        public void SetLinkTextColor(Color color) => LinkTextColor = color;
        public Color HighlightColor { get; set; }
        public void SetHighlightColor(Color color) => HighlightColor = color;

        public virtual Typeface Typeface { get; set; }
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
        public void SetLines(int lines) => MaxLines = lines;
        public int MinLines { get; private set; }
        public void SetMinLines(int minLines) => MinLines = minLines;
        public bool IsSingleLine { get; private set; }
        public void SetSingleLine() => SetSingleLine(true);
        public void SetSingleLine(bool singleLine)
        {
            IsSingleLine = singleLine;
            if (singleLine) MaxLines = 1;
        }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public float LetterSpacing { get; set; }
        public float LineSpacingExtra { get; private set; }
        public float LineSpacingMultiplier { get; private set; } = 1f;
        public void SetLineSpacing(float add, float mult) { LineSpacingExtra = add; LineSpacingMultiplier = mult; }
        public bool IncludeFontPadding { get; private set; } = true;
        public void SetIncludeFontPadding(bool includePad) => IncludeFontPadding = includePad;
        public PaintFlags PaintFlags { get; set; }
        public TextPaint Paint { get; } = new TextPaint();

        /// <summary>Lines of text: the text's own line breaks, capped at MaxLines (no measuring).</summary>
        public int LineCount => System.Math.Min(MaxLines, text.Length == 0 ? 0 : text.Split('\n').Length);

        public Layout Layout => new Layout(text, textSizePx);

        public int TotalPaddingLeft => PaddingLeft;
        public int TotalPaddingTop => PaddingTop;
        public int TotalPaddingRight => PaddingRight;
        public int TotalPaddingBottom => PaddingBottom;

        public IMovementMethod MovementMethod { get; set; }
        public bool LinksClickable { get; set; } = true;
        public ITransformationMethod TransformationMethod { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public ImeAction ImeOptions { get; set; }
        public bool Editable => false;

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
            => compoundDrawables = new[] { left, top, right, bottom };
        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
            => compoundDrawables = new[] { left, top, right, bottom };
        public Drawable[] GetCompoundDrawables() => (Drawable[])compoundDrawables.Clone();
        public int CompoundDrawablePadding { get; set; }

        /// <summary>A touch goes to the movement method first (which clicks links), then to the view.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (MovementMethod != null && formatted is ISpannable spannable && MovementMethod.OnTouchEvent(this, spannable, e)) return true;
            return base.OnTouchEvent(e);
        }

        /// <summary>Android's pre-draw hook of the text view (the stand-in never draws, so it is not called).</summary>
        public virtual bool OnPreDraw() => true;

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; Clickable = true; }

        public EditText(Context context, Util.IAttributeSet attrs) : this(context) { }

        protected EditText(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        public void SetSelection(int index) { SelectionStart = SelectionEnd = index; }
        public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
        public void SelectAll() => SetSelection(0, Text.Length);
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; Focusable = true; Gravity = GravityFlags.Center; }

        public Button(Context context, Util.IAttributeSet attrs) : this(context) { }

        protected Button(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
    }
}

namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum Keycode { Back = 4, Enter = 66, Del = 67 }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { ImeNull = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }
}
