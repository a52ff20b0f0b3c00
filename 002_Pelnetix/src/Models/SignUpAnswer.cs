namespace Pelnetix.Models
{
    /// <summary>
    /// One answer of a sign-up question. Sign-up answers are neither right nor wrong; choosing
    /// one may lead to another question.
    /// </summary>
    public class SignUpAnswer : IAnswer
    {
        public SignUpAnswer(string text, string? nextQuestionID, string ordinal)
        {
            Text = text;
            NextQuestionID = nextQuestionID;
            Ordinal = ordinal;
        }

        public string Text { get; private set; }
        public string? NextQuestionID { get; private set; }
        public string Ordinal { get; private set; }

        string? IAnswer.Title => Text;
        bool? IAnswer.IsCorrectAnswer => null;
    }
}
