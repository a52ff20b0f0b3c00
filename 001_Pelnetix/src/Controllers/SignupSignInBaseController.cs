/*
 * Shared base for the sign-up and sign-in screens. The shared load step creates a logo image view,
 * and the native load step adds it to the root view, centred horizontally. It fixes the navigation
 * bar colours and asks for dark status bar content. Config carries an animation name and frame
 * range for subclasses.
 */
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Com.Airbnb.Lottie;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Text.SpanTypes;
using static Android.Views.ViewGroup;

namespace Pelnetix.Controllers
{
    public abstract class SignupSignInBaseController : ViewController
    {
        public IImageView logoView;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            // logoView must already be set by OnViewLoadedShared when this runs. The -2 sizes are
            // Android's WRAP_CONTENT.
            logoView.AsNative(view => View.AddView(view, -2, -2, config =>
            {
                config.Gravity = GravityFlags.CenterHorizontal;
            }));
        }

        public override Colour NavigationBarBackgroundColour => BrandColour.ContentBackground;

        public override Colour NavigationBarTitleColour => BrandColour.TitleText;

        public override Colour NavigationBarTintColour => BrandColour.Stone2;

        public override bool StatusBarHasLightContent => false;

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            logoView = this.CreateView<IImageView>(view =>
            {
                view.Image = Image.FromBundle("sign_in_logo");
                view.ScaleMode = ImageScaleMode.Fit;
            });
        }

        public class Config
        {
            public string AnimationName { get; set; }

            /// <summary>
            /// Frame strings are passed as they are to AnimationProgressForFrame; a null in either
            /// one means the full animation plays.
            /// </summary>
            public string StartFrame { get; set; }
            public string EndFrame { get; set; }
        }
    }
}
