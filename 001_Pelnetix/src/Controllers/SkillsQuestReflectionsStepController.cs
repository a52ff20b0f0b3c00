/*
 * Shared half of the reflection step controller. SetupViews builds one text input per module of
 * the step, prefilled from any saved user reflection for that module. FinishActioned turns the
 * inputs back into reflections, submits them, and on success records completion, pops back and
 * clears the inputs' persisted drafts. LinkActioned opens an explanatory page modally.
 */
namespace Pelnetix.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using AndroidX.ConstraintLayout.Widget;


    using WelbeBex.Xplat;
    using WelbeBex.Xplat.UI;

    using Pelnetix.Views;
    using Microsoft.Extensions.Logging;
    using System.Threading;


    public partial class SkillsQuestReflectionsStepController : SkillsQuestStepBaseController
    {


        /// <summary>
        /// Indexes match step.Modules one to one, because SetupViews adds one view per module in
        /// order. FinishActioned relies on this to pair each input with its module ID.
        /// </summary>
        private List<SuggestiveTextInputView> suggestiveViews = new List<SuggestiveTextInputView>();

        private Models.Quest quest;

        private Models.Level level;
        private ITextButton linkButton;
        private BigButton finishButton;
        public override StepType StepType => StepType.Reflection;

        public SkillsQuestReflectionsStepController(Models.Quest quest, Models.Level level, Models.Step step, Colour colour) :
         base(step, colour)
        {
            this.Title = level.Title;
            this.quest = quest;
            this.level = level;
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            this.SetupViews();
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);

           
                AnalyticsHelper.LogScreenView("Reflection - " + this.Title);

        }

        private void SetupViews()
        {

            this.SetupViewsNative();

            this.linkButton = this.CreateView<ITextButton>(label =>
            {
                label.Font = BrandFont.MuliRegular(16);
                label.TextColour = BrandColour.Orange1;
                label.Actioned += this.LinkActioned;
                label.BorderColour = Colour.Transparent;
                label.BackgroundColour = Colour.Transparent;
                label.HighlightedBackgroundColour = Colour.Transparent;
                label.HighlightedTextColour = BrandColour.Orange1.WithAlpha(0.5);
                label.SetUnderlinedAttributedButtonText("Why self-reflection is important", BrandColour.Orange1, BrandColour.Orange1.WithAlpha(0.5));
            });

            // A saved reflection is matched by ParentId to the module ID. Suggestions map each
            // suggestion text to whether it was tagged. Duplicate suggestion texts would make
            // ToDictionary throw.
            foreach (var module in this.step.Modules)
            {
                var suggestionView = this.CreateView<SuggestiveTextInputView>(view =>
                {

                    view.Title = module.QuestionTitle;
                    view.DescriptionPlaceHolder = module.Placeholder;

                    var userReflection = App.UserData.UserReflections.FirstOrDefault(r => r.ParentId == module.ID);
                    if(userReflection is not null)
                    {
                        view.Content = userReflection.Content;
                        view.Suggestions = module.Suggestions.ToDictionary(s => s, s => userReflection.Tags.Contains(s));
                    } else
                    {
                        view.Suggestions = module.Suggestions.ToDictionary(s => s, s => false);
                    }

                    // Example: quest 4, level 2 and module 7 give the key "4-2-7", so drafts are
                    // kept per module within a level.
                    view.PersistanceKey = $"{ quest.ID }-{level.ID}-{module.ID}";
                });

                this.suggestiveViews.Add(suggestionView);
            }

            this.finishButton = this.CreateView<BigButton>(view =>
            {
                view.Text = "Finish";
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += this.FinishActioned;
            });
            
           
        }

        /// <summary>
        /// The button is disabled first so repeated taps cannot submit twice. It is enabled again
        /// only when submission fails.
        /// </summary>
        private async void FinishActioned(object sender, EventArgs e)
        {
            this.finishButton.Enabled = false;
            this.cancellationTokenSource = new CancellationTokenSource();

            var listOfReflections = new List<Models.UserReflection>();
            for(var i = 0; i < this.suggestiveViews.Count; i++)
            {
                var currentView = this.suggestiveViews[i];

                var questId = this.step.ID;
                var userReflection = new Models.UserReflection(
                    this.Log,
                    questId,
                    this.step.Modules[i].ID,
                    currentView.Title, 
                    currentView.Content,
                    currentView.SelectedSuggestions?.ToArray()
                    );

                listOfReflections.Add(userReflection);
            }

            // On an error the method stops here. Nothing is tracked, the step state is unchanged,
            // and the drafts are kept.
            var response = await AppData.SumbitReflections(false, listOfReflections.ToArray(), this.cancellationTokenSource.Token);
            if (response.Error is not null)
            {
                this.finishButton.Enabled = true;
                this.ShowError("Could not save reflection, please try again");
                return;
            }

            Mixpanel.Instance.Track("Quest Level Reflection Step Completed", new 
            {
                OS = App.Instance.OperatingSystemName,
                User = Mixpanel.Instance.DistinctId,
                QuestId = this.quest.ID,
                QuestTitle = this.quest.Title,
                LevelId = this.level.ID,
                LevelTitle = this.level.Title,
                ReflectionStepId = this.step.ID,
            });

            // Marks the reflection step as complete before leaving the screen.
            FlowManager.Shared.ExpandableStateChanged(this.StepType, ExpandableStepState.CompleteExpanded);
            
            // Pops back to the first controller on the stack, or to the root if there is none.
            if (this.NavigationController?.Controllers[0] != null)
            {
                this.NavigationController?.PopToController(this.NavigationController.Controllers[0], animated: true);
            } else
            {
                this.NavigationController?.PopToRootController(true);
            }

            FlowManager.Shared.ReflectionsAdded(listOfReflections);

            // Remove the persistance so that the inputs are empty upon re-entering the reflection step
            foreach(var view in this.suggestiveViews)
            {
                view.RemovePersistance();
            }
        }

        private void LinkActioned(object sender, EventArgs e)
        {
            // Nothing happens if no page with this id is loaded. When one is found, it is shown
            // modally in its own navigation controller.
            var page = AppData.Pages.FirstOrDefault(p => p.Id == "89");
            if (page != null)
            {
                var pageDetailController = new PageDetailController(page, presented: true);
                var navigationController = new NavigationController(pageDetailController);
                this.NavigationController.PresentController(navigationController);
            }
        }
    }
}
