/*
 * Shows the sign-up questions and submits the answers, in one of two modes chosen by whether a
 * SignUp model was passed in. With a model, this is the last onboarding step: on completion it
 * registers the user and submits the answers. It then stores the returned user data and switches
 * the app to its main state after a short holding screen. Without a model, it edits existing
 * answers: it pre-fills them from the current user data, submits changes, raises ResponsesUpdated
 * and pops itself. Shared setup creates the views, which the native phase lays out inside a
 * scrolling constraint layout.
 */
using System;
using System.Linq;
using System.Threading;

using Android.Animation;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Widget;
using Java.Util;

using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Logging;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.AttributedLabel;
using WelbeBex.Xplat.UI.Droid;
using XDroid = WelbeBex.Xplat.UI.Droid;
using Microsoft.Extensions.Logging;
using Android.Widget;
using static Android.Views.ViewGroup;

namespace Pelnetix.Controllers
{
  public class OnboardingQuestionsController : SignupSignInBaseController
  {
    #region SHARED

    /// <summary>
    /// Raised only in editing mode, after a successful submit and after App.UserData is replaced,
    /// so handlers read the updated answers.
    /// </summary>
    public event EventHandler ResponsesUpdated;

    /// <summary>
    /// The mode is derived rather than stored: a null SignUp means the user already exists and is
    /// editing answers.
    /// </summary>
    private bool editingMode => signUp == null;

    #endregion

    #region NATIVE

    private ConstraintLayout layout;
    private NestedScrollView scrollView;

    private IImageView imageView;
    private ILabel title;
    private QuestionsView questionView;

    private SignUp signUp;

    public OnboardingQuestionsController(SignUp signUp = null)
    {
      this.signUp = signUp;      
    }

    public override void OnViewLoadedNative()
    {
      base.OnViewLoadedNative();
      AddSubviewsNative();
      ConfigureConstraintsNative();
    }

    private void AddSubviewsNative()
    {
      this.layout = new ConstraintLayout(this.Activity)
      {
        Id = Android.Views.View.GenerateViewId()
      };

      // The layout sits inside a NestedScrollView so a long question list can scroll. The scroll
      // view is kept so HideViewsNative can reset its position.
      this.scrollView = new NestedScrollView(this.Activity);
      layout.AddViews(imageView.AsNative(), title.AsNative(), questionView.AsNative());
      this.scrollView.AddView(layout, LayoutParams.MatchParent, LayoutParams.MatchParent);
      
      this.View.AddView(this.scrollView, FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent, config =>
      {
        config.TopMargin = Constants.PaddingDoubled;
      });
    }

    private void ConfigureConstraintsNative()
    {
      var constraints = new ConstraintSet();
      constraints.Connect(imageView.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top, Constants.Padding * 2);
      constraints.Connect(imageView.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start);
      constraints.Connect(imageView.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End);
      constraints.ConstrainHeight(imageView.AsNative().Id, 80.dp());

      constraints.Connect(title.AsNative().Id, ConstraintSet.Top, imageView.AsNative().Id, ConstraintSet.Bottom, Constants.Padding);
      constraints.Connect(title.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.Padding);
      constraints.Connect(title.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.Padding);
      constraints.ConstrainHeight(title.AsNative().Id, ConstraintSet.WrapContent);

      constraints.Connect(questionView.AsNative().Id, ConstraintSet.Top, title.AsNative().Id, ConstraintSet.Bottom, Constants.PaddingDoubled);
      constraints.Connect(questionView.AsNative().Id, ConstraintSet.Start, layout.Id, ConstraintSet.Start, Constants.Padding);
      constraints.Connect(questionView.AsNative().Id, ConstraintSet.End, layout.Id, ConstraintSet.End, Constants.Padding);
      // The question view is tied to the layout's bottom, so the layout's height follows the
      // content inside the scroll view.
      constraints.Connect(questionView.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom, Constants.Padding);
      constraints.ConstrainHeight(questionView.AsNative().Id, ConstraintSet.WrapContent);
      constraints.ApplyTo(layout);
    }

    /// <summary>
    /// Hides the questions and scrolls back to the top, so the swapped image and title are visible
    /// during the holding screen.
    /// </summary>
    private void HideViewsNative()
    {
      this.questionView.AsNative().Visibility = ViewStates.Gone;
      this.scrollView.ScrollTo(0, 0);
    }

    #endregion

    #region SHARED

    public override void OnViewLoadedShared()
    {
      base.OnViewLoadedShared();
      CreateViewsShared();
    }

    public override void OnViewAppearedShared(bool animated)
    {
      base.OnViewAppearedShared(animated);
      AnalyticsHelper.LogScreenView("Onboarding questions");
    }

