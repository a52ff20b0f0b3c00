/*
 * Runs the first of three steps of a strengths-selection screen. It builds a progress header, a
 * title, a grid of every strength sorted by title, and save and redo buttons, all stacked in a
 * ConstraintLayout inside the base scrollView. SetupViews creates the views from
 * OnViewLoadedShared, and AddSubviews and ConfigureConstraintsNative read those same fields, so
 * they rely on it having run first. The binder's SelectionChanged events switch the buttons on and
 * off and change the title text. Saving compares the binder's ordered IDs with the user's stored
 * strengths, submits them only when they differ, and then pushes a review controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Views.ViewGroup;
using LinearLayout = Android.Widget.LinearLayout;
using ProgressBar = Pelnetix.Views.ProgressBar;

namespace Pelnetix.Controllers;

public class SelfAwarenessStrengthsController : SkillsQuestStepBaseController
{
    /// <summary>
    /// Root container for all six subviews; the constraints below are attached to its generated Id.
    /// </summary>
    private ConstraintLayout layout;

    /// <summary>
    /// A new source is created for each submission in SaveActioned.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;
    
    private ILabel progressBarTitle;
    private ProgressBar progressBar;
    private ILabel titleLabel;
    private ICollectionView strengthsCollectionView;
    private ICollectionViewLayout strengthsCollectionLayout;
    private StrengthsBinder strengthsBinder;
    private BigButton saveButton;
    private BigButton redoButton;
    
    /// <summary>
    /// Divides the current step in UpdateProgressBar: step 1 of 3 gives a progress of about 0.333.
    /// </summary>
    private int totalSteps = 3;

    public override void OnViewLoadedNative()
    {
        base.OnViewLoadedNative();
    }

    public override void AddSubviews()
    {
        base.AddSubviews();

        layout = new ConstraintLayout(Activity);
        // ConstraintSet connects views by Id, so the layout needs its own unique Id before any
        // constraint can reference it.
        layout.Id = Android.Views.View.GenerateViewId();

        Android.Views.View[] subviews =
        {
            progressBarTitle.AsNative(),
            progressBar,
            titleLabel.AsNative(),
            strengthsCollectionView.AsNative(),
            redoButton,
            saveButton
        };

        layout.AddViews(subviews);
        // -1 and -2 are the Android MatchParent and WrapContent values, so the layout fills the
        // scroll view's width and grows in height with its content.
        scrollView.AddView(layout, -1, -2);
    }

    public override void ConfigureConstraintsNative()
    {
        base.ConfigureConstraintsNative();

        // Builds one vertical chain: header title, progress bar, title label, grid, save, redo.
        ConstraintSet set = new ConstraintSet();
        ConstraintLayout view = layout;

        set.Connect(progressBarTitle.AsNative().Id, ConstraintSet.Top, layout.Id, ConstraintSet.Top,
            Constants.Padding);
        set.Connect(progressBarTitle.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left,
            Constants.Padding);
        set.Connect(progressBarTitle.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right,
            Constants.Padding);
        set.ConstrainHeight(progressBarTitle.AsNative().Id, ConstraintSet.WrapContent);

        set.Connect(progressBar.Id, ConstraintSet.Top, progressBarTitle.AsNative().Id, ConstraintSet.Bottom,
            5.dp());
        set.Connect(progressBar.Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
        set.Connect(progressBar.Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
        set.ConstrainHeight(progressBar.Id, 6.dp());

        set.Connect(titleLabel.AsNative().Id, ConstraintSet.Top, progressBar.Id, ConstraintSet.Bottom,
            Constants.Padding);
        set.Connect(titleLabel.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
        set.Connect(titleLabel.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
        set.ConstrainHeight(titleLabel.AsNative().Id, ConstraintSet.WrapContent);

        set.Connect(strengthsCollectionView.AsNative().Id, ConstraintSet.Top, titleLabel.AsNative().Id,
            ConstraintSet.Bottom,
            Constants.Padding);
        // Unlike the other views, the grid has no side padding, so it spans the full width of the
        // layout.
        set.Connect(strengthsCollectionView.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left);
        set.Connect(strengthsCollectionView.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right);
        set.ConstrainHeight(strengthsCollectionView.AsNative().Id, ConstraintSet.WrapContent);

        set.Connect(saveButton.AsNative().Id, ConstraintSet.Top, strengthsCollectionView.AsNative().Id,
            ConstraintSet.Bottom,
            Constants.Padding);
        set.Connect(saveButton.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left,
            Constants.Padding);
        set.Connect(saveButton.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right,
            Constants.Padding);
        set.ConstrainHeight(saveButton.AsNative().Id, 58.dp());

        set.Connect(redoButton.AsNative().Id, ConstraintSet.Top, saveButton.AsNative().Id, ConstraintSet.Bottom,
            10.dp());
        set.Connect(redoButton.AsNative().Id, ConstraintSet.Left, layout.Id, ConstraintSet.Left, Constants.Padding);
        set.Connect(redoButton.AsNative().Id, ConstraintSet.Right, layout.Id, ConstraintSet.Right, Constants.Padding);
        // Only the redo button is pinned to the layout's bottom, so the wrap-content layout ends
        // just below it plus padding.
        set.Connect(redoButton.AsNative().Id, ConstraintSet.Bottom, layout.Id, ConstraintSet.Bottom,
            Constants.Padding);
        set.ConstrainHeight(redoButton.AsNative().Id, 58.dp());

        // Applies the whole chain to the layout in a single call, after every connection has been
        // declared.
        set.ApplyTo(view);
    }
    
    private void ScrollToTopNative()
    {
        // Used after a redo so the user sees the header and the first rows again.
        scrollView.SmoothScrollTo(0, 0);
    }

    public override StepType StepType
    {
        get { return StepType.Mission; }
    }

    public SelfAwarenessStrengthsController(Step step, Colour colour) : base(step, colour) { }

    public override void OnViewLoadedShared()
    {
        base.OnViewLoadedShared();
        SetupViews();
    }

    public override void OnViewAppearedShared(bool animated)
    {
        base.OnViewAppearedShared(animated);
        
        AnalyticsHelper.LogScreenView("SA - strengths review");
    }
    
    private void SetupViews()
    {
        progressBarTitle = this.CreateView<ILabel>(view =>
        {
            view.Font = BrandFont.MuliSemiBold(12);
            view.MaximumLines = 1;
            view.HorizontalGravity = HorizontalGravity.Left;
            view.TextColour = BrandColour.Stone2;
        });
        
        progressBar = this.CreateView<ProgressBar>(pb =>
        {
            pb.BackgroundColour = BrandColour.Sky5;
            pb.BarBackgroundColour = BrandColour.Electric;
        });
        
        titleLabel = this.CreateView<ILabel>(view =>
        {
            view.Font = BrandFont.MuliRegular(21);
            view.MaximumLines = 0;
            view.HorizontalGravity = HorizontalGravity.Centre;
            view.TextColour = BrandColour.Stone1;
            view.Text = Strings.SASelectStrengths;
        });
        
        strengthsCollectionLayout = new GridLayout(null, 3);
        strengthsCollectionView = this.CreateView<XCollectionView>(cv =>
        {
            cv.BackgroundColour = Colour.Transparent;
            cv.Layout = strengthsCollectionLayout;
            // Together with the WrapContent height constraint, this makes the grid's height follow
            // its items, so the outer scrollView does the scrolling.
            cv.WrapContent = true;
        });

        // The binder gets the full catalogue sorted by title plus a list copy of the user's
        // current strengths.
        strengthsBinder = new StrengthsBinder(AppData.Strengths.OrderBy(s => s.Title).ToList(), App.UserData.Strengths.ToList());
        strengthsBinder.RowActioned += (sender, e) =>
        {
            // Reloads only the tapped position rather than the whole grid.
            strengthsCollectionView.ReloadItemAtPosition((e as CollectionViewItemEventArgs).Position, true, false);
        };
        
        strengthsBinder.SelectionChanged += StrengthsBinder_SelectionChanged;
        strengthsCollectionView.Adapter = new XCollectionViewAdapter(strengthsBinder);
        
        saveButton = this.CreateView<BigButton>(view =>
        {
            view.Text = "SAVE";
            view.Style = ButtonStyle.FilledOrangeWithShadow;
            view.Actioned += SaveActioned;
            // Save starts enabled only when the user already has at least 24 stored strengths;
            // with 23 it starts disabled.
            view.Enabled = App.UserData.Strengths.Count() >= 24;
        });
        
        redoButton = this.CreateView<BigButton>(view =>
        {
            view.Text = "REDO STRENGTHS";
            view.Style = ButtonStyle.FilledWhite;
            view.Actioned += RedoStrengthsActioned;
            // Redo starts enabled if any strength is stored.
            view.Enabled = App.UserData.Strengths.Any();
        });
        
        UpdateProgressBar(1);
    }

    private void UpdateProgressBar(int toStep)
    {
        // The float cast avoids integer division: 1 / 3 as ints would be 0 and show an empty bar.
        progressBar.Progress = toStep / (float) totalSteps;
        progressBarTitle.Text = $"STEP {toStep} OUT OF {totalSteps}";
    }

    /// <summary>
    /// The checks are independent, so several can apply at once. For example, DeselectionNumber 5
    /// with 23 selections disables save, shows "Reselect your number 5 strength" and enables redo.
    /// Fewer than 24 selections with no deselection only resets the title and leaves save as it
    /// was. 24 selections with no deselection enables both buttons.
    /// </summary>
    private void StrengthsBinder_SelectionChanged(object sender, StrengthSelectionEventArgs e)
    {
        if (e.DeselectionNumber != null)
        {
            saveButton.Enabled = false;
            titleLabel.Text = $"Reselect your number {e.DeselectionNumber} strength";
        }

        if (e.SelectionsCount == 24 && e.DeselectionNumber == null)
        {
            redoButton.Enabled = true;
            saveButton.Enabled = true;
            titleLabel.Text = Strings.SASelectStrengths;
        }

        if (e.SelectionsCount < 24 && e.DeselectionNumber == null)
        {
            titleLabel.Text = Strings.SASelectStrengths;
        }

        if (e.SelectionsCount > 0)
        {
            redoButton.Enabled = true;
        }
    }

    private void RedoStrengthsActioned(object sender, EventArgs e)
    {
        // Both buttons are disabled until SelectionChanged reports new selections.
        saveButton.Enabled = false;
        redoButton.Enabled = false;
        titleLabel.Text = Strings.SASelectStrengths;
        strengthsBinder.ResetSelections();
        // A full reload is needed here because every cell's selection state has changed, not just
        // one position.
        strengthsCollectionView.Reload();
        
        ScrollToTopNative();
    }
    
    /// <summary>
    /// async void because this is an event handler, so exceptions from the awaits are not returned
    /// to any caller.
    /// </summary>
    private async void SaveActioned(object sender, EventArgs e)
    {
        var strengthIds = new List<string>(); 
    
        strengthIds.AddRange(strengthsBinder.OrderedStrengths.Select(s => s.ID).ToList());
        
        var currentUserSelection = App.UserData.Strengths.Select(s => s.ID).ToList(); 

        // SequenceEqual is order-sensitive, so the same 24 IDs in a different ranking count as
        // changed and are submitted. An identical sequence skips the network call entirely.
        if (strengthIds.SequenceEqual(currentUserSelection))
        {
            SelfAwarenessStrengthsReviewController selfAwarenessStrengthsController = new SelfAwarenessStrengthsReviewController(strengthIds, true, step, themeColour);
            NavigationController.PushController(selfAwarenessStrengthsController, true);
        }
        else
        {
            // The progress alert stays up during the submit. On error it is replaced by an error
            // message and the handler returns, leaving the user on this screen to try again.
            ShowProgress("Saving your strengths...");
            cancellationTokenSource = new CancellationTokenSource();
            var result = await AppData.SubmitStrengths(strengthIds.ToArray(), cancellationTokenSource.Token);
            
            if (result.Error != null)
            {
                ShowError("Could not save strengths, please try again");
                return;
            }
            
            // Awaited before the alert is hidden and the flow is notified, so that work starts
            // only after the user data update completes.
            await App.Instance.UpdateUserData();
            
            
            this.HideAlert();
            FlowManager.Shared.StepStateChanged(null);
        
            // Both branches push the same review controller with the submitted ID list.
            SelfAwarenessStrengthsReviewController selfAwarenessStrengthsController = new SelfAwarenessStrengthsReviewController(strengthIds, true, step, themeColour);
            NavigationController.PushController(selfAwarenessStrengthsController, true);
        }
    }

}
