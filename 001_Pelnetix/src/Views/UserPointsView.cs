/*
 * Builds a card that shows two point totals with their captions, a separator, an animation area,
 * three centred text lines and an underlined "Tell me more" button, with a full-size confetti
 * layer over the layout. The constructor first creates the cross-platform labels, button and
 * separator, then the two Lottie views. It adds them all to one ConstraintLayout and only then
 * applies the constraints, because those need every child and its id. Callers fill the text
 * through the string properties, play asset animations with PlayAnimation and PlayFireworks, and
 * subscribe to TellMeMore for button taps.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Com.Airbnb.Lottie;
using Pelnetix.Services;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using AndroidView = Android.Views.View;

namespace Pelnetix.Views {
  public class UserPointsView : XContainerView {
    private AndroidX.ConstraintLayout.Widget.ConstraintLayout constraintLayout;
    /// <summary>
    /// Plays whichever asset PlayAnimation loads. SetConstraints fixes its height at 150 dp.
    /// </summary>
    private LottieAnimationView animView;
    /// <summary>
    /// Loaded once with the confetti asset while the view is built, and played by PlayFireworks. It
    /// is tied to all four edges of the layout, so it overlays the whole card.
    /// </summary>
    private LottieAnimationView fireworksView;
    private ILabel allPointsTitle;
    private ILabel monthPointsTitle;
    private IContainerView separator;
    private ILabel allPointsValue;
    private ILabel monthPointsValue;
    private ILabel lowerTitle;
    private ILabel lowerTitle2;
    private ILabel lowerTitle3;
    private ITextButton tellMeMoreButton;

    public UserPointsView(Context context) : base(context) {
      // Initialise and InitialiseViewsNative must run before the array below, which dereferences
      // every field, so a field left null would throw there.
      Initialise();
      // As an async void method this returns at its first await, but everything before that await
      // has already run. Both Lottie views and their ids therefore exist when they are added and
      // constrained below, while the confetti JSON is applied later, possibly after the
      // constructor has returned.
      InitialiseViewsNative();

      constraintLayout = new AndroidX.ConstraintLayout.Widget.ConstraintLayout(context);
      constraintLayout.Id = AndroidView.GenerateViewId();
      constraintLayout.Id = AndroidView.GenerateViewId();
      this.AddView(constraintLayout, -1, -1);

      // fireworksView spans the whole layout, so its place in this list decides which children it
      // draws over and which draw over it. It comes after the labels and before animView and
      // tellMeMoreButton.
      var subviews = new AndroidView[] {
        allPointsTitle .AsNative(),
        monthPointsTitle .AsNative(),
        separator .AsNative(),
        allPointsValue .AsNative(),
        monthPointsValue .AsNative(),
        lowerTitle2 .AsNative(),
        lowerTitle .AsNative(),
        lowerTitle3 .AsNative(),
        fireworksView,
        animView,
        tellMeMoreButton.AsNative(),
      };
      constraintLayout.AddViews(subviews);
      this.AsNative().SetLayerBorderDrawable(15.dp(), 1.dp(), BrandColour.Stone4, Colour.Transparent);

      // Runs last because the ConstraintSet refers to children by id, and ApplyTo only affects
      // views already inside constraintLayout.
      SetConstraints();
      
    }

    /// <summary>
    /// Creates the two Lottie views synchronously, then reads Lottie/animation_confetti.json from
    /// the app assets and hands it to fireworksView. Any exception while opening, reading or
    /// applying the asset is only logged and does not reach the constructor.
    /// </summary>
    private async void InitialiseViewsNative() {
      animView = new LottieAnimationView(App.Activity);
      animView.Id = AndroidView.GenerateViewId();
      fireworksView = new LottieAnimationView(App.Activity);
      // The Matrix scale type draws the composition through the image matrix, which is identity
      // unless it is set, so the confetti is not stretched to the view's bounds.
      fireworksView.SetScaleType(ImageView.ScaleType.Matrix);
      fireworksView.Id = AndroidView.GenerateViewId();
      string animationName = "animation_confetti";

      try {
        using (var stream = new System.IO.StreamReader(Android.App.Application.Context.Assets.Open($"Lottie/{animationName}.json"))) {
          string jsonString = await stream.ReadToEndAsync();

          fireworksView.SetAnimationFromJson(jsonString, animationName);
          // Loop(false) makes each PlayFireworks call run the confetti once.
          fireworksView.Loop(false);
        }

      }
      catch (Exception exc) {
        Log.Debug($"Failed to load Lottie animation '{animationName}'.", exc);
      }
    }

    /// <summary>
    /// Stacks the children top to bottom: the total row, the separator, the monthly row, the 150 dp
    /// animation area, the three centred lines, and the button, whose bottom is tied to the
    /// layout's bottom. Each row is linked only to the parent and to the view above it, so
    /// inserting a row means relinking the next row's Top to the new view.
    /// </summary>
    void SetConstraints() {
      var constraintSet = new AndroidX.ConstraintLayout.Widget.ConstraintSet();
      var superview = constraintLayout;
      constraintSet.Connect(allPointsValue.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, Constants.Padding2);
      constraintSet.Connect(allPointsValue.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, Constants.Padding2);
      constraintSet.ConstrainHeight(allPointsValue.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.WrapContent);

      // Uses Constants.Padding for the top margin, where the value label beside it uses
      // Constants.Padding2.
      constraintSet.Connect(allPointsTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, Constants.Padding);
      constraintSet.Connect(allPointsTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, Constants.Padding2);
      constraintSet.ConstrainHeight(allPointsTitle.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.WrapContent);

      constraintSet.Connect(separator.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, allPointsValue.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
      constraintSet.Connect(separator.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, Constants.Padding2);
      constraintSet.Connect(separator.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, Constants.Padding2);
      constraintSet.ConstrainHeight(separator.AsNative().Id, 1.dp());

      constraintSet.Connect(monthPointsValue.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, separator.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
      constraintSet.Connect(monthPointsValue.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, Constants.Padding2);
      constraintSet.ConstrainHeight(monthPointsValue.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.WrapContent);

      // CenterVertically ties the caption's top and bottom to those of monthPointsValue, so the
      // two-line caption stays centred on the large number whatever its height.
      constraintSet.CenterVertically(monthPointsTitle.AsNative().Id, monthPointsValue.AsNative().Id);
      constraintSet.Connect(monthPointsTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, Constants.Padding2);
      constraintSet.ConstrainHeight(monthPointsTitle.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.WrapContent);

      // The fixed 150 dp height means the rows below do not move, whichever animation
      // PlayAnimation loads.
      constraintSet.Connect(animView.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, monthPointsValue.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
      constraintSet.Connect(animView.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, Constants.Padding2);
      constraintSet.Connect(animView.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, Constants.Padding2);
      constraintSet.ConstrainHeight(animView.Id, 150.dp());

      constraintSet.Connect(lowerTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, animView.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
      constraintSet.Connect(lowerTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, Constants.Padding2);
      constraintSet.Connect(lowerTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, Constants.Padding2);
      constraintSet.ConstrainHeight(lowerTitle.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.WrapContent);

      // Only this link uses a literal 5 dp gap, which keeps lowerTitle2 close to the line above
      // it.
      constraintSet.Connect(lowerTitle2.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, lowerTitle.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom, 5.dp());
      constraintSet.Connect(lowerTitle2.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, Constants.Padding2);
      constraintSet.Connect(lowerTitle2.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, Constants.Padding2);
      constraintSet.ConstrainHeight(lowerTitle2.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.WrapContent);

      constraintSet.Connect(lowerTitle3.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, lowerTitle2.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
      constraintSet.Connect(lowerTitle3.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, Constants.Padding2);
      constraintSet.Connect(lowerTitle3.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, Constants.Padding2);
      constraintSet.ConstrainHeight(lowerTitle3.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.WrapContent);

      constraintSet.Connect(tellMeMoreButton.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, lowerTitle3.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
      constraintSet.Connect(tellMeMoreButton.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, Constants.Padding2);
      constraintSet.Connect(tellMeMoreButton.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, Constants.Padding2);
      // Tying the button's bottom to the layout's bottom closes the vertical chain, so the stack
      // is anchored at both ends of constraintLayout.
      constraintSet.Connect(tellMeMoreButton.AsNative().Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom, Constants.Padding2);
      constraintSet.ConstrainHeight(tellMeMoreButton.AsNative().Id, AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.WrapContent);

      // There are no margins on any edge, so the confetti layer covers the whole layout, including
      // the rows beneath it.
      constraintSet.Connect(fireworksView.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Top);
      constraintSet.Connect(fireworksView.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Left);
      constraintSet.Connect(fireworksView.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Bottom);
      constraintSet.Connect(fireworksView.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right, superview.Id, (int)AndroidX.ConstraintLayout.Widget.ConstraintLayout.LayoutParams.Right);


      constraintSet.ApplyTo(superview);
    }

    /// <summary>
    /// Relies on InitialiseViewsNative having already applied the confetti JSON. The sound is
    /// requested from SoundsManager at the same moment the animation starts.
    /// </summary>
    public void PlayFireworks() {
      fireworksView.PlayAnimation();
      SoundsManager.Instance.PlaySound("game_win");
    }

    /// <summary>
    /// Loads Lottie/{animationName}.json from assets and plays it in animView. Each call replaces
    /// any earlier finishing listener, so only the latest completion runs. On a load
    /// failure the error is only logged and completion is never called.
    /// </summary>
    public async void PlayAnimation(string animationName, bool repeats, Action completion) {
      try {
        using (var stream = new System.IO.StreamReader(Android.App.Application.Context.Assets.Open($"Lottie/{animationName}.json"))) {
          // The await resumes on the caller's synchronization context, so a call from the UI
          // thread runs the Lottie calls below on that thread, as Android views require. The
          // method itself returns to the caller at this point.
          string jsonString = await stream.ReadToEndAsync();

          animView.RemoveAllAnimatorListeners();
          animView.SetAnimationFromJson(jsonString, animationName);
          animView.Loop(repeats);
          animView.PlayAnimation();
          // completion is invoked without a null check, so callers must pass a delegate, even an
          // empty one.
          animView.AddAnimatorListener(new Controllers.AnimationFinishingListener(() => {
            completion();
          }));
        }

      }
      catch (Exception exc) {
        Log.Debug($"Failed to load Lottie animation '{animationName}'.", exc);
      }
    }

    /// <summary>
    /// Raised with no arguments when tellMeMoreButton is actioned. If there are no subscribers,
    /// nothing happens.
    /// </summary>
    public event Action TellMeMore;

    /// <summary>
    /// Builds every cross-platform child except the Lottie views, and must run before anything
    /// reads these fields.
    /// </summary>
    void Initialise() {
      this.allPointsTitle = this.CreateView<ILabel>(label => {
        label.MaximumLines = 0;
        label.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
        label.TextColour = BrandColour.Stone3;
        label.Font = BrandFont.MuliBold(12);
        // The embedded newline splits the caption over two lines.
        label.Text = "SINCE\nJOINING";
      });

      this.monthPointsTitle = this.CreateView<ILabel>(label => {
        label.MaximumLines = 0;
        label.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
        label.TextColour = BrandColour.Stone3;
        label.Font = BrandFont.MuliBold(12);
        label.Text = "LAST 30\nDAYS";
      });


      // Starts with no text until TotalPoints or MonthlyPoints sets it.
      this.allPointsValue = this.CreateView<ILabel>(label => {
        label.MaximumLines = 0;
        label.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Right;
        label.TextColour = BrandColour.Orange1;
        label.Font = BrandFont.MuliBold(36);
      });

      this.monthPointsValue = this.CreateView<ILabel>(label => {
        label.MaximumLines = 0;
        label.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Right;
        label.TextColour = BrandColour.Orange1;
        label.Font = BrandFont.MuliBold(36);
      });

      this.tellMeMoreButton = this.CreateView<ITextButton>(label => {
        label.Font = BrandFont.MuliRegular(16);
        label.BorderColour = Colour.Transparent;
        label.BackgroundColour = Colour.Transparent;
        label.HighlightedBackgroundColour = Colour.Transparent;
        label.HighlightedTextColour = BrandColour.Stone3.WithAlpha(0.5);
        label.TextColour = BrandColour.Stone3;
        // The underlined title is built from TextColour and a copy at 0.5 alpha, the same pair as
        // TextColour and HighlightedTextColour above.
        label.SetUnderlinedAttributedButtonText("Tell me more", label.TextColour, label.TextColour.WithAlpha(0.5));
        label.Actioned += (s, e) => {
          TellMeMore?.Invoke();
        };
      });


      this.separator = this.CreateView<IContainerView>(view => {
        view.BackgroundColour = BrandColour.Stone4;
      });

      // lowerTitle and lowerTitle2 are filled by UpperTitles, and lowerTitle3 by LowerTitle.
      this.lowerTitle = this.CreateView<ILabel>(label => {
        label.MaximumLines = 0;
        label.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Center;
        label.TextColour = BrandColour.Stone1;
        label.Font = BrandFont.MuliRegular(14);
      });

      this.lowerTitle2 = this.CreateView<ILabel>(label => {
        label.MaximumLines = 0;
        label.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Center;
        label.TextColour = BrandColour.Stone1;
        label.Font = BrandFont.MuliExtraBold(21);
      });

      this.lowerTitle3 = this.CreateView<ILabel>(label => {
        label.MaximumLines = 0;
        label.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Center;
        label.TextColour = BrandColour.Stone1;
        label.Font = BrandFont.MuliRegular(14);
      });
    }

    /// <summary>
    /// Passes the text straight to the label, so any number formatting is the caller's job.
    /// </summary>
    public string MonthlyPoints {
      get {
        return monthPointsValue.Text;
      }
      set {
        monthPointsValue.Text = value;
      }
    }

    public string TotalPoints {
      get {
        return allPointsValue.Text;
      }
      set {
        allPointsValue.Text = value;
      }
    }

    /// <summary>
    /// Write-only. The first line of value goes to lowerTitle and the second to lowerTitle2, and
    /// any further lines are ignored. A label keeps its old text when value has too few lines.
    /// value must not be null, since Split is called on it.
    /// </summary>
    public string UpperTitles {
      set {
        // Splitting on both characters turns a CR LF pair into two separators. For example, Won,
        // CR, LF, Today splits into Won, an empty string and Today, so lowerTitle2 gets the empty
        // string.
        var titleComponents = value.Split('\n', '\r');
        if (titleComponents.Length > 0) {
          lowerTitle.Text = titleComponents[0];
        }
        if (titleComponents.Length> 1) {
          lowerTitle2.Text = titleComponents[1];
        }
      }
    }

    public string LowerTitle {
      get => lowerTitle3.Text;
      // The getter returns the prefixed text, so it does not echo the setter: setting Blue makes
      // LowerTitle read "Current leader: Blue". A null value shows just the prefix.
      set => lowerTitle3.Text = $"Current leader: {value}";
    }
  }
}
