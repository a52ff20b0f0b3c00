/*
 * Carries a question and its chosen answer, each as text plus an index, so handlers can use either
 * the displayed strings or the positions.
 */
using System;
using Pelnetix.Models;
using Pelnetix.Views;

namespace Pelnetix
{
    public class QuestionAnswerEventArgs : EventArgs
    {
        public string Question;
        public int QuestionIndex;
        public string Answer;
        public int AnswerIndex;
  
        public QuestionAnswerEventArgs(string Question, int QuestionIndex, string Answer, int AnswerIndex)
        {
            this.Question = Question;
            this.QuestionIndex = QuestionIndex;
            this.Answer = Answer;
            this.AnswerIndex = AnswerIndex;
        }
    }
}
