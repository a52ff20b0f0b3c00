/*
 * Shows a list of questions one at a time in an Android ConstraintLayout, with a progress bar, a
 * "Question n out of m" label and a collection view whose rows come from
 * OnboardingQuestionsBinder. In normal mode, tapping an answer row raises QuestionAnswered and
 * moves to the question named by that answer's NextQuestionID, or to the next index. When no
 * question follows, it raises QuestionsCompleted. The IDs of questions the user leaves are pushed
 * onto a history list, so the previous button can step back. In answers-only mode it instead
 * reviews answered questions with next and previous buttons, showing whether each recorded answer
 * was correct and its explanation. The currentQuestion setter redraws the screen, and the binder's
 * own currentQuestion is assigned right after it to keep both in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid; 

using ConstraintLayout = AndroidX.ConstraintLayout.Widget.ConstraintLayout;

namespace Pelnetix.Views
{
    /// <summary>
    /// Builds every view in code and keeps the view index and the binder index equal by hand after
    /// each move.
    /// </summary>
    public class QuestionsView : XContainerView
    {

        /// <summary>
        /// Holds the list passed to the constructor until Initialise hands it to the binder; after
        /// that, reads of AnsweredQuestions come from the binder, not from this field.
        /// </summary>
        private List<IQuestion> _answeredQuestions = new List<IQuestion>();
        /// <summary>
        /// Used as a stack of visited question IDs. Answering a row or pressing next pushes the
        /// current ID, and pressing previous pops the last one and returns to that question.
        /// </summary>
        private List<string> previousQuestionIds = new List<string>();

        /// <summary>
        /// The answered list and the mode are stored before Initialise because the binder is built
        /// from them there. Initialise must create every view before AddViewsNative and
        /// SetupConstraintsNative place them. Initialise already draws question 0 through the
        /// currentQuestion setter, so questions must not be empty.
        /// </summary>
        public QuestionsView(List<IQuestion> questions, List<IQuestion> answeredQuestions = default, bool answersOnlyMode = false) : base(App.Activity)
        {
            this.questions = questions;
            AnsweredQuestions = answeredQuestions;
            this.answersOnlyMode = answersOnlyMode;
            Initialise();
            AddViewsNative();
            SetupConstraintsNative();
        }

        #region Views
        ConstraintLayout layout;
        ICollectionView questionsCollectionView;
        ICollectionViewLayout questionsCollectionLayout;
        OnboardingQuestionsBinder questionsBinder;
        ProgressBar progressBar;
        ILabel questionTitle;
        BigButton nextQuestionButton;
        BigButton previousQuestionButton;
        ILabel completedQLabel;
        ILabel answerExplanation;
        ILabel answerCorrectnessLabel;
        bool answersOnlyMode;
        List<IQuestion> questions;
        #endregion

        #region Configuration
        void AddViewsNative()
        {
            layout = new ConstraintLayout(Context);
            layout.Id = Android.Views.View.GenerateViewId();
            // Normal mode adds only the previous button. The answer labels and the next button
            // join the layout only in answers-only mode, and the constraints below reference them
            // only in that branch.
            if (!answersOnlyMode)
            {
                layout.AddViews(completedQLabel.AsNative(), progressBar.AsNative(), questionTitle.AsNative(), questionsCollectionView.AsNative(), previousQuestionButton);
            }
            else { 
                layout.AddViews(completedQLabel.AsNative(), progressBar.AsNative(), questionTitle.AsNative(), questionsCollectionView.AsNative(), previousQuestionButton, nextQuestionButton, answerExplanation.AsNative(), answerCorrectnessLabel.AsNative());
            }
            AddView(layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            // This runs after Initialise, so this bottom inset of 24 replaces whatever inset the
            // first UpdateQuestionUI call set through HideButtonNative.
            questionsCollectionLayout.SectionInset = new EdgeInsets(0, 0, 0, 24);
        }

        void SetupConstraintsNative()
        {
            // A fresh ConstraintSet, not cloned from the layout, so only the connections made here
            // apply. Views stack top to bottom: progress label, bar, title, list, then the mode's
            // controls.
            var constraintSet = new ConstraintSet();
            // Completed question number
            constraintSet.Connect(completedQLabel.AsNative().Id, (int)ConstraintSet.Top, layout.Id, (int)ConstraintSet.Top, Constants.Padding);
            constraintSet.Connect(completedQLabel.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraintSet.Connect(completedQLabel.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
            constraintSet.ConstrainHeight(completedQLabel.AsNative().Id, (int)ConstraintSet.WrapContent);
            // Progress bar
            constraintSet.Connect(progressBar.AsNative().Id, (int)ConstraintSet.Top, completedQLabel.AsNative().Id, (int)ConstraintSet.Bottom, 5.dp());
            constraintSet.Connect(progressBar.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraintSet.Connect(progressBar.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
            constraintSet.ConstrainHeight(progressBar.AsNative().Id, 6.dp());
            // Question Title
            constraintSet.Connect(questionTitle.AsNative().Id, (int)ConstraintSet.Top, progressBar.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraintSet.Connect(questionTitle.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraintSet.Connect(questionTitle.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
            constraintSet.ConstrainHeight(questionTitle.AsNative().Id, (int)ConstraintSet.WrapContent);
            // Collection View
            constraintSet.Connect(questionsCollectionView.AsNative().Id, (int)ConstraintSet.Top, questionTitle.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
            constraintSet.Connect(questionsCollectionView.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
            constraintSet.Connect(questionsCollectionView.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
            constraintSet.ConstrainHeight(questionsCollectionView.AsNative().Id, (int)ConstraintSet.WrapContent);
            // In normal mode the previous button sits right under the list and is pinned to the
            // layout bottom.
            if (!answersOnlyMode)
            {
                // Previous button
                constraintSet.Connect(previousQuestionButton.AsNative().Id, (int)ConstraintSet.Top, questionsCollectionView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.PaddingHalfed);
                constraintSet.Connect(previousQuestionButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
                constraintSet.Connect(previousQuestionButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
                constraintSet.Connect(previousQuestionButton.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom);
                constraintSet.ConstrainHeight(previousQuestionButton.AsNative().Id, 60.dp());
            }
            else { 
                // AnswerCorrectness
                constraintSet.Connect(answerCorrectnessLabel.AsNative().Id, (int)ConstraintSet.Top, questionsCollectionView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding);
                // In answers-only mode the order under the list is the correctness label, the
                // explanation, the next button, then the previous button with no gap, pinned to
                // the layout bottom.
                constraintSet.Connect(answerCorrectnessLabel.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
                constraintSet.Connect(answerCorrectnessLabel.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
                constraintSet.ConstrainHeight(answerCorrectnessLabel.AsNative().Id, (int)ConstraintSet.WrapContent);
                // AnswerExplanation
                constraintSet.Connect(answerExplanation.AsNative().Id, (int)ConstraintSet.Top, answerCorrectnessLabel.AsNative().Id, (int)ConstraintSet.Bottom, Constants.PaddingHalfed);
                constraintSet.Connect(answerExplanation.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
                constraintSet.Connect(answerExplanation.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
                constraintSet.ConstrainHeight(answerExplanation.AsNative().Id, (int)ConstraintSet.WrapContent);
                // Next button
                constraintSet.Connect(nextQuestionButton.AsNative().Id, (int)ConstraintSet.Top, answerExplanation.AsNative().Id, (int)ConstraintSet.Bottom, Constants.PaddingHalfed);
                constraintSet.Connect(nextQuestionButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
                constraintSet.Connect(nextQuestionButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
                constraintSet.ConstrainHeight(nextQuestionButton.AsNative().Id, 60.dp());
                // Previous button
                constraintSet.Connect(previousQuestionButton.AsNative().Id, (int)ConstraintSet.Top, nextQuestionButton.AsNative().Id, (int)ConstraintSet.Bottom);
                constraintSet.Connect(previousQuestionButton.AsNative().Id, (int)ConstraintSet.Left, layout.Id, (int)ConstraintSet.Left, Constants.Padding);
                constraintSet.Connect(previousQuestionButton.AsNative().Id, (int)ConstraintSet.Right, layout.Id, (int)ConstraintSet.Right, Constants.Padding);
                constraintSet.Connect(previousQuestionButton.AsNative().Id, (int)ConstraintSet.Bottom, layout.Id, (int)ConstraintSet.Bottom);
                constraintSet.ConstrainHeight(previousQuestionButton.AsNative().Id, 60.dp());
            }
            constraintSet.ApplyTo(layout);
            // Set again after ApplyTo so the normal flow starts with no previous button on the
            // first question.
            if (!answersOnlyMode)
                previousQuestionButton.AsNative().Visibility = Android.Views.ViewStates.Gone;
        }

        void HideButtonNative(bool hide)
        {
            // Gone takes the button out of the layout. The list gets a 24 bottom inset while the
            // button is hidden and none while the button sits under it.
            previousQuestionButton.AsNative().Visibility = hide ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
            questionsCollectionLayout.SectionInset = new EdgeInsets(0, 0, 0, hide ? 24 : 0);
        }

        /// <summary>
        /// The getter returns the binder's list. The setter only changes the field that Initialise
        /// passes to the binder, so a value must be set before Initialise for the binder to use it.
        /// </summary>
        public List<IQuestion> AnsweredQuestions
        {
            get { return questionsBinder.AnsweredQuestions; }
            set { _answeredQuestions = value; }
        }

        #endregion

        #region Properties
        public event EventHandler QuestionsCompleted;
        public event EventHandler<QuestionAnswerEventArgs> QuestionAnswered;
        /// <summary>
        /// Setter only; false hides the "Question n out of m" label.
        /// </summary>
        public bool ShowsProgressTitle { set => completedQLabel.IsHidden = !value; }
        int _currentQuestion;
        /// <summary>
        /// Every assignment, including += 1, reruns UpdateQuestionUI. Callers then copy the same
        /// value to questionsBinder.currentQuestion.
        /// </summary>
        int currentQuestion
        {
            get => _currentQuestion;
            set
            {
                _currentQuestion = value;
                UpdateQuestionUI();
            }
        }
        #endregion

        #region Inits
        void Initialise()
        {
            BackgroundColour = Colour.White;
            progressBar = this.CreateView<ProgressBar>(pb =>
            {
                pb.BackgroundColour = BrandColour.Sky5;
                pb.BarBackgroundColour = BrandColour.Electric;
            });
            questionTitle = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliExtraBold(21);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.FieldTextDark;
            });
            answerExplanation = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliRegular(18);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.FieldTextDark;
            });
            answerCorrectnessLabel = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliBold(18);
                view.MaximumLines = 0;
                view.HorizontalGravity = HorizontalGravity.Center;
                view.TextColour = BrandColour.FieldTextDark;
            });
            // Kept in a field so that AddViewsNative and HideButtonNative can change its
            // SectionInset later.
            questionsCollectionLayout = new VerticalTableLayout(Context)
            {
                InteritemSpacing = 12f,
                LineSpacing = 12f,
            };
            questionsCollectionView = this.CreateView<XCollectionView>(cv =>
            {
                cv.BackgroundColour = Colour.Transparent;
                cv.Layout = questionsCollectionLayout;
                cv.WrapContent = true;
            });

            // The binder gets the questions, the answered list and the mode. Its RowActioned event
            // drives all navigation in normal mode.
            questionsBinder = new OnboardingQuestionsBinder(questions, _answeredQuestions, answersOnlyMode);
            questionsBinder.RowActioned += (sender, e) =>
            {
                // QuestionIndex picks the answered question and AnswerIndex the chosen answer
                // within it. The question's ID is pushed before moving, so previous can return
                // here.
                var args = e as QuestionAnswerEventArgs;
                previousQuestionIds.Add(questions[args.QuestionIndex].QuestionID);
                QuestionAnswered?.Invoke(this, args);
                var nextQuestionId = questions[args.QuestionIndex].Answers[args.AnswerIndex].NextQuestionID;
                // A branching answer names its follow-up by ID. An ID that matches no question
                // ends the flow with QuestionsCompleted and leaves currentQuestion unchanged.
                if (nextQuestionId != null)
                {
                    var nextQuestion = questions.FirstOrDefault(q => q.QuestionID == nextQuestionId);
                    if (nextQuestion == null)
                    {
                        QuestionsCompleted?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                    currentQuestion = questions.IndexOf(nextQuestion);
                    questionsBinder.currentQuestion = currentQuestion;
                }
                else
                {
                    // With no NextQuestionID the flow is linear. With 5 questions, answering index
                    // 4 gives 4 + 1 == 5 and raises QuestionsCompleted, while answering index 2
                    // moves to 3.
                    if (currentQuestion + 1 == questions.Count)
                    {
                        QuestionsCompleted?.Invoke(this, EventArgs.Empty);
                    }
                    else if (currentQuestion < questions.Count)
                    {
                        currentQuestion += 1;
                        questionsBinder.currentQuestion = currentQuestion;
                    }
                }
            };
            questionsCollectionView.Adapter = new XCollectionViewAdapter(questionsBinder);
            previousQuestionButton = this.CreateView<BigButton>(view =>
            {
                view.Text = "PREVIOUS QUESTION";
                view.Style = ButtonStyle.FilledWhite;
                view.Actioned += PreviousQuestionActioned;
                // Both buttons start hidden in normal mode, and the next button is never added to
                // the layout there.
                view.IsHidden = !answersOnlyMode;
            });
            nextQuestionButton = this.CreateView<BigButton>(view =>
            {
                view.Text = "NEXT QUESTION";
                view.Style = ButtonStyle.FilledOrangeWithShadow;
                view.Actioned += NextQuestionActioned;
                view.IsHidden = !answersOnlyMode;
            });
            completedQLabel = this.CreateView<ILabel>(view =>
            {
                view.Font = BrandFont.MuliSemiBold(12);
                view.MaximumLines = 1;
                view.HorizontalGravity = HorizontalGravity.Left;
                view.TextColour = BrandColour.Stone3;
            });
            // Assigned last, once all views and the binder exist, because the setter immediately
            // runs UpdateQuestionUI on them.
            currentQuestion = 0;
        }
        #endregion

        #region Logic
        void UpdateQuestionUI()
        {
            var totalQuestionsCount = questions.Count;
            var currentQuestionNumber = currentQuestion + 1;
            // The float casts avoid integer division. At index 1 of 4 questions, the number is 2,
            // so progress is 2/4 = 0.5 and the label reads "Question 2 out of 4".
            progressBar.Progress = ((float)currentQuestionNumber / (float)totalQuestionsCount);
            questionTitle.Text = questions[currentQuestion].QuestionTitle;
            completedQLabel.Text = $"Question {currentQuestionNumber} out of {totalQuestionsCount}";

            // In normal mode the previous button is hidden only on the first question. In
            // answers-only mode it stays visible, and UpdateButtonsState sets whether it is
            // enabled.
            previousQuestionButton.IsHidden = (currentQuestion <= 0 && !answersOnlyMode);
            HideButtonNative(currentQuestion <= 0 && !answersOnlyMode);
            questionsCollectionView.Reload();
            if (answersOnlyMode)
            {
                // AnsweredQuestions must line up with questions index for index, since the same
                // currentQuestion indexes both. The first answer in the answered entry is taken as
                // the user's choice.
                answerExplanation.Text = AnsweredQuestions[currentQuestion].AnswerExplanation;
                // IsCorrectAnswer is nullable and its Value is read, so every answer checked needs
                // a value. A question whose recorded answer is wrong needs one answer marked
                // correct, because that answer's Ordinal is shown.
                var correctAnswer = questions[currentQuestion].Answers.FirstOrDefault(a => a.IsCorrectAnswer.Value);
                var answeredAnswer = AnsweredQuestions[currentQuestion].Answers.First();
                answerCorrectnessLabel.Text = answeredAnswer.IsCorrectAnswer.Value ? "Correct!" : "The correct answer is " + correctAnswer.Ordinal;
                answerCorrectnessLabel.TextColour = answeredAnswer.IsCorrectAnswer.Value ? BrandColour.Electric : BrandColour.Orange1;
                UpdateButtonsState();
            }
        }
        #endregion

        #region Events
        void PreviousQuestionActioned(object sender, EventArgs e)
        {
            // Needs a non-empty history, since Last() throws on an empty list; in normal mode the
            // button is hidden on question 0. The question is found by ID, so a branching path is
            // retraced, not just index minus one.
            var selectedQuestion = questions.FirstOrDefault(q => q.QuestionID == previousQuestionIds.Last());
            currentQuestion = questions.IndexOf(selectedQuestion);
            questionsBinder.currentQuestion = currentQuestion;
            // List.Remove drops the first entry equal to that ID, which is the last entry when the
            // history holds no repeated ID.
            previousQuestionIds?.Remove(previousQuestionIds.Last());
        }

        void NextQuestionActioned(object sender, EventArgs e)
        {
            // Reachable only in answers-only mode. It pushes the current ID so previous can
            // return, then steps by index and ignores NextQuestionID.
            previousQuestionIds.Add(questions[currentQuestion].QuestionID);
            currentQuestion += 1;
            questionsBinder.currentQuestion = currentQuestion;
        }

        /// <summary>
        /// With 3 questions, index 0 disables previous, index 2 disables next, and index 1 enables
        /// both. Disabling next on the last question keeps NextQuestionActioned's index in range.
        /// </summary>
        void UpdateButtonsState()
        {
            previousQuestionButton.Enabled = currentQuestion > 0;
            var maxQuestions = questions.Count;
            nextQuestionButton.Enabled = currentQuestion + 1 == maxQuestions ? false : true;
        }
        #endregion
    }
}
