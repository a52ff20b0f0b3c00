/*
 * Collects the user's first name during sign-up and passes the shared sign-up model on to the
 * questions screen. Shared setup creates the image, title, name field and button. The native phase
 * adds those views to a constraint layout and stacks them in one column, so the views must exist
 * before the native steps run. Tapping the button checks the field and stores the name on the
 * SignUp object given to the constructor. It then logs analytics and pushes the questions
 * controller with that same object.
 */
using System;

using Android.Animation;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using Java.Util;

using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Logging;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using WelbeBex.Xplat.UI.AttributedLabel;
using XDroid = WelbeBex.Xplat.UI.Droid;
using static Android.Views.ViewGroup;

namespace Pelnetix.Controllers
{
  public class OnboardingNameController : SignupSignInBaseController
  {
    #region NATIVE

    private ConstraintLayout layout;

    private IImageView imageView;
    private ILabel title;
    private MaterialTextField nameField;
    private BigButton button;

    /// <summary>
    /// Views are added before the constraint set is built, because ConstraintSet.ApplyTo only
    /// affects children that are already in the layout.
    /// </summary>
    public override void OnViewLoadedNative()
    {
      base.OnViewLoadedNative();
      AddSubviewsNative();
      ConfigureConstraintsNative();
    }

    private void AddSubviewsNative()
    {
      // The layout gets a generated id because every constraint below anchors to layout.Id.
      this.layout = new ConstraintLayout(this.Activity)
      {
        Id = Android.Views.View.GenerateViewId()
      };

      // These calls dereference the views made in CreateViewsShared, so they fail if the shared
      // setup has not run yet.
      layout.AddViews(imageView.AsNative(), title.AsNative(), nameField, button);
      View.AddView(layout, LayoutParams.MatchParent, LayoutParams.MatchParent);
    }

    private void ConfigureConstraintsNative()
    {
      var constraints = new ConstraintSet();
      // The image is pinned below the top by twice the padding and centred by tying both its start
      // and end to the parent. It is an 80dp square on small screens and 110dp otherwise.
      constraints.Connect(imageView.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding * 2);
      constraints.Connect(imageView.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start);
      constraints.Connect(imageView.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End);
      constraints.ConstrainHeight(imageView.AsNative().Id, IsSmallScreen ? 80.dp() : 110.dp());
      constraints.ConstrainWidth(imageView.AsNative().Id, IsSmallScreen ? 80.dp() : 110.dp());

      // Each view chains below the one before it: image, title, name field, then button. None is
      // tied to the parent's bottom, so the column stays top-aligned rather than stretching.
      constraints.Connect(title.AsNative().Id, ConstraintSet.Top, imageView.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingHalfed);
      constraints.Connect(title.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.Padding);
      constraints.Connect(title.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.Padding);
      constraints.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

      constraints.Connect(nameField.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
      constraints.Connect(nameField.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.PaddingDoubled);
      constraints.Connect(nameField.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.PaddingDoubled);
      // The field and button use fixed heights of 90dp and 58dp, while the title wraps its
      // content.
      constraints.ConstrainHeight(nameField.AsNative().Id, 90.dp());

      constraints.Connect(button.AsNative().Id, ConstraintSet.Top, nameField.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
      constraints.Connect(button.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.PaddingDoubled);
      constraints.Connect(button.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.PaddingDoubled);
      constraints.ConstrainHeight(button.AsNative().Id, 58.dp());

      constraints.ApplyTo(layout);
    }

    #endregion

    #region SHARED

    /// <summary>
    /// The sign-up model is shared with later screens; this controller writes only its Name.
    /// </summary>
    private SignUp signUp;

    public OnboardingNameController(SignUp signUp)
    {
      this.signUp = signUp;
    }

    public override void OnViewLoadedShared()
    {
      base.OnViewLoadedShared();
      CreateViewsShared();
    }

    private void CreateViewsShared()
    {
      this.imageView = CreateView<IImageView>(view =>
      {
        view.Image = Image.FromBundle("pelnetix_right");
        view.ScaleMode = ImageScaleMode.ScaleAspectFit;
      });

      this.title = CreateView<ILabel>(view =>
      {
        view.Font = BrandFont.MuliRegular(20);
        view.MaximumLines = 0;
        view.HorizontalGravity = HorizontalGravity.Centre;
        view.TextColour = BrandColour.FieldText;
        view.Text = "Let's get started setting up your account...";
      });

      this.nameField = CreateView<MaterialTextField>(view =>
      {
        view.LabelText = "First name";
      });

      this.button = CreateView<BigButton>(view =>
      {
        view.Text = "NEXT";
        view.Style = ButtonStyle.FilledOrangeWithShadow;
        // The button's Actioned event is the only route shown from this screen to the questions
        // screen.
        view.Actioned += PresentQuestionsController;
      });
    }

    public override void OnViewAppearedShared(bool animated)
    {
      base.OnViewAppearedShared(animated);
      AnalyticsHelper.LogScreenView("Onboarding name");
      Mixpanel.Instance.Track("Name Screen Viewed", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId });
    }

    private void PresentQuestionsController(object sender, EventArgs e)
    {
      // The keyboard is dismissed whether or not validation passes.
      DismissKeyboard();
      // Null, empty or whitespace-only input such as "   " shows an error and keeps the user here.
      // Otherwise the raw text is stored untrimmed, so " Ann " is saved as " Ann ".
      if (string.IsNullOrWhiteSpace(this.nameField.ValueText))
      {
        this.nameField.ShowError(Strings.SignUpFormEmptyNameError);
        return;
      }

      this.signUp.Name = this.nameField.ValueText;

      // The submitted name is included in this analytics event, alongside the platform and
      // distinct id.
      Mixpanel.Instance.Track("Name Submitted", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, Name = signUp.Name });

      // The same SignUp instance moves forward, so the questions screen can register it with the
      // name already set.
      var viewController = new OnboardingQuestionsController(this.signUp);
      this.NavigationController.PushController(viewController, true);
    }

    private void ReturnToLoginActioned(object sender, EventArgs e)
    {
      var viewController = new ForgotPasswordController();
      this.NavigationController.PushController(viewController, true);
    }

    #endregion
  }
}
