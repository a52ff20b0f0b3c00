/*
 * Holds one answer option of a question module: a required title and boolean correct flag read
 * from JSON, plus an ordinal supplied by the caller.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    public class ModuleAnswer : IAnswer
    {
        private ILogger Log { get; }
        public string Title { get; private set; }
        public bool IsCorrectAnswer { get; private set; }
        public string Ordinal { get; private set; }

        /// <summary>
        /// Through IAnswer this nullable flag always has a value, and NextQuestionID is always
        /// null.
        /// </summary>
        bool? IAnswer.IsCorrectAnswer => IsCorrectAnswer;

        public string? NextQuestionID => null;

        public ModuleAnswer(ILogger<CoreLog> log, JsonElement json, string Ordinal)
        {
            Log = log;
            this.Title = json.GetProperty("title").GetString()!;
            this.IsCorrectAnswer = json.GetProperty("correct").GetBoolean();
            this.Ordinal = Ordinal;
        }
    }
}
