/*
 * Paints a label's text with a vertical linear gradient from StartColour at the top to EndColour
 * at the bottom, and rebuilds the shader on each measure pass.
 */
using System;
using System.Numerics;
using Android.Content;
using Android.Graphics;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Rect = Android.Graphics.Rect;
using Size = Android.Util.SizeF;

namespace Pelnetix.Views
{

    public class GradientLabel : XLabel, IGradientLabel
    {
        public const int DefaultHeight = 90;

        private Colour _startColour = Colour.Black;
        private Colour _endColour = Colour.White;

        public GradientLabel(Context context) : base(context)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // At 90 degrees cos is about 0 and sin is 1, so a measured height of 90 gives a
            // gradient from (0,0) to about (0,90), clamped beyond that.
            double angle = Math.PI / 2;
            double measuredHeight = MeasuredHeight;
            double deltaX = Math.Cos(angle) * measuredHeight;
            double deltaY = Math.Sin(angle) * measuredHeight;
            LinearGradient lg = new LinearGradient(0, 0, (float)deltaX, (float)deltaY, _startColour, EndColour, Shader.TileMode.Clamp);
            Paint.SetShader(lg);
        }

        /// <summary>
        /// Setting either colour does not rebuild the shader, so the change shows only after the
        /// next measure pass.
        /// </summary>
        public Colour StartColour
        {
            get
            {
                return _startColour;
            }
            set
            {
                _startColour = value;
            }
        }

        public Colour EndColour
        {
            get
            {
                return _endColour;
            }
            set
            {
                _endColour = value;
            }
        }
    }
}
