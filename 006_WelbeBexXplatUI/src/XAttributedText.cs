/*
 * Mutable styled string for Android that wraps an ISpannable and forwards the spannable interface
 * to it, so it can be handed to TextViews directly. Styles become spans built from
 * XTextAttributes; Replace and Append swap the wrapped spannable for a new builder, while
 * WithFontSize and the SpannableString conversion return copies. FontSizeThatFitsWidth measures
 * the plain characters with a reused Paint, stepping the size down until the width fits.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using Java.Lang;

namespace WelbeBex.Xplat.UI
{
    using Droid;

    #region XAttributedText
    public partial class XAttributedText : Java.Lang.Object, ISpannable, IEnumerable<char> 
    {
        /// <summary>
        /// Replace and Append assign a new object here, so a spannable wrapped earlier does not see
        /// those edits.
        /// </summary>
        ISpannable Text;
        public XAttributedText ()
        {
            Text = new SpannableString ("");
        }

        public XAttributedText (string text)
        {
            Text = new SpannableString (text);
        }

        public XAttributedText (string text, XTextAttributes attributes)
        {
            Text = new SpannableString (text);
            AddAttributes (attributes);
        }

        /// <summary>
        /// Wraps the given spannable without copying, so span changes made here also appear in it.
        /// </summary>
        public XAttributedText (ISpannable text)
        {
            Text = text;
        }


        public static implicit operator XAttributedText (SpannableString text)
        {
            return new XAttributedText (text);
        }

        public static implicit operator XAttributedText (SpannableStringBuilder text)
        {
            return new XAttributedText (text);
        }

        /// <summary>
        /// Copies characters and spans into a new SpannableString; null maps to null.
        /// </summary>
        public static implicit operator SpannableString (XAttributedText text)
        {
            if (text is null)
            {
                return null;
            }

            return new SpannableString (text.Text);
        }

        public override string ToString ()
        {
            return Text.ToString ();
        }

        public override int GetHashCode ()
        {
            return Text.GetHashCode ();
        }

        #region Set Attributes

        public void SetAttributes (XTextAttributes attributes, int start, int length) 
        {
            // Removes each CharacterStyle overlapping the range, including ones that only partly
            // overlap it, before adding the new spans.
            foreach (var attribute in Text.GetSpans (start, start + length, Java.Lang.Class.FromType(typeof(CharacterStyle)))) {
                Text.RemoveSpan (attribute);
            }

            foreach (var span in attributes.Spans) {
                // Exclusive-exclusive flags keep the styles from spreading to text inserted at
                // either edge of the range.
                Text.SetSpan (span, start, start + length, SpanTypes.ExclusiveExclusive);
            }   
        }

        public void AddAttributes (XTextAttributes attributes, int start, int length) 
        {
            // Unlike SetAttributes, existing styles stay; each call gets fresh span objects
            // because Spans builds new ones on every read.
            foreach (var span in attributes.Spans) {
                Text.SetSpan (span, start, start + length, SpanTypes.ExclusiveExclusive);
            }
        }

        public void SetAttributes (XTextAttributes attributes)
        {
            SetAttributes (attributes, 0, Length ());
        }

        public void AddAttributes (XTextAttributes attributes)
        {
            AddAttributes (attributes, 0, Length ());
        }

#endregion
        public void Replace(int start, int length, XAttributedText newText) {
            // Edits a builder copy and then swaps it in; e.g. Replace(0, 3, x) on "abc def"
            // removes "abc" and inserts x in its place.
            var text = new SpannableStringBuilder (Text as ICharSequence);
            text.Replace (start, start + length, newText);
            Text = text;
        }

        public (int start, int length) RangeOfString(string matchingText) {
            // IndexOf(string) uses culture-sensitive matching; a missing match gives start -1
            // while length is still the search text's length.
            var start = Text.ToString ().IndexOf (matchingText);
            var length = matchingText.Length;

            return (start, length);
        }

        public XAttributedText Appending(XAttributedText other, string separator = "") {
            // Builds a new text from a copy, so this object is unchanged; the separator sits
            // between the two parts even when either is empty.
            return new XAttributedText (new SpannableStringBuilder (Text as ICharSequence).Append (separator).Append (other as ICharSequence) as ISpannable);
        }

        public void Append(XAttributedText other, string separator = "") {
            Text = Appending (other, separator).Text;
        }

        public void AppendRange(XAttributedText[] list) {
            Append (list.Join (""), "");
        }

        public void AppendRange(IEnumerable<XAttributedText> list) {
            Append (list.Join (""), "");
        }

        public XAttributedText AppendingRange(XAttributedText[] list) {
            return Appending (list.Join (""), "");
        }

        public XAttributedText AppendingRange(IEnumerable<XAttributedText> list) {
            return Appending (list.Join (""), "");
        }

        public XAttributedText WithFontSize(float size) {
            if (Text == null)
                return new XAttributedText ();

            var text = new SpannableString (Text as ICharSequence);
            // The true flag makes the size in dip; the fractional part is dropped, e.g. 15.7 gives
            // 15.
            text.SetSpan (new AbsoluteSizeSpan((int)size, true), 0, text.Length (), SpanTypes.ExclusiveExclusive);
            // Returned through the implicit conversion from SpannableString.
            return text;
        }

        public float GetTextWidth(Font sizingFont, float maxWidth) {
            if (Text == null || Text.Length () == 0) {
                return 0f;
            }

            // The paint is created on first use and reused by later measurements on this object.
            if (textSizingPaint == null) {
                textSizingPaint = new Paint ();
            }

            textSizingPaint.SetTypeface (sizingFont);
            textSizingPaint.TextSize = sizingFont.Size.Value;
            // Measures characters only, ignoring any spans, with the font's raw size value, then
            // converts the result with dp().
            return textSizingPaint.MeasureText (Text as ICharSequence, 0, Text.Length ()).dp ();
        }

        public FontSizeValue FontSizeThatFitsWidth(Font baseFont, float maxWidth) {
            // A width below one, e.g. 0 before layout, skips fitting and keeps the base size.
            if ((int)maxWidth <= 0) {
                return baseFont.Size;
            }

            Font font = null;
            float width;
            do {
                // Starts at the base font, then lowers the size by one per pass; e.g. base 16
                // measuring 210 against 200 tries 15 next, and stops at the first size whose width
                // is at most 200.
                font = font == null ? baseFont : new Font (font, font.Size.Value - 1f);
                width = GetTextWidth (font, maxWidth);
            } while (width > maxWidth);

            return font?.Size ?? baseFont.Size;
        }

        public void EnumerateAttributes<T>(Func<T, bool> callback) {
            this.EnumerateAttributes<T> (0, Length (), callback);
        }

        #region Android interface for Text property

        public char CharAt(int index) {
            return Text.CharAt (index);
        }

        public IEnumerator<char> GetEnumerator ()
        {
            return Text.GetEnumerator ();
        }

        public int GetSpanEnd(Java.Lang.Object tag) {
            return Text.GetSpanEnd (tag);
        }

        [return: Android.Runtime.GeneratedEnum]
        public SpanTypes GetSpanFlags(Java.Lang.Object tag) {
            return Text.GetSpanFlags (tag);
        }

        public Java.Lang.Object[] GetSpans(int start, int end, Class type) {
            return Text.GetSpans (start, end, type);
        }

        public int GetSpanStart(Java.Lang.Object tag) {
            return Text.GetSpanStart (tag);
        }

        public int Length() {
            return Text.Length ();
        }

        public int NextSpanTransition(int start, int limit, Class type) {
            return Text.NextSpanTransition (start, limit, type);
        }

        public void RemoveSpan(Java.Lang.Object what) {
            Text.RemoveSpan (what);
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, [Android.Runtime.GeneratedEnum] SpanTypes flags) {
            Text.SetSpan (what, start, end, flags);
        }

        public ICharSequence SubSequenceFormatted(int start, int end) {
            return Text.SubSequenceFormatted (start, end);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
        {
            return Text.GetEnumerator ();
        }

#endregion

        private Paint textSizingPaint;
    }
    #endregion

    #region XTextAttributes
    public class XTextAttributes 
    {
        public enum UnderlineStyle : long
        {
            Single = 0x00,
        }

        public enum StrikethroughStyle : long
        {
            Single = 0x00,
        }

        public Font Font;
        public Colour? ForegroundColor;
        public Colour? BackgroundColor;
        public Uri Link;

        public StrikethroughStyle? Strikethrough;
        public Colour? StrikethroughColor;

        public UnderlineStyle? Underline;
        public Colour? UnderlineColor;

        public float? Kern;

        public float? BaselineOffset;

        /// <summary>
        /// Builds new span objects on every read, in a fixed order: foreground, background, font,
        /// link, strikethrough, underline, kern, baseline offset. Null fields add nothing, so an
        /// empty attribute set yields an empty array.
        /// </summary>
        public CharacterStyle[] Spans { 
            get {
                var list = new List<CharacterStyle>();

                if (ForegroundColor.HasValue) {
                    list.Add (new ForegroundColorSpan ((Color)ForegroundColor.Value));
                }

                if (BackgroundColor.HasValue) {
                    list.Add (new BackgroundColorSpan ((Color)BackgroundColor.Value));
                }

                if (Font != null) {
                    list.Add (new FontTextAttachment(Font));
                }

                if (Link != null) {
                    list.Add (new LinkTextAttachment (Link));
                }

                // Single is the only style, so any set value adds the span; with a null colour
                // that span draws nothing.
                if (Strikethrough.HasValue && Strikethrough == StrikethroughStyle.Single) {
                    list.Add (new StrikethroughTextAttachment (StrikethroughColor));
                }

                if (Underline.HasValue && Underline == UnderlineStyle.Single) {
                    list.Add (new UnderlineTextAttachment(UnderlineColor));
                }

                if (Kern.HasValue) {
                    list.Add (new KernTextAttachment(Kern.Value));
                }

                if (BaselineOffset.HasValue) {
                    list.Add (new BaselineOffsetTextAttachment(BaselineOffset.Value));
                }

                return list.ToArray ();
            }
        }

        public XTextAttributes() {
        }
    }
    #endregion
}
