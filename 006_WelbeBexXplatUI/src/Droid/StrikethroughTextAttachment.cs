/*
 * Span that strikes through the spanned text only when a colour is given, then tries to set that
 * colour with a line thickness of one through a reflected setStrikeThruText(int, float) call.
 */
using System;
using Android.Graphics;
using Android.Text.Style;
using Android.Views;
using Java.Lang;
using Java.Lang.Reflect;

namespace WelbeBex.Xplat.UI.Droid
{
    internal class StrikethroughTextAttachment : CharacterStyle
    {
        readonly Colour? Colour;

        public StrikethroughTextAttachment(Colour? colour) {
            Colour = colour;
        }

        public override void UpdateDrawState(Android.Text.TextPaint tp)
        {
            if (Colour != null)
            {
                // Any exception from the reflected call is swallowed, leaving the plain
                // strike-through set above.
                try
                {
                     tp.StrikeThruText = true;

                    var method = Class.FromType(typeof (Android.Text.TextPaint)).GetMethod("setStrikeThruText", new [] { Integer.Type, Float.Type });
                    method.Invoke(tp, (int)(Color)Colour.Value, 1f);
                }
                catch
                {
                }
            }
        }
    }
}
