/*
 * Builds a step screen with a progress header, one text input with selectable suggestions for each
 * reflection of the step's first module, and Next and Back buttons. OnViewLoadedShared calls
 * SetupViews, which creates every view and fills each input from the user's saved reflections.
 * AddSubviews and ConfigureConstraintsNative dereference the views SetupViews creates, so they
 * must run after it. Next turns each input into a UserReflection, submits them all, and on success
 * marks the step complete, returns to the root controller and passes the list to FlowManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Views;
using Android.Widget;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using AndroidX.ConstraintLayout.Widget;

namespace Pelnetix.Controllers
{
    public class SelfAwarenessReflectionsController : SkillsQuestStepBaseController
    {
        ConstraintLayout layout;
        LinearLayout suggestiveViewsContainer;
        ILabel missionTitle;

        /// <summary>
        /// Filled in SetupViews in the same order as the first module's Reflections, and
        /// NextActioned relies on that order to pair each view with its reflection Id by index.
        /// </summary>
        List<SuggestiveTextInputView> suggestiveViews = new List<SuggestiveTextInputView>();
        /// <summary>
        /// Sets totalSteps to 3 when true and 2 when false, and picks which step the progress bar
        /// shows.
        /// </summary>
        bool existingResultsMode;
        List<string> strengthsIds;
        CancellationTokenSource cancellationTokenSource;

        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();
        }

        ILabel progressBarTitle;
        Pelnetix.Views.ProgressBar progressBar;
        BigButton nextButton, backButton;

        void SetupViewsNative()
        {
            missionTitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliExtraBold(20);
                view.MaximumLines = 0;
                view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone1;
                view.Text = step.Modules[0]?.Intro;
            });
        }

        public override void AddSubviews()
        {
            base.AddSubviews();
            layout = new AndroidX.ConstraintLayout.Widget.ConstraintLayout(this.Activity);
            layout.Id = View.GenerateViewId();
            suggestiveViewsContainer = new LinearLayout(this.Activity);
            suggestiveViewsContainer.Orientation = Orientation.Vertical;

            // Each input is stacked vertically at full width (-1 is match parent) and content
            // height (-2 is wrap content), with Constants.Padding above it.
            foreach (var mission in suggestiveViews)
            {
                suggestiveViewsContainer.AddView(mission, -1, -2, config =>
                {
                    config.TopMargin = Constants.Padding;
                });
            }

            Extensions.AddViews(layout, progressBarTitle.AsNative(), progressBar, suggestiveViewsContainer, backButton, nextButton);

            // The layout fills the scroll view's width and takes only the height its content
            // needs, so the scroll view can scroll once the stack is taller than the screen.
            scrollView.AddView(layout, -1, -2);
        }

        public override void ConfigureConstraintsNative()
        {
            base.ConfigureConstraintsNative();

            AndroidX.ConstraintLayout.Widget.ConstraintSet constraints = new AndroidX.ConstraintLayout.Widget.ConstraintSet();
            var layout = this.layout;

            // Views are chained top to bottom: title, progress bar, inputs, Next, Back, each inset
            // by Constants.Padding on the left and right.
            constraints.Connect(progressBarTitle.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.Padding);
            constraints.Connect(progressBarTitle.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraints.Connect(progressBarTitle.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
            constraints.ConstrainHeight(progressBarTitle.AsNative().Id, ConstraintSet.LayoutParams.WrapContent);

            constraints.Connect(progressBar.AsNative().Id, (int)ConstraintSet.Top, progressBarTitle.AsNative().Id, (int)ConstraintSet.Bottom, 5.dp());
            constraints.Connect(progressBar.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraints.Connect(progressBar.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
            constraints.ConstrainHeight(progressBar.AsNative().Id, 6.dp());

            constraints.Connect(missionTitle.AsNative().Id, (int)ConstraintSet.Top, progressBar.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(missionTitle.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraints.Connect(missionTitle.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
            constraints.ConstrainHeight(missionTitle.AsNative().Id, ConstraintSet.LayoutParams.WrapContent);

            constraints.Connect(suggestiveViewsContainer.Id, (int)ConstraintSet.Top, progressBar.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            constraints.Connect(suggestiveViewsContainer.Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left);
            constraints.Connect(suggestiveViewsContainer.Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right);
            constraints.ConstrainHeight(suggestiveViewsContainer.Id, ConstraintSet.LayoutParams.WrapContent);

            constraints.Connect(nextButton.AsNative().Id, (int)ConstraintSet.Top, suggestiveViewsContainer.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.Connect(nextButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraints.Connect(nextButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
            constraints.ConstrainHeight(nextButton.AsNative().Id, 58.dp());

            constraints.Connect(backButton.AsNative().Id, (int)ConstraintSet.Top, nextButton.AsNative().Id, (int)ConstraintSet.Bottom, 10.dp());
            constraints.Connect(backButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraints.Connect(backButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
            // Tying Back's bottom to the layout's bottom closes the chain, so the wrap-content
            // layout gets its height from the whole stack plus the bottom padding.
            constraints.Connect(backButton.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraints.ConstrainHeight(backButton.AsNative().Id, 58.dp());

            // None of the connections above take effect until they are applied to the layout.
            constraints.ApplyTo(this.layout);
        }

        protected override void OnKeyboardVisibilityChanged(bool isVisible)
        {
            base.OnKeyboardVisibilityChanged(isVisible);
            var layout = this.layout;
            // While the keyboard is visible, 200dp of bottom padding lets the scroll view move the
            // lower inputs and buttons above it; the padding returns to 0 when the keyboard hides.
            layout.SetPadding(0, 0, 0, isVisible ? 200.dp() : 0);
            // A padding change alone does not re-measure the layout, so a new layout pass is
            // requested.
            layout.RequestLayout();
        }

        void ScrollToTopNative()
        {
            scrollView.SmoothScrollTo(0, 0);
        }

        public override StepType StepType
        {
            get
            {
                // FlowManager receives this value when NextActioned reports the step as
                // CompleteExpanded.
                return Controllers.StepType.Mission;
            }
        }

        private int totalSteps
        {
            get
            {
                // For example, existingResultsMode true gives 3 and false gives 2, the denominator
                // UpdateProgressBar uses.
                return (!existingResultsMode) ? 2 : 3;
            }
        }

        public SelfAwarenessReflectionsController(List<string> strengthsIds, bool existingResultsMode, Step step, Colour colour) : base(step, colour)
        {
            this.strengthsIds = strengthsIds;
            this.existingResultsMode = existingResultsMode;
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            SetupViews();
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            AnalyticsHelper.LogScreenView("SA - reflection");
        }

        private void SetupViews()
        {
            SetupViewsNative();

            // Its text is set later by UpdateProgressBar, so it must exist before the call at the
            // end of this method.
            progressBarTitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliSemiBold(12);
                view.MaximumLines = 1;
                view.HorizontalGravity = WelbeBex.Xplat.UI.HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone2;
            });

            progressBar = this.CreateView<Pelnetix.Views.ProgressBar>(pb =>
            {
                pb.BackgroundColour = BrandColour.Sky5;
                pb.BarBackgroundColour = BrandColour.Electric;
            });

            // One input is created for each reflection of the module, in that module's order.
            foreach (var reflection in step.Modules.FirstOrDefault()?.Reflections)
            {
                var mission = this.CreateView<SuggestiveTextInputView>(view =>
                {
                    view.Title = reflection.Title;
                    view.DescriptionPlaceHolder = reflection.Placeholder;

                    // A saved reflection is matched by comparing its ParentId with the
                    // reflection's Id as a string, and the first match wins.
                    var userReflection = App.UserData.UserReflections.FirstOrDefault(r => r.ParentId == reflection.Id.ToString());
                    if (userReflection != null)
                    {
                        view.Content = userReflection.Content;
                        // Each suggestion maps to whether it is among the saved tags, so
                        // suggestions "a" and "b" with saved tags ["b"] give {a: false, b: true}.
                        // ToDictionary throws if the same suggestion text appears twice.
                        view.Suggestions = reflection.Suggestions.ToDictionary(s => s, s => userReflection.Tags.Contains(s));
                    }
                    else
                    {
                        // With nothing saved, every suggestion starts unselected and the content
                        // is left unset.
                        view.Suggestions = reflection.Suggestions.ToDictionary(s => s, s => false);
                    }

                    // The key combines the step ID and reflection Id, so step 7 with reflection 3
                    // gives "Self-Awareness-7-3", and every input on the screen gets its own key.
                    view.PersistanceKey = $"Self-Awareness-{step.ID}-{reflection.Id}";
                });
                suggestiveViews.Add(mission);
            }

            nextButton = this.CreateView<BigButton>(view =>
            {
                view.Text = "NEXT";
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += NextActioned;
            });

            backButton = this.CreateView<BigButton>(view =>
            {
                view.Text = "Back";
                view.Style = ButtonStyle.FilledWhite;
                view.Actioned += BackActioned;
            });

            // The current step equals totalSteps in both modes, so the bar is always full: 2/2 or
            // 3/3 gives 1.0, shown as "STEP 3 OUT OF 3" when existingResultsMode is true.
            UpdateProgressBar(existingResultsMode ? 3 : 2);
        }

        void BackActioned(object sender, EventArgs e)
        {
            this.NavigationController?.PopController(true);
        }

        private async void NextActioned(object sender, System.EventArgs e)
        {
            // The button stays disabled while the submission is awaited, so repeated taps cannot
            // send the reflections twice.
            nextButton.Enabled = false;
            cancellationTokenSource = new CancellationTokenSource();
            List<UserReflection> listOfReflections = new List<UserReflection>();

            // The index pairs each view with the reflection at the same position in
            // step.Modules[0].Reflections, the same module SetupViews reads with FirstOrDefault.
            var reflectionIndex = 0;
            foreach (var item in suggestiveViews)
            {
                // Each reflection has no group, its parent is the source reflection's Id, and its
                // tags are the suggestions the user currently has selected.
                var reflection = new UserReflection(Log,
                                                    groupId: null,
                                                    parentId: step.Modules[0].Reflections[reflectionIndex].Id.ToString(),
                                                    title: item.Title,
                                                    content: item.Content,
                                                    tags: item.SelectedSuggestions.ToArray());
                listOfReflections.Add(reflection);
                reflectionIndex++;
            }

            // All reflections go in one call, marked as not being an action.
            var result = await AppData.SumbitReflections(isAction: false, userReflections: listOfReflections.ToArray(), cancellationToken: cancellationTokenSource.Token);

            // On error the method re-enables the button and shows a message, leaving the user on
            // this screen to retry.
            if (result.Error != null)
            {
                nextButton.Enabled = true;
                ShowError("Could not save reflections, please try again");
                return;
            }

            // On success the button is not re-enabled, because the step is marked complete and the
            // navigation stack is popped back to its first controller.
            FlowManager.Shared.ExpandableStateChanged(this.StepType, ExpandableStepState.CompleteExpanded);
            this.NavigationController?.PopToController(this.NavigationController?.Controllers[0], true);
            // FlowManager receives the same list that was submitted, after the pop has been
            // requested.
            FlowManager.Shared.ReflectionsAdded(listOfReflections);
        }

        void UpdateProgressBar(int toStep)
        {
            // Both values are cast to float so the division is fractional, for example 2 / 3 gives
            // about 0.67 instead of integer 0.
            progressBar.Progress = (float)toStep / (float)totalSteps;
            progressBarTitle.Text = $"STEP {toStep} OUT OF {totalSteps}";
        }
    }
}