    private void CreateViewsShared()
    {
      this.imageView = CreateView<IImageView>(view =>
      {
        view.Image = Image.FromBundle("pelnetix_smile");
        view.ScaleMode = ImageScaleMode.ScaleAspectFit;
      });
      
      
      this.title = CreateView<ILabel>(view =>
      {
        view.Font = BrandFont.MuliRegular(24);
        view.MaximumLines = 0;
        view.HorizontalGravity = HorizontalGravity.Centre;
        view.TextColour = BrandColour.FieldText;
        view.Text = "Tell me a bit more about you so I can personalise your skills quest!";
      });
      
      if (editingMode)
      {
        // Prior answers from App.UserData are cast to IQuestion and passed alongside the full
        // question list, so the view starts pre-filled.
        var answeredQuestions = App.UserData.SignUpQuestions.Select(q => (IQuestion)q).ToList();

        this.questionView = new QuestionsView(AppData.SignUpQuestions.ToList<IQuestion>(), answeredQuestions, answersOnlyMode: false);
      }
      else
      {
        // A fresh sign-up passes null for prior answers.
        this.questionView = new QuestionsView(AppData.SignUpQuestions.ToList<IQuestion>(), null, false);
      }

      questionView.ShowsProgressTitle = false;
      questionView.QuestionAnswered += QuestionAnswered;
      questionView.QuestionsCompleted += QuestionsCompleted;
    }

    private void QuestionAnswered(object sender, QuestionAnswerEventArgs e)
    {      
      Mixpanel.Instance.Track("Onboarding Question Completed", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId, QuestionIndex = e.QuestionIndex, Answer = e.Answer });

    }

    private async void QuestionsCompleted(object sender, EventArgs e)
    {
      var cancellationToken = new CancellationTokenSource();
      if (this.editingMode)
      {
        this.ShowProgress(Strings.ProgressTitle);

        // Submits whatever the view holds in AnsweredQuestions when completion fires.
        var appDataResponse = await AppData.SubmitOnboardingAnswers(this.questionView.AnsweredQuestions.ToArray(), cancellationToken.Token);
        // On failure the error replaces the progress alert and the screen stays open, with
        // App.UserData unchanged.
        if (appDataResponse.Error != null)
        {
          Log.Error("Error Submitting answers", appDataResponse.Error);
          this.ShowError(appDataResponse.Error.Message);
          return;
        }

        App.UserData = appDataResponse.Value;
        this.ResponsesUpdated?.Invoke(this, EventArgs.Empty);

        // The controller pops before the progress alert is hidden.
        this.NavigationController.PopController(true);
        this.HideAlert();

        return;
      }
      
      // Reached only in onboarding mode, where signUp is non-null.
      Mixpanel.Instance.Track("Onboarding Completed", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId });
      FinaliseOnboarding(() =>
      {
        DismissOnboarding();        
      });
    }
    
    /// <summary>
    /// Runs two server calls in sequence: registration first, then answer submission, which runs
    /// only if registration returned no error. Any error logs, shows a message and returns without
    /// calling completed. If the second call fails, the sign-up call has already completed.
    /// </summary>
    private async void FinaliseOnboarding(Action completed)
    {
      var cancellationTokenSource = new CancellationTokenSource();
      this.ShowProgress(Strings.ProgressTitle);
      var response = await AuthManager.SignUp(this.signUp, false, cancellationTokenSource.Token);

      if (response.Error != null)
      {
        Log.Error("Error Signing Up", response.Error);
        this.ShowError(response.Error.Message);
        return;
      }

      // The response variable is reused, and its Value becomes the new user data.
      response = await AppData.SubmitOnboardingAnswers(this.questionView.AnsweredQuestions.ToArray(), cancellationTokenSource.Token);
      
      if (response.Error != null)
      {
        Log.Error("Error Submitting answers", response.Error);
        this.ShowError(response.Error.Message);
        return;
      }
      
      this.HideAlert();
      // App.UserData is replaced only after both calls succeed.
      App.UserData = response.Value;

      // The analytics alias is assigned before the registration event is tracked.
      Mixpanel.Instance.AssignAlias();
      Mixpanel.Instance.Track("Registration Completed", new { Platform = App.Instance.OperatingSystemName, DistinctId = Mixpanel.Instance.DistinctId });

      completed?.Invoke();
    }

    /// <summary>
    /// Shows a holding screen by swapping the image and title and hiding the questions. After a 2.0
    /// delay it switches the app to the main state.
    /// </summary>
    private void DismissOnboarding()
    {
      this.HideAlert();
      
      imageView.Image = Image.FromBundle("pelnetix_sunnies");
      this.title.Text = "I'm setting up your personalised experience...";
      this.HideViewsNative();

      Async.DoAfter(2.0, () =>
      {
        App.Instance.SwitchToState(App.State.Main);
      });
    }

    #endregion
  }
}
