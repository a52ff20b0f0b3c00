/*
 * Shared half of the learning step controller. It tracks which module of the step is the current
 * article and how to move between them. The constructor seeds the HTML, title and current article
 * from one module. Button handlers move to the neighbouring module through ReloadToModule, which
 * swaps that state and then rebuilds and reloads the page via the platform half. isFirstArticle
 * and isLastArticle drive which buttons UpdateButtonsUINative shows.
 */
namespace Pelnetix.Controllers
{
    using System.Collections.Generic;
    using System.Linq;

    using WelbeBex.Xplat;
    using WelbeBex.Xplat.UI;
    using Pelnetix.Views;

    using Microsoft.Extensions.Logging;

    public partial class SkillsQuestLearningStepController : SkillsQuestStepBaseController
    {
        public override StepType StepType => StepType.Learning;

        /// <summary>
        /// Rebuilt from step.Modules on every access, so article order is always the step's current
        /// module order.
        /// </summary>
        private List<Models.Module> articles => this.step.Modules.ToList(); 
        private bool isFirstArticle => articles.IndexOf(this.currentArticle) == 0;
        /// <summary>
        /// If currentArticle is not in the list, IndexOf gives -1, so this is true only when the
        /// list is empty.
        /// </summary>
        private bool isLastArticle => articles.IndexOf(this.currentArticle) == articles.Count() - 1;

        public SkillsQuestLearningStepController(Models.Step step, Colour colour, Models.Module module) :
            base(step, colour)
        {
            this.contentHTML = module.ContentHTML;
            this.Title = module.QuestionTitle;

            this.currentArticle = module;
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();

            this.dataLoadSpinner = this.CreateView<ISpinner>(view =>
            {
                view.Colour = BrandColour.GreyBorder;
            });

            this.nextButton = this.CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Text = Strings.OnboardingNextButtonTitle;
                view.Text = "NEXT ARTICLE";
            });

            this.previousButton = this.CreateView<BigButton>(view =>
            {
                view.Style = ButtonStyle.FilledWhite;
                view.Text = "PREVIOUS ARTICLE";
                view.Actioned += this.PreviousActioned;
            });

            this.buttonsContainer = this.CreateView<IContainerView>(view =>
            {
                view.BackgroundColour = Colour.White;
            });
        }

        public override void OnViewAppearedShared(bool animated)
        {
            base.OnViewAppearedShared(animated);
            
            this.SetupHTMLString();
            AnalyticsHelper.LogScreenView("Learning - Module ID: " + currentArticle.ID);

            this.UpdateButtonsUINative();
        }

        /// <summary>
        /// Example: with 3 articles and the current one at index 1, 3 &gt; 2 holds and index 2
        /// loads. At the last index nothing happens.
        /// </summary>
        private void NextActioned(object sender, System.EventArgs e)
        {

            var currentArticleIndex = articles.IndexOf(currentArticle);
            if(articles.Count() > currentArticleIndex + 1)
            {
                this.ReloadToModule(articles[currentArticleIndex + 1]);
            }
        }

        private void PreviousActioned(object sender, System.EventArgs e)
        {

            var currentArticleIndex = articles.IndexOf(currentArticle);
            if(currentArticleIndex > 0)
            {
                this.ReloadToModule(articles[currentArticleIndex - 1]);
            }
        }

        private void CloseActioned(object sender, System.EventArgs e)
        {
            this.NavigationController.PopController(animated: true);
        }

        /// <summary>
        /// State is swapped first so that UpdateButtonsUINative sees the new position. The page is
        /// hidden and the spinner restarted before the HTML is rebuilt and reloaded 0.3 s later.
        /// LoadHTMLContent adds its own 0.5 s delay on top of that.
        /// </summary>
        private void ReloadToModule(Models.Module module)
        {

            this.contentHTML = module.ContentHTML;
            this.Title = module.QuestionTitle;

            this.currentArticle = module;

            this.dataLoadSpinner.Start();
            this.webView.Alpha = 0;
            this.UpdateButtonsUINative();
            ScrollToTopNative();

            Async.DoAfter(0.3, delegate
            {
               
            this.SetupHTMLString();

                this.LoadHTMLContent();
            });
        }

        /// <summary>
        /// Every {{html}} placeholder in the template is replaced with the current article body,
        /// and every {{objectType}} placeholder with content-html. A null body just removes the
        /// placeholder.
        /// </summary>
        private void SetupHTMLString()
        {
            this.preparedHTML = AppData.HTMLTemplate;
            this.preparedHTML = this.preparedHTML.Replace("{{html}}", this.contentHTML);
            
            this.preparedHTML = this.preparedHTML.Replace("{{objectType}}", "content-html");
        }
    }
}    
