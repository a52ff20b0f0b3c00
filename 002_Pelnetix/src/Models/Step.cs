using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Pelnetix.Controllers;

namespace Pelnetix.Models
{
    /// <summary>
    /// One step of a level (learning, test, mission or reflection) with its modules, kept in
    /// ascending Number order like the levels' steps.
    /// </summary>
    public class Step
    {
        private ILogger Log { get; }
        public string ID { get; private set; }
        public string QuestLevelID { get; private set; }
        public string Title { get; private set; }
        public string Intro { get; private set; }
        public string Content { get; private set; }
        public int Number { get; private set; }
        public int Points { get; private set; }
        public StepType Type { get; private set; }
        /// <summary>
        /// How long a mission runs; 0 for the other step types.
        /// </summary>
        public int Days { get; private set; }
        public Module[] Modules { get; private set; }
        public string? RedoText { get; private set; }
        public string? ResultDefaultTitle { get; private set; }
        public string? ResultDefaultBody { get; private set; }
        public string? ResultLowScoreTitle { get; private set; }
        public string? ResultLowScoreBody { get; private set; }
        public string? ResultLessThanPreviousInfo { get; private set; }

        public Step(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            ID = json.GetProperty("id").GetString();
            QuestLevelID = json.GetProperty("quest_level_id").GetString();
            Title = json.GetProperty("title").GetString();
            Intro = json.GetProperty("intro").GetString();
            Content = json.GetProperty("content").GetString();
            // "number" is JSON text as in Level; "points" is a JSON number.
            Number = int.Parse(json.GetProperty("number").GetString());
            Points = json.GetProperty("points").GetInt32();
            // "learning", "test", "mission" or "reflection", in any case; anything else throws.
            Type = Enum.Parse<StepType>(json.GetProperty("type").GetString(), true);

            if (json.TryGetProperty("days", out var days))
            {
                Days = days.GetInt32();
            }
            if (json.TryGetProperty("redo_text", out var redoText))
            {
                RedoText = redoText.GetString();
            }
            if (json.TryGetProperty("result_default_title", out var defaultTitle))
            {
                ResultDefaultTitle = defaultTitle.GetString();
            }
            if (json.TryGetProperty("result_default_body", out var defaultBody))
            {
                ResultDefaultBody = defaultBody.GetString();
            }
            if (json.TryGetProperty("result_low_score_title", out var lowScoreTitle))
            {
                ResultLowScoreTitle = lowScoreTitle.GetString();
            }
            if (json.TryGetProperty("result_low_score_body", out var lowScoreBody))
            {
                ResultLowScoreBody = lowScoreBody.GetString();
            }
            if (json.TryGetProperty("result_less_than_previous_info", out var lessThanPrevious))
            {
                ResultLessThanPreviousInfo = lessThanPrevious.GetString();
            }

            // Modules are optional; without "QuestModule" the step gets an empty array.
            List<Module> modules = [];
            if (json.TryGetProperty("QuestModule", out var modulesElement))
            {
                foreach (var module in modulesElement.EnumerateArray())
                {
                    modules.Add(new Module((ILogger<CoreLog>)Log, module));
                }
            }
            Modules = modules.ToArray();
        }

        /// <summary>
        /// True once the user's run of this step has a finish date that has passed. A step the
        /// user has no finish date for has not ended.
        /// </summary>
        public bool HasMissionEnded(List<UserQuestStep> userSteps)
        {
            var userStep = userSteps.FirstOrDefault(s => s.ID == ID);
            return userStep != null && userStep.FinishDate != DateTime.MinValue && userStep.FinishDate <= DateTime.Now;
        }
    }
}
