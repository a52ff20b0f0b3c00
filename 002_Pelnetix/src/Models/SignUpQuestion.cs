using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    /// <summary>
    /// A question of the sign-up quiz, read from one property of the quiz object:
    /// "id":{"title":{"answer":next question id or null,...}}. The answered questions the user
    /// data carries have the same shape, as IQuestion.GetJSONString sends them.
    /// </summary>
    public class SignUpQuestion : IQuestion
    {
        private ILogger Log { get; }
        public string QuestionID { get; private set; }
        public string QuestionTitle { get; private set; }
        public string? AnswerExplanation => null;
        public SignUpAnswer[] PossibleAnswers { get; set; }

        public SignUpQuestion(ILogger<CoreLog> log, JsonProperty json)
        {
            Log = log;
            QuestionID = json.Name;
            // The value holds one property, the title; its value lists the answers in order.
            var title = json.Value.EnumerateObject().First();
            QuestionTitle = title.Name;
            var answers = new List<SignUpAnswer>();
            foreach (var x in title.Value.EnumerateObject())
            {
                answers.Add(new SignUpAnswer(x.Name, x.Value.GetString(), IQuestion.OrdinalForInt(answers.Count)));
            }
            PossibleAnswers = answers.ToArray();
        }

        /// <summary>
        /// Setting through the interface casts each element, as Module does.
        /// </summary>
        IAnswer[] IQuestion.Answers { get => PossibleAnswers; set => PossibleAnswers = value.Select(a => (SignUpAnswer)a).ToArray(); }

        /// <summary>
        /// Shallow copy: giving the copy other answers leaves this question's answers alone.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
