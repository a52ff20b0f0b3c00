/*
 * Drives one onboarding quiz screen: the list shows the answers of the question at
 * currentQuestion, so the caller sets that index before each refresh. Two flag grids, indexed
 * [question][answer], hold picks made here and picks loaded from earlier answered questions. A tap
 * replaces both grids' flags for the current question, unless the binder is in
 * showCorrectAnswersMode, where it is read-only and marks correct answers. AnsweredQuestions turns
 * the grids into cloned questions that each carry exactly one chosen answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Pelnetix.Models;
using Java.Interop;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Views
{
    public class OnboardingQuestionsBinder : ICollectionViewBinder
    {
        public event EventHandler RowActioned;

        public int currentQuestion;

        /// <summary>
        /// Clones every question, then sets each clone's answers to the single picked answer. If
        /// several flags are set, the last answer index wins. Outside showCorrectAnswersMode, a
        /// question with no pick made here gets no answers, even if it had a loaded answer. The
        /// final filter keeps only questions with one answer. Example: 3 questions, with answer 2
        /// picked on question 0 and no other taps, gives a list holding only question 0 with that
        /// answer.
        /// </summary>
        public List<IQuestion> AnsweredQuestions {
            get {
                var result = new List<IQuestion>(questions.Select(x => (IQuestion)x.Clone()));
                for (int x = 0; x < isCheckedList.Count(); x++)
                {
                    for (int y = 0; y < isCheckedList[x].Count(); y++)
                    {
                        if (isCheckedList[x][y] || existingAnswersCheckedList[x][y])
                        {
                            var answerList = new List<IAnswer>()
                            {
                                questions[x].Answers[y]
                            };
                            result[x].Answers = answerList.ToArray();
                        }
                    }

                    if (!showCorrectAnswersMode)
                    {
                        if (isCheckedList[x].All(item => item == false))
                        {
                            // Empty answer because nothing was picked anyway
                            result[x].Answers = new List<IAnswer>().ToArray();
                        }
                    }
                }
                // In showCorrectAnswersMode an untouched question keeps its cloned answers, so it
                // passes this filter only if it had exactly one answer.
                result = result.Where(q => q.Answers.Count() == 1).ToList();
                return result;
            }
        }
        /// <summary>
        /// Shared with the caller's list, not copied.
        /// </summary>
        public List<IQuestion> questions = new List<IQuestion>();
        List<List<bool>> isCheckedList = new List<List<bool>>();
        List<List<bool>> existingAnswersCheckedList = new List<List<bool>>();
        private bool showCorrectAnswersMode;

        /// <summary>
        /// Builds both grids with one false per answer of each question. A loaded flag is true when
        /// answeredQuestions has a question with the same QuestionID and an answer with the same
        /// Title.
        /// </summary>
        public OnboardingQuestionsBinder(List<IQuestion> questions, List<IQuestion> answeredQuestions = null, bool showCorrectAnswersMode = false)
        {
            this.questions = questions;
            this.showCorrectAnswersMode = showCorrectAnswersMode;

            for (int i = 0; i < this.questions.Count; i += 1)
            {
                existingAnswersCheckedList.Add(new List<bool>());
                isCheckedList.Add(new List<bool>());
                for (int j = 0; j < this.questions[i].Answers.Count(); j+=1)
                {
                    if (answeredQuestions != null && answeredQuestions.Count > 0)
                    {
                        var question = answeredQuestions.FirstOrDefault(q => q.QuestionID == this.questions[i].QuestionID);
                        if (question != null)
                        {
                            bool isSelected = question.Answers.Any(a => a.Title == this.questions[i].Answers[j].Title);
                            existingAnswersCheckedList[i].Add(isSelected);
                        }
                        else
                        {
                            existingAnswersCheckedList[i].Add(false);
                        }
                    }
                    else
                    {
                        existingAnswersCheckedList[i].Add(false);
                    }
                    isCheckedList[i].Add(false);
                }
            }
        }

        /// <summary>
        /// Binds answer row position.Row of the current question. Both grids must already hold that
        /// question's flags, and the constructor makes sure they do.
        /// </summary>
        public void BindItem(ICollectionViewItem item, Position position)
        {
            var listCell = item as OnboardingQuestionCollectionItem;
            listCell.PossibleAnswer = questions[currentQuestion].Answers[position.Row];
            if (showCorrectAnswersMode)
            {
                listCell.Touch += (s, e) =>
                {
                    return;
                };
            }
            
            // In showCorrectAnswersMode a picked answer shows as selected. An unpicked correct
            // answer is marked through IsCorrectAnswer, and any other answer shows as unselected.
            if (showCorrectAnswersMode)
            {
                var answer = isCheckedList[currentQuestion][position.Row] || existingAnswersCheckedList[currentQuestion][position.Row];
                var correctAnswer = questions[currentQuestion].Answers[position.Row].IsCorrectAnswer.Value;

                if (answer || correctAnswer)
                {
                    if (answer)
                    {
                        listCell.IsSelected = true;
                    }
                    else
                    {
                        listCell.IsCorrectAnswer = correctAnswer;
                    }
                }
                else
                {
                    listCell.IsSelected = false;
                }
            }
            else
            {
                // In normal mode a row shows as selected if either grid flags it.
                listCell.IsSelected = isCheckedList[currentQuestion][position.Row] || existingAnswersCheckedList[currentQuestion][position.Row];
            }
            listCell.Bind();
        }

        public void BindSectionHeader(ICollectionViewItem item, int section)
        {

        }

        public bool DisplaySectionHeaders()
        {
            return false;
        }

        public object GetDataForItem(Position position)
        {
            return questions[currentQuestion].Answers[position.Row];
        }

        public object GetDataForSectionHeader(int section)
        {
            return null;
        }

        /// <summary>
        /// Row count comes from the current question, so changing currentQuestion changes the list
        /// size on the next reload.
        /// </summary>
        public int GetItemCount(int section)
        {
            return questions[currentQuestion].Answers.Count();
        }

        public int GetSectionCount()
        {
            return 1;
        }

        public Type GetTypeForItem(Position position)
        {
            return typeof(OnboardingQuestionCollectionItem);
        }

        public Type GetTypeForSectionHeader(int section)
        {
            return null;
        }

        /// <summary>
        /// Single choice per question: clearing the loaded flags too means an earlier answer cannot
        /// stay selected next to the new pick. In showCorrectAnswersMode taps change nothing and
        /// raise no event.
        /// </summary>
        public void OnItemActioned(Position position)
        {
            if (!showCorrectAnswersMode)
            {
                for (int i = 0; i < isCheckedList[currentQuestion].Count; i += 1)
                {
                    isCheckedList[currentQuestion][i] = false;
                    existingAnswersCheckedList[currentQuestion][i] = false;
                }
                isCheckedList[currentQuestion][position.Row] = true;

                if (RowActioned != null)
                {
                    // Listeners get the question's title and index together with the chosen
                    // answer's title and row.
                    RowActioned(this, new QuestionAnswerEventArgs(questions[currentQuestion].QuestionTitle, currentQuestion, questions[currentQuestion].Answers[position.Row].Title, position.Row));
                }
            }
        }
    }
}
