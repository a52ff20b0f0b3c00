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
            // Without a colour nothing is drawn; this span has no plain underline to fall back on.
            if (Colour != null)
            {
                try
                {
                    // Reflection call on a (colour, thickness) overload; any exception is
                    // swallowed and the text is left without an underline.
                    var method = Class.FromType(typeof (Android.Text.TextPaint)).GetMethod("setUnderlineText", new [] { Integer.Type, Float.Type });
                    method.Invoke(tp, (int)(Color)Colour.Value, 1f);
                }
                catch
                {
                }
            }
        }
    }
}
