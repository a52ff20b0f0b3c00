/*
 * Represents one step module parsed from a JSON object, exposed through IQuestion so that question
 * modules can be handled like other questions. The JSON constructor reads the common fields and
 * builds reattempt questions tagged with this module's ID. It then maps the type string to
 * ModuleType and fills only the fields that belong to that type. A second constructor, used by
 * Clone, builds a module from explicit values without touching JSON.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    public class Module : IQuestion
    {
        private ILogger Log { get; }
        public string ID { get; private set; } = default!;

        public string QuestStepID { get; private set; } = default!;

        public string? ContentHTML { get; private set; } = default!;

        public string QuestionTitle { get; private set; } = default!;

        public string? Minutes { get; private set; } = default!;

        public string? Intro { get; set; } = default!;

        public string? Explanation { get; set; } = default!;

        public IQuestion[]? ReattemptQuestions { get; set; } = default!;

        public ModuleType Type { get; set; } = default!;

        public string? ImageURL { get; set; } = default!;

        public ModuleAnswer[] Answers { get; set; } = default!;

        public Reflection[]? Reflections { get; set; } = default!;

        public string[]? Suggestions { get; set; } = default!;

        public string? Placeholder { get; set; } = default!;

        public string? Time { get; set; } = default!;

        /// <summary>
        /// id, quest_step_id and type are required, and GetProperty throws KeyNotFoundException
        /// when any is absent. Every other key is optional; a missing one leaves its property null
        /// at runtime, including QuestionTitle.
        /// </summary>
        public Module(ILogger<CoreLog> log, JsonElement json)
        {
            this.Log = log;

            {
                var property = json.GetProperty("id");
                ID = property.GetString()!;
            }

            {
                var property = json.GetProperty("quest_step_id");
                QuestStepID = property.GetString()!;
            }

            // GetString returns null when the value is JSON null, so ContentHTML can be null even
            // when the key exists.
            if(json.TryGetProperty("content_html", out JsonElement contentHTMLElement))
            {
                this.ContentHTML = contentHTMLElement.GetString();
            }

            if(json.TryGetProperty("title", out JsonElement questionTitle))
            {
                this.QuestionTitle = questionTitle.GetString()!;
            }

            if(json.TryGetProperty("minutes", out JsonElement minutesElement))
            {
                this.Minutes = minutesElement.GetString();
            }

            if(json.TryGetProperty("intro_rtf", out JsonElement introRTF))
            {
                this.Intro = introRTF.GetString()!;
            }

            // Time and Minutes are both read from the minutes key, so after this constructor they
            // hold the same value, or are both null.
            if(json.TryGetProperty("minutes", out JsonElement timeElement))
            {
                this.Time = timeElement.GetString()!;
            }

            if(json.TryGetProperty("explanation", out JsonElement explanationElement))
            {
                this.Explanation = explanationElement.GetString()!;
            }

            // After this constructor ReattemptQuestions is always a non-null array, empty when
            // reattempts is missing. ID is set above, so each ReattemptQuestion receives this
            // module's ID.
            var reattemptQuestions = new List<IQuestion>();
            if(json.TryGetProperty("reattempts", out JsonElement reattempts))
            {
                foreach(var x in reattempts.EnumerateArray())
                {
                    reattemptQuestions.Add(new ReattemptQuestion((ILogger<CoreLog>)Log, x, this.ID));
                }
            }
            this.ReattemptQuestions = reattemptQuestions.ToArray();

            {
                var element = json.GetProperty("type");
                // ToUpper makes the match case-insensitive, so "question" and "Question" both give
                // ModuleType.Question; any other value, such as "quiz", gives Unknown.
                switch (element.GetString()!.ToUpper())
                {
                    case "PAGE":
                        this.Type = ModuleType.Page;
                        break;
                    case "ARTICLE":
                        this.Type = ModuleType.Article;
                        break;
                    case "QUESTION":
                        this.Type = ModuleType.Question;

                        break;
                    case "REFLECTION":
                        this.Type = ModuleType.Reflection;
                        break;
                    case "ACTION":
                        this.Type = ModuleType.Action;
                        break;
                    case "VIA":
                        this.Type = ModuleType.VIASurvey;
                        break;
                    default:
                        this.Type = ModuleType.Unknown;
                        break;
                }
            }

            // Only the branch for the parsed type runs. Answers is set only for Question,
            // Suggestions and Placeholder only for Reflection, Reflections only for Action, and
            // ImageURL only for Page or Article; VIASurvey and Unknown set none of them.
            if (this.Type == ModuleType.Page || this.Type == ModuleType.Article)
            {
                if(json.TryGetProperty("image", out JsonElement imageUrl))
                {
                    ImageURL = imageUrl.GetString();
                }
            }
            else if (this.Type == ModuleType.Question)
            {
                var answers = new List<ModuleAnswer>();
                var index = 0;
                if(json.TryGetProperty("answers", out JsonElement ansersElement))
                {
                    foreach (var x in ansersElement.EnumerateArray())
                    {
                        // index is the zero-based position in the answers array, so the first
                        // answer gets OrdinalForInt(0) and the second OrdinalForInt(1).
                        answers.Add(new ModuleAnswer((ILogger<CoreLog>)Log, x, IQuestion.OrdinalForInt(index)));
                        index++;
                    }
                }

                this.Answers = answers.ToArray();
            }
            else if (this.Type == ModuleType.Reflection)
            {
                var suggestions = new List<string>();
                if (json.TryGetProperty("suggestions", out JsonElement suggestionsElement))
                {
                    foreach (var x in suggestionsElement.EnumerateArray())
                    {
                        // Each suggestion must be a JSON string or null; any other kind makes
                        // GetString throw InvalidOperationException.
                        suggestions.Add(x.GetString()!);
                    }
                }
                this.Suggestions = suggestions.ToArray();

                if (json.TryGetProperty("placeholder", out JsonElement placeholderElement))
                {
                    Placeholder = placeholderElement.GetString();
                }
            }

            else if (this.Type == ModuleType.Action)
            {
                var reflections = new List<Reflection>();
                if (json.TryGetProperty("reflections", out JsonElement ReflectionsElement))
                {
                    foreach (var x in ReflectionsElement.EnumerateArray())
                    {
                        reflections.Add(new Reflection((ILogger<CoreLog>)Log, x));
                    }
                }
                this.Reflections = reflections.ToArray();
            }
        }

        /// <summary>
        /// Sets only the listed values. Type keeps the default ModuleType value, and Intro,
        /// Minutes, Time, ImageURL, ReattemptQuestions, Suggestions, Reflections and Placeholder
        /// stay null.
        /// </summary>
        public Module(ILogger<CoreLog> log, string id, string QuestionTitle, ModuleAnswer[] answers, string QuestStepID, string ContentHtml, string Explanation)
        {
            Log = log;
            ID = id;
            this.QuestionTitle = QuestionTitle;
            Answers = answers;
            this.QuestStepID = QuestStepID;
            this.ContentHTML = ContentHtml;
            this.Explanation = Explanation;
        }

        public Object Clone()
        {
            // Passes the same Answers array, so the clone and the original share one array of
            // answers. The null-forgiving operators do not stop a null ContentHTML or Explanation
            // from being carried over.
            return new Module((ILogger<CoreLog>)Log, this.ID, this.QuestionTitle, this.Answers, this.QuestStepID, this.ContentHTML!, this.Explanation!);
        }

        /// <summary>
        /// The getter hands out the ModuleAnswer[] as IAnswer[], so storing another IAnswer type
        /// into it throws ArrayTypeMismatchException. The setter casts each element back to
        /// ModuleAnswer and throws InvalidCastException for any other type.
        /// </summary>
        IAnswer[] IQuestion.Answers { get => Answers; set => Answers = value.Select(a => (ModuleAnswer)a).ToArray(); }

        /// <summary>
        /// QuestionID and AnswerExplanation expose ID and Explanation under their IQuestion names.
        /// </summary>
        public string QuestionID => ID;

        public string? AnswerExplanation => Explanation;
    }
}
