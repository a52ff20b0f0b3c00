// Stand-in for Android.Text (Mono.Android): spannable strings that keep their spans, text paints, input types, text-change arguments and a plain text layout (fixed glyph size, lines split at line breaks).
using System.Collections;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34,
        Paragraph = 51,
        Composing = 256,
        Intermediate = 512,
        MarkMark = 17,
        MarkPoint = 18,
        PointMark = 33,
        PointPoint = 34,
    }

    public interface ISpanned : ICharSequence
    {
        int GetSpanEnd(Java.Lang.Object tag);
        [return: Runtime.GeneratedEnum] SpanTypes GetSpanFlags(Java.Lang.Object tag);
        Java.Lang.Object[] GetSpans(int start, int end, Class type);
        int GetSpanStart(Java.Lang.Object tag);
        int NextSpanTransition(int start, int limit, Class type);
    }

    public interface ISpannable : ISpanned
    {
        void RemoveSpan(Java.Lang.Object what);
        void SetSpan(Java.Lang.Object what, int start, int end, [Runtime.GeneratedEnum] SpanTypes flags);
    }

    public interface IEditable : ISpannable
    {
        IEditable Append(ICharSequence text);
        IEditable Replace(int st, int en, ICharSequence text);
        void Clear();
    }

    /// <summary>Text with spans: the shared workings of SpannableString and SpannableStringBuilder.</summary>
    public abstract class SpannableBase : Java.Lang.Object, ISpannable
    {
        private sealed class Span
        {
            public Java.Lang.Object What;
            public int Start, End;
            public SpanTypes Flags;
        }

        private readonly List<Span> spans = new List<Span>();
        private protected string text;

        protected SpannableBase(string text) { this.text = text ?? string.Empty; }

        protected SpannableBase(ICharSequence source) : this(source?.ToString())
        {
            if (source is ISpanned spanned) CopySpans(spanned, 0, this.text.Length, 0);
        }

        private protected void CopySpans(ISpanned source, int start, int end, int offset)
        {
            foreach (var what in source.GetSpans(start, end, null))
            {
                var s = System.Math.Max(source.GetSpanStart(what), start) - start + offset;
                var e = System.Math.Min(source.GetSpanEnd(what), end) - start + offset;
                if (s <= e) SetSpan(what, s, e, source.GetSpanFlags(what));
            }
        }

        public int Length() => text.Length;

        public char CharAt(int index) => text[index];

        public ICharSequence SubSequenceFormatted(int start, int end)
        {
            // The slice is a SpannableString even when taken from a SpannableStringBuilder;
            // Android's builder returns another SpannableStringBuilder.
            var sub = new SpannableString(text.Substring(start, end - start));
            sub.CopySpans(this, start, end, 0);
            return sub;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // This throws IndexOutOfRangeException, so code that catches Java's
            // IndexOutOfBoundsException, as thrown by Android, will not see it.
            if (start < 0 || end > text.Length || start > end) throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {text.Length}");
            var existing = spans.FirstOrDefault(s => ReferenceEquals(s.What, what));
            if (existing == null) spans.Add(existing = new Span { What = what });
            existing.Start = start;
            existing.End = end;
            existing.Flags = flags;
        }

        public void RemoveSpan(Java.Lang.Object what) => spans.RemoveAll(s => ReferenceEquals(s.What, what));

        public int GetSpanStart(Java.Lang.Object tag) => spans.FirstOrDefault(s => ReferenceEquals(s.What, tag))?.Start ?? -1;

        public int GetSpanEnd(Java.Lang.Object tag) => spans.FirstOrDefault(s => ReferenceEquals(s.What, tag))?.End ?? -1;

        public SpanTypes GetSpanFlags(Java.Lang.Object tag) => spans.FirstOrDefault(s => ReferenceEquals(s.What, tag))?.Flags ?? 0;

        /// <summary>The spans of the type (all when null) that overlap start..end, as Android chooses them.</summary>
        public Java.Lang.Object[] GetSpans(int start, int end, Class type)
            => spans.Where(s => (type == null || type.IsInstance(s.What)) && Overlaps(s, start, end)).Select(s => s.What).ToArray();

        private static bool Overlaps(Span s, int start, int end)
        {
            if (s.Start > end || s.End < start) return false;
            if (s.Start != s.End && start != end && (s.Start == end || s.End == start)) return false;
            return true;
        }

        public int NextSpanTransition(int start, int limit, Class type)
        {
            foreach (var s in spans.Where(s => type == null || type.IsInstance(s.What)))
            {
                if (s.Start > start && s.Start < limit) limit = s.Start;
                if (s.End > start && s.End < limit) limit = s.End;
            }
            return limit;
        }

        /// <summary>Replaces start..end with the given text (and its spans), moving the spans after it.</summary>
        private protected void ReplaceText(int start, int end, ICharSequence replacement)
        {
            var inserted = replacement?.ToString() ?? string.Empty;
            var delta = inserted.Length - (end - start);
            foreach (var s in spans.ToArray())
            {
                // Span flags are ignored when text moves: a start at the edit point stays and an
                // end there moves, so every span grows as if inclusive at both ends. For example,
                // a span over 0..3 with ExclusiveExclusive becomes 0..5 after Append("ab"), while
                // Android would leave it at 0..3.
                s.Start = Move(s.Start, start, end, delta, false);
                s.End = Move(s.End, start, end, inserted.Length == 0 ? delta : delta, true);
                if (s.Start > s.End) spans.Remove(s);
            }
            text = text.Substring(0, start) + inserted + text.Substring(end);
            if (replacement is ISpanned spanned) CopySpans(spanned, 0, inserted.Length, start);
        }

        private static int Move(int point, int start, int end, int delta, bool isEnd)
        {
            if (point >= end && (point > end || isEnd || end > start)) return point + delta;
            if (point <= start) return point;
            return isEnd ? end + delta : start;
        }

        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => text;
    }

    public class SpannableString : SpannableBase
    {
        public SpannableString(string source) : base(source) { }

        public SpannableString(ICharSequence source) : base(source) { }

        public static SpannableString ValueOf(ICharSequence source) => source as SpannableString ?? new SpannableString(source);
    }

    public class SpannableStringBuilder : SpannableBase, IEditable
    {
        public SpannableStringBuilder() : base(string.Empty) { }

        public SpannableStringBuilder(string text) : base(text) { }

        public SpannableStringBuilder(ICharSequence text) : base(text) { }

        public SpannableStringBuilder Append(string text) => Replace(Length(), Length(), new SpannableString(text));

        public SpannableStringBuilder Append(char text) => Append(text.ToString());

        public SpannableStringBuilder Append(ICharSequence text) => Replace(Length(), Length(), text);

        public SpannableStringBuilder Replace(int start, int end, ICharSequence tb)
        {
            ReplaceText(start, end, tb);
            return this;
        }

        public SpannableStringBuilder Replace(int start, int end, string tb) => Replace(start, end, new SpannableString(tb));

        public SpannableStringBuilder Insert(int where, ICharSequence tb) => Replace(where, where, tb);

        public SpannableStringBuilder Insert(int where, string tb) => Replace(where, where, tb);

        public SpannableStringBuilder Delete(int start, int end) => Replace(start, end, string.Empty);

        public void Clear() => Replace(0, Length(), string.Empty);

        IEditable IEditable.Append(ICharSequence text) => Append(text);

        IEditable IEditable.Replace(int st, int en, ICharSequence text) => Replace(st, en, text);
    }

    public class TextPaint : Graphics.Paint
    {
        public TextPaint() { }

        public bool UnderlineText { get; set; }
        public bool StrikeThruText { get; set; }
        public int BaselineShift { get; set; }
        public int LinkColor { get; set; }
        public int BgColor { get; set; }
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        TextVariationUri = 16,
        TextVariationEmailAddress = 32,
        TextVariationPersonName = 96,
        TextVariationPassword = 128,
        TextVariationVisiblePassword = 144,
        TextFlagCapCharacters = 4096,
        TextFlagCapWords = 8192,
        TextFlagCapSentences = 16384,
        TextFlagAutoCorrect = 32768,
        TextFlagMultiLine = 131072,
        TextFlagNoSuggestions = 524288,
    }

    /// <summary>Where lines and characters fall: lines are the text's own lines, each 1.2 text sizes high; every character 0.55 text sizes wide.</summary>
    public class Layout : Java.Lang.Object
    {
        private readonly string[] lines;
        private readonly float lineHeight;
        private readonly float charWidth;

        internal Layout(string text, float textSize = 42f)
        {
            lines = (text ?? string.Empty).Split('\n');
            lineHeight = textSize * 1.2f;
            charWidth = textSize * 0.55f;
        }

        public int LineCount => lines.Length;

        public int GetLineForVertical(int vertical) => System.Math.Clamp((int)(vertical / lineHeight), 0, lines.Length - 1);

        public int GetOffsetForHorizontal(int line, float horiz)
        {
            line = System.Math.Clamp(line, 0, lines.Length - 1);
            return LineStart(line) + System.Math.Clamp((int)(horiz / charWidth), 0, lines[line].Length);
        }

        public int GetLineForOffset(int offset)
        {
            var line = 0;
            for (var start = lines[0].Length + 1; line < lines.Length - 1 && offset >= start; start += lines[line].Length + 1)
                line++;
            return line;
        }

        public float GetPrimaryHorizontal(int offset)
        {
            var line = GetLineForOffset(offset);
            return (offset - LineStart(line)) * charWidth;
        }

        public int GetLineTop(int line) => (int)(line * lineHeight);

        public int GetLineBottom(int line) => (int)((line + 1) * lineHeight);

        private int LineStart(int line) => lines.Take(line).Sum(l => l.Length + 1);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);

        public sealed class TruncateAt : Java.Lang.Object
        {
            private TruncateAt() { }
            public static readonly TruncateAt Start = new TruncateAt();
            public static readonly TruncateAt Middle = new TruncateAt();
            public static readonly TruncateAt End = new TruncateAt();
        }
    }
}
