using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    /// <summary>
    /// Another wording of a test module's question, asked when the test is taken again. It stands
    /// in for that module, so its QuestionID is the module's id.
    /// </summary>
    public class ReattemptQuestion : IQuestion
    {
        private ILogger Log { get; }
        public string QuestionID { get; private set; }
        public string QuestionTitle { get; private set; }
        public string? AnswerExplanation { get; private set; }
        public ModuleAnswer[] Answers { get; set; }

        public ReattemptQuestion(ILogger<CoreLog> log, JsonElement json, string parentModuleId)
        {
            Log = log;
            QuestionID = parentModuleId;
            QuestionTitle = json.GetProperty("title").GetString();
            if (json.TryGetProperty("explanation", out var explanation))
            {
                AnswerExplanation = explanation.GetString();
            }
            // As in Module, the ordinal comes from the answer's position.
            var answers = new List<ModuleAnswer>();
            foreach (var x in json.GetProperty("answers").EnumerateArray())
            {
                answers.Add(new ModuleAnswer((ILogger<CoreLog>)Log, x, IQuestion.OrdinalForInt(answers.Count)));
            }
            Answers = answers.ToArray();
        }

        IAnswer[] IQuestion.Answers { get => Answers; set => Answers = value.Select(a => (ModuleAnswer)a).ToArray(); }

        public object Clone() => MemberwiseClone();
    }
}
