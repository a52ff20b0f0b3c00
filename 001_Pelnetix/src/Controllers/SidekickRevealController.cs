/*
 * A completion screen for a finished level, quest or status. For a quest or status it offers a
 * pulsing "Reveal now!" button for the quest's sidekick; for a level it shows a hint instead.
 * OnViewLoadedShared creates every view, and OnViewLoadedNative then stacks them into a scroll
 * view, so the shared step must run first. OnAfterViewLoadedShared wires the bottom buttons and
 * calls Reload, which sets texts, mask and visibility from the completion type and the
 * ShouldRevealSidekick flag. Revealing flips that flag and reloads, and the level and done buttons
 * dismiss through the parent CompletionControllerSwitcher.
 */
using System;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Pelnetix.Models;
using Pelnetix.Services;
using Pelnetix.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using WebView = Android.Webkit.WebView;
using Android.Graphics;
using AndroidX.Core.Widget;
using Com.Google.Android.Play.Core.Review;
using Java.Lang;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Controllers
{
  public class SidekickRevealController : ViewController
  {
    private NestedScrollView scrollView;
    private LinearLayout contentStack;
    
    /// <summary>
    /// Null when no user sidekick has this quest's ID, because FirstOrDefault returns null when
    /// nothing matches.
    /// </summary>
    readonly Sidekick sidekick;
    readonly Quest quest;
    readonly Level level;
    readonly CompletionType completionType;

    XLabel title;
    MaskedImageView sidekickImageView;
    XAttributedLabel sidekickTitleLabel;
    XTextButton unlockSidekickButton;
    XLabel preRevealSubtitle;
    XLabel postRevealSubtitle;
    XLabel hintHeaderLabel;
    XLabel hintLabel;
    XContainerView hintHelpContainer;
    XTextButton hintHelpLabel;
    BigButton levelButton;
    BigButton doneButton;
    XContainerView unlockSidekickRippleView;

    /// <summary>
    /// True until the reveal animation ends, and never set back. While true in reveal mode, the
    /// masked image, reveal button and ripple show; once false, the sidekick title and content
    /// show.
    /// </summary>
    bool ShouldRevealSidekick = true;

    public SidekickRevealController(Quest quest, Level level, CompletionType type)
    {
      this.sidekick = App.UserData.Sidekicks.FirstOrDefault(f => f.QuestID == quest.ID);
      this.quest = quest;
      this.level = level;
      this.completionType = type;
    }

    public override void OnViewLoadedNative()
    {
      base.OnViewLoadedNative();

      // FillViewport stretches the content to at least the screen height, so short content is not
      // left bunched at the top.
      scrollView = new NestedScrollView(Activity);
      scrollView.FillViewport = true;
      
      contentStack = new LinearLayout(Activity);
      contentStack.Orientation = Orientation.Vertical;
      contentStack.SetGravity(GravityFlags.CenterHorizontal);

      // In these AddView calls, -1 and -2 are Android's MATCH_PARENT and WRAP_CONTENT size
      // constants.
      hintHelpContainer.AddView(hintHelpLabel, -2, -2, layout => layout.Gravity = GravityFlags.Center);

      contentStack.AddView(title, -1, -2, layout => layout.TopMargin = Constants.Padding);

      // Layers the image, ripple and reveal button in one cell. The ripple is added before the
      // button, so it draws beneath it.
      var scrollStack = new FrameLayout(Activity);
      
      
      sidekickImageView.OutlineProvider = new RoundedCornerOutlineProvider(15.dp());
      sidekickImageView.ClipToOutline = true;
      scrollStack.AddView(sidekickImageView, -1, -1);
      
      // A 120 dp corner radius on the 240 dp square used below turns the button into a circle. The
      // ripple gets the same shape.
      unlockSidekickButton.OutlineProvider = new RoundedCornerOutlineProvider(120.dp());
      unlockSidekickButton.ClipToOutline = true;
      // Elevation lifts the button above the ripple, which has none, so the ripple pulses out from
      // behind it.
      unlockSidekickButton.AsNative().Elevation = 10.dp();
      
      unlockSidekickRippleView.OutlineProvider = new RoundedCornerOutlineProvider(120.dp());
      unlockSidekickRippleView.ClipToOutline = true;
      
      scrollStack.AddView(unlockSidekickRippleView, 240.dp(), 240.dp(), layout => layout.Gravity = GravityFlags.Center);
      scrollStack.AddView(unlockSidekickButton, 240.dp(), 240.dp(), layout => layout.Gravity = GravityFlags.Center);
      
      contentStack.AddView(scrollStack, 320.dp(), 294.dp(), layout => layout.TopMargin = Constants.Padding);
      
      // The negative margin pulls the title up by three paddings so it overlaps the bottom of the
      // image area.
      contentStack.AddView(sidekickTitleLabel, -1, -2, layout => layout.TopMargin = -Constants.Padding * 3);
      contentStack.AddView(preRevealSubtitle, -1, -2, layout => layout.TopMargin = Constants.Padding);
      
      contentStack.AddView(hintHeaderLabel, -1, -2, layout => layout.TopMargin = Constants.PaddingDoubled);
      contentStack.AddView(hintLabel, -1, -2, layout => layout.TopMargin = 3.dp());
      contentStack.AddView(hintHelpContainer, -2, 50.dp(), layout => layout.TopMargin = 3.dp());
      
      contentStack.AddView(postRevealSubtitle, -1, -2);
      
      contentStack.AddView(levelButton, -1, 58.dp(), layout => layout.TopMargin = Constants.Padding);
      contentStack.AddView(doneButton, -2, 44.dp(), layout =>
      {
        layout.TopMargin = Constants.Padding;
        layout.BottomMargin = Constants.PaddingDoubled * 2;
      });

      scrollView.AddView(contentStack, -1, -2, layout =>
      {
        layout.LeftMargin = Constants.PaddingDoubled;
        layout.TopMargin = Constants.PaddingDoubled;
        layout.RightMargin = Constants.PaddingDoubled;
        layout.BottomMargin = Constants.PaddingDoubled;
      });
      
      View.AddView(scrollView, -1, -1);
    }

    private void LoadSidekickImage()
    {
      // With no image URL, nothing is loaded and the view keeps the white background Reload gives
      // it.
      if (!string.IsNullOrEmpty(sidekick.ImageURL))
      {
        sidekickImageView.ContentImageView.LoadImage(sidekick.ImageURL, Colour.FromString(quest.ColorHexString));
      }
    }

    private void AnimateViewNative()
    {
      // The view starts at alpha 0 in OnViewLoadedShared, so this fades the whole screen in over
      // 500 ms.
      View.Animate().SetDuration(500).Alpha(1).Start();
    }

    private void UpdateViewsVisibilityNative()
    {
      // Worked cases. Quest before reveal: ripple, button and pre-reveal subtitle show, and hints,
      // level and done buttons hide. Quest after reveal: title, content, level and done buttons
      // show. Status after reveal: the same, but the level button stays hidden. Level completion:
      // no reveal views, and the hints plus both buttons show.
      unlockSidekickRippleView.Visibility = !SidekickRevealMode || !ShouldRevealSidekick ? ViewStates.Gone : ViewStates.Visible;
      unlockSidekickButton.Visibility = !SidekickRevealMode || !ShouldRevealSidekick ? ViewStates.Gone : ViewStates.Visible;
      
      sidekickTitleLabel.Visibility = !SidekickRevealMode || ShouldRevealSidekick ? ViewStates.Gone : ViewStates.Visible;
      postRevealSubtitle.Visibility = !SidekickRevealMode || ShouldRevealSidekick ? ViewStates.Gone : ViewStates.Visible;
      
      preRevealSubtitle.Visibility = !SidekickRevealMode || !ShouldRevealSidekick ? ViewStates.Gone : ViewStates.Visible;
      // Hints appear only for a level completion, never in reveal mode.
      hintHeaderLabel.Visibility = SidekickRevealMode ? ViewStates.Gone : ViewStates.Visible;
      hintLabel.Visibility = SidekickRevealMode ? ViewStates.Gone : ViewStates.Visible;
      hintHelpLabel.Visibility = SidekickRevealMode ? ViewStates.Gone : ViewStates.Visible;
      levelButton.Visibility = SidekickRevealMode && ShouldRevealSidekick || StatusCompletionMode ? ViewStates.Gone : ViewStates.Visible;
      doneButton.Visibility = SidekickRevealMode && ShouldRevealSidekick ? ViewStates.Gone : ViewStates.Visible;

      StartButtonRippleIfNeeded();
    }

    private void ExpandNative(Action completion)
    {
      // The ripple's own loop keeps running until ShouldRevealSidekick turns false in the
      // completion. Hiding it here keeps it out of sight during the expand.
      unlockSidekickRippleView.IsHidden = true;
      
      // Over one second the button doubles in size and fades out. The completion is called from
      // the alpha animation's end action.
      unlockSidekickButton.AsNative().Animate().ScaleX(2).SetDuration(1000).Start();
      unlockSidekickButton.AsNative().Animate().ScaleY(2).SetDuration(1000).Start();
      unlockSidekickButton.AsNative().Animate().Alpha(0).SetDuration(1000).WithEndAction(new Runnable(() =>
      {
        completion();
      })).Start();
    }


    private void StartButtonRippleIfNeeded()
    {
      // This guard ends the pulse loop once the sidekick is revealed or the screen is not in
      // reveal mode.
      if (!SidekickRevealMode || !ShouldRevealSidekick) return;

      // Resetting scale and alpha before each pulse makes every cycle start from the button's own
      // size, fully opaque.
      unlockSidekickRippleView.ScaleY = 1;
      unlockSidekickRippleView.ScaleX = 1;
      unlockSidekickRippleView.Alpha = 1;
      
      unlockSidekickRippleView.AsNative().Animate().ScaleX(1.2f).SetDuration(800).Start();
      unlockSidekickRippleView.AsNative().Animate().ScaleY(1.2f).SetDuration(800).Start();
      // The end action calls this method again, giving a pulse every 800 ms until the guard above
      // stops it.
      unlockSidekickRippleView.AsNative().Animate().Alpha(0).SetDuration(800).WithEndAction(new Runnable(() =>
      {
        StartButtonRippleIfNeeded();
      })).Start();
    }

    private void RequestReviewIfAppropriateNative()
    {
      try
      {
        // This uses the Play in-app review API. The listener receives the manager so it can launch
        // the flow once the request completes. Any exception is logged and swallowed, so the
        // navigation that follows still runs.
        var reviewManager = ReviewManagerFactory.Create(Activity);
        var reviewTask = reviewManager.RequestReviewFlow();
        reviewTask.AddOnCompleteListener(new OnCompleteListener(reviewManager));
      }
      catch (System.Exception e)
      {
        Log.Error("Failed to request app review.", e);
      }
    }

    /// <summary>
    /// Quest and Status completions both reveal a sidekick. Only a Level completion shows hints.
    /// </summary>
    bool SidekickRevealMode => completionType == CompletionType.Quest || completionType == CompletionType.Status;
    bool StatusCompletionMode => completionType == CompletionType.Status;
    /// <summary>
    /// The popup shows only on level 1 of the first quest in AppData.
    /// </summary>
    bool ShouldShowMiniQuestPopup => level.QuestID == AppData.Quests.First().ID && level.Number == 1;

    bool ShouldAskForReview
    {
      get
      {
        // A review is asked for once the user's record for level 4 of the first quest is Complete.
        // IDs are matched by their string form.
        var level4 = AppData.Quests.First().Levels.FirstOrDefault(l => l.Number == 4);
        return App.UserData.QuestLevels.FirstOrDefault(ql => ql.ID.ToString() == level4.ID).Status == Status.Complete;
      }
    }

    public override void OnViewLoadedShared()
    {
      base.OnViewLoadedShared();

      // Transparent at first so AnimateViewNative can fade the screen in.
      View.Alpha = 0;

      View.BackgroundColour = this.quest.ThemeColour();
      
      this.title = CreateView<XLabel>(view =>
      {
        view.Text = quest.Title + "\nSidekick";
        view.MaximumLines = 0;
        view.TextColour = Colour.White;
        view.Font = BrandFont.MuliBold(20);
        view.HorizontalGravity = HorizontalGravity.Center;
      });

      this.sidekickImageView = CreateView<MaskedImageView>(view =>
      {
        view.ContentImageView.imageView.ScaleMode = ImageScaleMode.AspectFill;
      });
      
      this.unlockSidekickButton = CreateView<XTextButton>(view =>
      {
        view.Text = "Reveal\nnow!";
        view.BackgroundColour = BrandColour.Electric;
        view.BorderWidth = 0;
        view.Font = BrandFont.MuliExtraBold(40);
        view.TextColour = Colour.White;
        view.HighlightedBackgroundColour = BrandColour.Electric.WithAlpha(0.8);
        view.TextAlignment = Android.Views.TextAlignment.Center;
        view.MaximumLines = 0;
        // Tapping starts the expand animation, and the reveal state changes only when it ends.
        view.Actioned += RevealSidekickActioned;
      });

      this.sidekickTitleLabel = CreateView<XAttributedLabel>(view =>
      {
        view.TextColour = Colour.White;
        view.MaximumLines = 0;
        view.AttributedText = this.sidekick.AttributedSidekickTitle();
        view.HorizontalGravity = HorizontalGravity.Center;
      });

      this.preRevealSubtitle = CreateView<XLabel>(view =>
      {
        view.Text = "Time to reveal your " + this.quest.Title + " Sidekick!";
        view.MaximumLines = 0;
        view.TextColour = Colour.White;
        view.Font = BrandFont.MuliBold(14);
        view.HorizontalGravity = HorizontalGravity.Center;
      });
      
      this.postRevealSubtitle = CreateView<XLabel>(view =>
      {
        view.Text = sidekick.Content;
        view.MaximumLines = 0;
        view.TextColour = Colour.White;
        view.Font = BrandFont.MuliRegular(14);
        view.HorizontalGravity = HorizontalGravity.Center;
      });
      
      this.hintHeaderLabel = CreateView<XLabel>(view =>
      {
        view.Text = "HINT";
        view.TextColour = Colour.White;
        view.Font = BrandFont.MuliBold(14);
        view.HorizontalGravity = HorizontalGravity.Center;
      });

      this.hintLabel = CreateView<XLabel>(view =>
      {
        view.TextColour = Colour.White;
        view.Font = BrandFont.MuliRegular(14);
        view.HorizontalGravity = HorizontalGravity.Center;
        view.MaximumLines = 0;
      });

      this.hintHelpContainer = CreateView<XContainerView>();
      this.unlockSidekickRippleView = CreateView<XContainerView>(view =>
      {
        view.BackgroundColour = BrandColour.Electric;
      });

      this.hintHelpLabel = CreateView<XTextButton>(view =>
      {
        view.SetUnderlinedAttributedButtonText("What's this?", Colour.White, Colour.White.WithAlpha(0.5));
        view.TextColour = Colour.White;
        view.Font = BrandFont.MuliRegular(14);
        view.BackgroundColour = Colour.Transparent;
        view.HighlightedBackgroundColour = Colour.Transparent;
        view.HighlightedTextColour = Colour.White;
        view.BorderWidth = 0;
        // The tap opens a help page from AppData, and does nothing if no such page exists.
        view.Actioned += WhatsThisActioned;
      });

      this.levelButton = CreateView<BigButton>(view =>
      {
        view.HighlightedTextColour = Colour.White.WithAlpha(0.4);
        view.Style = ButtonStyle.TransparentWhiteBorder;
        view.TextColour = Colour.White;
      });

      this.doneButton = CreateView<BigButton>(view =>
      {
        view.Text = "DONE";
        view.TextColour = Colour.White;
        view.HighlightedTextColour = Colour.White.WithAlpha(0.4);
        view.Style = ButtonStyle.TransparentWhite;
      });

      AnimateViewNative();
    }

    private void WhatsThisActioned(object sender, EventArgs e)
    {
      if (AppData.Pages.FirstOrDefault(p => p.Id == "86") is Page page)
      {
        var controller = new PageDetailController(page, true);
        var nav = new NavigationController(controller);
        PresentController(nav);
      }
    }

    public override void OnAfterViewLoadedShared()
    {
      base.OnAfterViewLoadedShared();

      // Handlers are added here and removed in OnViewUnloadedShared, so reloading the view does
      // not stack duplicate subscriptions.
      doneButton.Actioned += DoneButtonOnActioned;
      levelButton.Actioned += LevelButtonOnActioned;

      Reload();
    }

    public override void OnViewUnloadedShared()
    {
      base.OnViewUnloadedShared();

      doneButton.Actioned -= DoneButtonOnActioned;
      levelButton.Actioned -= LevelButtonOnActioned;
    }

    public override void OnViewAppearedShared(bool animated)
    {
      base.OnViewAppearedShared(animated);
      
      // The index is 1-based, so the third quest's level 2 logs "Q3L2: Completion - Sidekick
      // reveal". A quest missing from the list gives Q0.
      var questIndex = AppData.Quests.ToList().IndexOf(quest) + 1;
      var levelNumber = level.Number;
      AnalyticsHelper.LogScreenView($"Q{questIndex}L{levelNumber}: Completion - Sidekick reveal");
    }

    void Reload()
    {
      // Reload runs once after load and again after the reveal, so every step here must be safe to
      // repeat.
      this.LoadSidekickImage();
      sidekickImageView.BackgroundColour = Colour.White;
      sidekickImageView.ThemeColour = this.quest.ThemeColour();
      // Before the reveal in reveal mode the lines are Thin. Otherwise the number of levels left
      // until the reveal is cast straight to the thickness enum.
      sidekickImageView.thickness = SidekickRevealMode && ShouldRevealSidekick ? LinesThickness.Thin : (LinesThickness)this.quest.LevelsUntilSidekickReveal();
      // The mask is hidden only after the reveal in reveal mode, so a level completion keeps the
      // sidekick masked.
      sidekickImageView.SetMaskHidden(SidekickRevealMode && !ShouldRevealSidekick);
      sidekickImageView.StartAnimating();

      // Only levels 1 to 4 have hints. Any other level number clears the hint text.
      switch (level.Number)
      {
        case 1:
          hintLabel.Text = sidekick.HintLevel1;
          break;
        case 2:
          hintLabel.Text = sidekick.HintLevel2;
          break;
        case 3:
          hintLabel.Text = sidekick.HintLevel3;
          break;
        case 4:
          hintLabel.Text = sidekick.HintLevel4;
          break;
        default:
          hintLabel.Text = null;
          break;
      }

      if (completionType == CompletionType.Level)
      {
        // An enabled partner whose expiry is after today and who has schedule text turns the level
        // button into a schedule link. LevelButtonOnActioned repeats this test, so the two must
        // stay in step.
        if (App.UserData.Partner.Enabled && DateTime.Today < App.UserData.Partner.Expires && !string.IsNullOrEmpty(App.UserData.Partner.ScheduleRtf))
        {
          levelButton.Text = "VIEW SCHEDULE";
        }
        else
        {
          // For example, finishing level 2 gives "START LEVEL 3".
          levelButton.Text = $"START LEVEL {level.Number + 1}";
        }
      }
      else if (SidekickRevealMode)
      {
        if (App.UserData.Partner.Enabled && DateTime.Today < App.UserData.Partner.Expires && !string.IsNullOrEmpty(App.UserData.Partner.ScheduleRtf))
        {
          levelButton.Text = "VIEW SCHEDULE";
        }
        else
        {
          levelButton.Text = "UNLOCK NEXT QUEST";
        }
      }

      if (StatusCompletionMode)
      {
        doneButton.Text = "TAP TO CONTINUE";
      }

      UpdateViewsVisibilityNative();

      // The half-second delay lets the screen appear before the alert opens over it.
      if (ShouldShowMiniQuestPopup)
      {
        Async.DoAfter(0.5, () =>
        {
          new Alert
          {
            Title = "You've gained access to new content!\n\n5 more skill areas AND Mini Quests",
            PrimaryButton = new Alert.Button { Label = "Got it" }
          }.Open(this);
        });
      }
    }

    void DoneButtonOnActioned(object sender, EventArgs eventArgs)
    {
      if (ShouldAskForReview)
      {
        RequestReviewIfAppropriateNative();
      }
      
      // The parent is expected to be the switcher. The cast uses as, so any other parent yields
      // null here.
      var controller = ParentController as CompletionControllerSwitcher;
      
      // A status completion moves on to a generic completion screen inside the same switcher.
      // Other types dismiss without animation.
      if (completionType == CompletionType.Status)
      {
        var newController = new GenericCompletionController(quest, level, completionType);
        controller.SwitchToViewController(newController);
      }
      else
      {
        controller.Dismiss(false);
      }
    }
    
    void RevealSidekickActioned(object sender, EventArgs eventArgs)
    {
      ExpandNative(() =>
      {
        // The flag is flipped before Reload, so visibility swaps to the revealed views and the
        // ripple loop stops on its next pass.
        ShouldRevealSidekick = false;
        this.Reload();
        SoundsManager.Instance.PlaySound("sparkly_reveal");
      });
    }

    void LevelButtonOnActioned(object sender, EventArgs eventArgs)
    {
      // An active partner schedule takes precedence. It opens the schedule and skips both the
      // review request and the dismissal.
      if (App.UserData.Partner.Enabled && DateTime.Today < App.UserData.Partner.Expires && !string.IsNullOrEmpty(App.UserData.Partner.ScheduleRtf))
      {
        ViewScheduleOnActioned();
        return;
      }
      
      if (ShouldAskForReview)
      {
        RequestReviewIfAppropriateNative();
      }
      
      (ParentController as CompletionControllerSwitcher).Dismiss(true);

      // After the animated dismissal, a level completion moves to the next level of the same
      // quest.
      if (completionType == CompletionType.Level)
      {
        // For example, after level 3 this looks for level 4. If the quest has none, nothing is
        // scheduled.
        var nextLevelNumber = this.level.Number + 1;
        var nextLevel = this.quest.Levels.FirstOrDefault(l => l.Number == nextLevelNumber);

        if (nextLevel != null)
        {
          // The one-second delay lets the dismissal finish before the next level is selected.
          Async.DoAfter(1, () => { FlowManager.Shared.LevelSelected(nextLevel); });
        }
      }
      else if (completionType == CompletionType.Quest)
      {
        // Tab index 1 is opened only if AppData holds some quest other than this one.
        if (AppData.Quests.Where(q => q != quest).FirstOrDefault() != null)
        {
          Async.DoAfter(1, () => { FlowManager.Shared.SwitchToTabBarChildController(1); });
        }
      }
    }

    void ViewScheduleOnActioned()
    {
      var controller = new ScheduleController();
      // Choosing a quest from the schedule dismisses this screen, then opens tab 2 for a mini
      // quest or tab 1 otherwise.
      controller.GoToQuestActioned += (_, isMiniQuest) =>
      {
        (ParentController as CompletionControllerSwitcher).Dismiss(true);
        
        Async.DoAfter(1, () => { FlowManager.Shared.SwitchToTabBarChildController(isMiniQuest ? 2 : 1); });
      };

      var nav = new NavigationController(controller);
      PresentController(nav);
    }
  }
}
