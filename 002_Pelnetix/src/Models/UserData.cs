using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    /// <summary>
    /// Everything the server keeps for the signed-in user, built from the whole user-data
    /// document that every user call answers with. Every key is required. The progress maps
    /// ("quests", "levels", "steps") are objects keyed by id and hold an entry for every quest,
    /// level and step of the app data; "quiz" holds the answered sign-up questions in the shape
    /// the quiz is sent in.
    /// </summary>
    public class UserData
    {
        private ILogger Log { get; }
        public User User { get; private set; }
        public UserQuest[] Quests { get; private set; }
        public UserQuestLevel[] QuestLevels { get; private set; }
        public UserQuestStep[] QuestSteps { get; private set; }
        /// <summary>
        /// The user's strengths in their order: the first five are the top ones, the last five
        /// the bottom ones.
        /// </summary>
        public Strength[] Strengths { get; private set; }
        public Sidekick[] Sidekicks { get; private set; }
        public Badge[] Badges { get; private set; }
        public Achievement[] Achievements { get; private set; }
        public Leaderboard Leaderboard { get; private set; }
        public int Points { get; private set; }
        public UserPoint[] PointsHistory { get; private set; }
        public UserNote[] UserNotes { get; private set; }
        public UserReflection[] UserReflections { get; private set; }
        public UserReflection[] UserActions { get; private set; }
        public UserDataStatus Status { get; private set; }
        public SponsorshipPartner Partner { get; private set; }
        public bool Subscriber { get; private set; }
        /// <summary>
        /// The kind of subscription held, e.g. "monthly".
        /// </summary>
        public string? Subscribtion { get; private set; }
        public bool PurchasedSurveyUnlock { get; private set; }
        public SignUpQuestion[] SignUpQuestions { get; private set; }

        public UserData(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            User = new User(log, json.GetProperty("user"));
            Quests = json.GetProperty("quests").EnumerateObject().Select(x => new UserQuest(log, x)).ToArray();
            QuestLevels = json.GetProperty("levels").EnumerateObject().Select(x => new UserQuestLevel(log, x)).ToArray();
            QuestSteps = json.GetProperty("steps").EnumerateObject().Select(x => new UserQuestStep(log, x)).ToArray();
            Strengths = json.GetProperty("strengths").EnumerateArray().Select(x => new Strength(log, x)).ToArray();
            Sidekicks = json.GetProperty("sidekicks").EnumerateArray().Select(x => new Sidekick(log, x)).ToArray();
            Badges = json.GetProperty("badges").EnumerateArray().Select(x => new Badge(log, x)).ToArray();
            Achievements = json.GetProperty("achievements").EnumerateArray().Select(x => new Achievement(log, x)).ToArray();
            Leaderboard = new Leaderboard(log, json.GetProperty("leaderboard"));
            Points = json.GetProperty("points").GetInt32();
            PointsHistory = json.GetProperty("history").EnumerateArray().Select(x => new UserPoint(log, x)).ToArray();
            UserNotes = json.GetProperty("notes").EnumerateArray().Select(x => new UserNote(log, x)).ToArray();
            UserReflections = json.GetProperty("reflections").EnumerateArray().Select(x => new UserReflection(log, x)).ToArray();
            UserActions = json.GetProperty("actions").EnumerateArray().Select(x => new UserReflection(log, x)).ToArray();
            Status = new UserDataStatus(log, json.GetProperty("status"));
            Partner = new SponsorshipPartner(log, json.GetProperty("partner"));
            Subscriber = json.GetProperty("subscriber").GetBoolean();
            Subscribtion = json.GetProperty("subscription").GetString();
            PurchasedSurveyUnlock = json.GetProperty("purchased_survey_unlock").GetBoolean();
            SignUpQuestions = json.GetProperty("quiz").EnumerateObject().Select(x => new SignUpQuestion(log, x)).ToArray();
        }
    }
}
