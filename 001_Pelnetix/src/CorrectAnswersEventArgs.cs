/*
 * Carries a count of correct answers with the list of answered questions; the caller supplies the
 * count, which is not computed from the list.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Views;

namespace Pelnetix
{
    public class CorrectAnswersEventArgs : EventArgs
    {
        public int CorrectAnswersCount;
        public List<IQuestion> AnsweredQuestions;

        public CorrectAnswersEventArgs(int CorrectAnswersCount, List<IQuestion> AnsweredQuestions)
        {
            this.AnsweredQuestions = AnsweredQuestions;
            this.CorrectAnswersCount = CorrectAnswersCount;
        }
    }
}
