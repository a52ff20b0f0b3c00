using System;
using Android.Graphics;
using Android.Text.Style;
using Android.Views;
using Java.Lang;
using Java.Lang.Reflect;

namespace WelbeBex.Xplat.UI.Droid
{
    internal class UnderlineTextAttachment : CharacterStyle
    {
        readonly Colour? Colour;

        public UnderlineTextAttachment(Colour? colour) {
            Colour = colour;
        }

        public override void UpdateDrawState(Android.Text.TextPaint tp)
        {
            // Without a colour nothing is drawn.
            if (Colour != null)
            {
                try
                {
                    // Reflection call on a (colour, thickness) overload; on any exception
                    // the text gets a plain underline instead.
                    var method = Class.FromType(typeof (Android.Text.TextPaint)).GetMethod("setUnderlineText", new [] { Integer.Type, Float.Type });
                    method.Invoke(tp, (int)(Color)Colour.Value, 1f);
                }
                catch
                {
                    tp.UnderlineText = true;
                }
            }
        }
    }
}
