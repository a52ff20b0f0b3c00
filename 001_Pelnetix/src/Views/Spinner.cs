/*
 * Shows a "refresh" icon that spins in place. StartAnimating unhides the image and starts an
 * endless rotation, and StopAnimating hides it again and cancels the rotation. Setting TintColour
 * rebuilds the icon in the new colour.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Autofac;
using AndroidX.ConstraintLayout.Widget;
using static Android.Views.ViewGroup;
using static AndroidX.ConstraintLayout.Widget.ConstraintLayout;

using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Controllers;
using Pelnetix.Models;

namespace Pelnetix.Views
{
    public class Spinner : XImageView
    {
        RotateAnimation animation;
        Colour tintColour;

        public Spinner(Context context) : base(context)
        {
            ConfigureDefaults();
        }

        void StartAnimatingNative()
        {
            // The view turns a full circle every 1000 ms around its own centre (0.5 of its width
            // and height). RepeatCount -1 makes it repeat forever, and the linear interpolator
            // keeps the speed constant.
            animation = new RotateAnimation(0f, 360f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
            animation.Duration = 1000;
            animation.RepeatCount = -1;
            animation.SetInterpolator(this.Context, Android.Resource.Animation.LinearInterpolator);
            this.StartAnimation(animation);
        }

        void StopAnimatingNative()
        {
            // Does nothing if StartAnimating has never been called.
            animation?.Cancel();
        }

        public Colour TintColour
        {
            get { return this.tintColour; }
            set
            {
                this.tintColour = value;
                // Each set regenerates the size-25 icon, so the image follows the new colour.
                base.Image = Icon.Image("refresh", 25, tintColour);
            }
        }

        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults();
            base.IsHidden = true;
            base.ScaleMode = ImageScaleMode.AspectFill;

            TintColour = BrandColour.Stone2;
        }

        public void StartAnimating()
        {
            base.IsHidden = false;
            this.StartAnimatingNative();
        }

        public void StopAnimating()
        {
            base.IsHidden = true;
            this.StopAnimatingNative();
        }
    }
}
