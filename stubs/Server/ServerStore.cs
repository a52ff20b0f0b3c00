// Stand-in for the app's web API: the users, their data and the partners it keeps in memory, and the rules the calls change them by.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Pelnetix.Server
{
    /// <summary>One account: its user-data document (the JSON UserData reads) and what only the server keeps.</summary>
    public class ServerUser
    {
        public JsonObject Data { get; init; }
        public string Email => (string)Data["user"]["email"];
        /// <summary>Device tokens stored by save/notification_token, keyed by deviceId (the body as sent).</summary>
        public Dictionary<string, JsonObject> DeviceTokens { get; } = new();
    }

    public class ServerStore
    {
        const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        static readonly Regex EmailPattern = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public string AppDataJson { get; }
        public JsonObject AppData { get; }
        public List<ServerUser> Users { get; } = new();
        public List<JsonObject> Partners { get; }
        public Dictionary<string, ServerUser> Tokens { get; } = new();
        /// <summary>E-mails the server would have sent: (to, kind), kind "password_reset" or "validation".</summary>
        public List<(string To, string Kind)> Outbox { get; } = new();
        /// <summary>Lines received by the LogDNA ingestion stand-in.</summary>
        public List<JsonNode> LogLines { get; } = new();

        // Every quest (skills and mini), level and step of the app data, by id.
        readonly List<JsonObject> quests;
        readonly Dictionary<string, (JsonObject Quest, JsonObject Level, JsonObject Step)> steps = new();
        int lastId;

        public ServerStore(string dataFolder)
        {
            AppDataJson = File.ReadAllText(Path.Combine(dataFolder, "appdata.json"));
            AppData = JsonNode.Parse(AppDataJson).AsObject();
            quests = AppData["Quests"].AsArray().Concat(AppData["MiniQuests"].AsArray().SelectMany(c => c["Quests"].AsArray()))
                .Select(q => q.AsObject()).ToList();
            foreach (var quest in quests)
                foreach (var level in Levels(quest))
                    foreach (var step in Steps(level))
                        steps[(string)step["id"]] = (quest, level, step);
            foreach (var data in JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "users.json"))).AsArray())
                Users.Add(new ServerUser { Data = data.AsObject() });
            Partners = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "partners.json"))).AsArray().Select(p => p.AsObject()).ToList();
            // New ids (users, notes, reflections, actions) follow the highest numeric id of the seed.
            lastId = Users.SelectMany(u => new[] { u.Data["user"] }.Concat(Entries(u, "notes")).Concat(Entries(u, "reflections")).Concat(Entries(u, "actions")))
                .Select(e => int.TryParse((string)e["id"], out var id) ? id : 0).DefaultIfEmpty(0).Max();
        }

        public static string Hash(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        public static bool IsValidEmail(string email) => email != null && EmailPattern.IsMatch(email);
        public static string Now => DateTime.Now.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        public static string Today => DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        public string NextId() => (++lastId).ToString(CultureInfo.InvariantCulture);

        public ServerUser FindByEmail(string email) => Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

        public string IssueToken(ServerUser user)
        {
            var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            Tokens[token] = user;
            return token;
        }

        /// <summary>A new account: every quest, level and step present with a new user's statuses, nothing earned, no partner.</summary>
        public ServerUser AddUser(string email, string password, string username)
        {
            var id = NextId();
            var uuid = Guid.NewGuid().ToString();
            var questsData = new JsonObject();
            var levelsData = new JsonObject();
            var stepsData = new JsonObject();
            foreach (var quest in quests)
            {
                // A paid quest is locked whole; a free one opens its first level, the others wait to be bought.
                var paid = (bool)quest["paid"];
                questsData[(string)quest["id"]] = new JsonObject { ["points_total"] = Levels(quest).Sum(l => (int)l["points"]), ["points_percent"] = 0, ["points"] = 0, ["status"] = paid ? -1 : 0 };
                var first = true;
                foreach (var level in Levels(quest))
                {
                    var open = !paid && first;
                    levelsData[(string)level["id"]] = new JsonObject { ["status"] = open ? 0 : -1, ["points"] = 0, ["points_total"] = (int)level["points"], ["points_percent"] = 0 };
                    var firstStep = true;
                    foreach (var step in Steps(level))
                    {
                        stepsData[(string)step["id"]] = new JsonObject { ["points"] = null, ["points_total"] = (int)step["points"], ["points_percent"] = 0, ["status"] = open && firstStep ? 0 : -1 };
                        firstStep = false;
                    }
                    first = false;
                }
            }
            var data = new JsonObject
            {
                ["user"] = new JsonObject
                {
                    ["id"] = id, ["uuid"] = uuid, ["username"] = username, ["email"] = email,
                    ["code"] = uuid[..6].ToUpperInvariant(), ["validated"] = false, ["password"] = Hash(password),
                    ["public_profile_url"] = $"https://example.com/profiles/{uuid[..8]}", ["strengths_profile"] = $"https://example.com/strengths/{uuid[..8]}",
                },
                ["quests"] = questsData, ["levels"] = levelsData, ["steps"] = stepsData,
                ["strengths"] = new JsonArray(), ["sidekicks"] = AppData["Sidekicks"].DeepClone(),
                ["badges"] = new JsonArray(), ["achievements"] = new JsonArray(),
                ["leaderboard"] = new JsonObject { ["leader"] = Users.Select(u => Int(u.Data["leaderboard"]["points"])).DefaultIfEmpty(0).Max(), ["points"] = 0, ["pos"] = Users.Count + 1, ["percentile"] = 0, ["message"] = "You have no points this month yet." },
                ["points"] = 0, ["history"] = new JsonArray(), ["notes"] = new JsonArray(), ["reflections"] = new JsonArray(), ["actions"] = new JsonArray(),
                ["status"] = AppData["Statuses"][0].DeepClone(),
                ["partner"] = new JsonObject { ["enabled"] = false, ["expires"] = null, ["taster_plate"] = false, ["title"] = null, ["image"] = null, ["description"] = null, ["leaderboard_url"] = null, ["schedule_rtf"] = null },
                ["subscriber"] = false, ["subscription"] = null, ["purchased_survey_unlock"] = false, ["quiz"] = new JsonObject(),
            };
            var user = new ServerUser { Data = data };
            Users.Add(user);
            return user;
        }

        /// <summary>
        /// complete_step: with points the step is complete (a redo keeps the higher points) and what it gained is added to
        /// the user's, level's and quest's points, the leaderboard and the history (newest first); the next step of the level opens; the
        /// level, then the quest, is complete when all of theirs are. Without points the step (and its level and quest) is
        /// in progress, and a mission's timer starts. Returns an error message, or null.
        /// </summary>
        public string UpdateStep(ServerUser user, string stepId, int? points)
        {
            if (!steps.TryGetValue(stepId, out var found))
                return "Unknown step.";
            var (quest, level, step) = found;
            var data = user.Data;
            var userQuest = data["quests"][(string)quest["id"]].AsObject();
            var userLevel = data["levels"][(string)level["id"]].AsObject();
            var userStep = data["steps"][stepId].AsObject();
            if (Int(userQuest["status"]) == -1 || Int(userLevel["status"]) == -1)
                return "This level has not been unlocked.";

            if (points == null)
            {
                if (Int(userStep["status"]) != 2)
                {
                    userStep["status"] = 1;
                    if ((string)step["type"] == "mission")
                        RestartTimer(user, stepId);
                }
                if (Int(userLevel["status"]) != 2) userLevel["status"] = 1;
                if (Int(userQuest["status"]) != 2) userQuest["status"] = 1;
                return null;
            }

            var wasComplete = Int(userStep["status"]) == 2;
            var old = Int(userStep["points"]);
            var now = Math.Max(old, points.Value);
            var gained = now - old;
            userStep["points"] = now;
            userStep["status"] = 2;
            userStep["points_percent"] = Percent(now, Int(userStep["points_total"]));
            if (gained > 0)
            {
                data["points"] = Int(data["points"]) + gained;
                userLevel["points"] = Int(userLevel["points"]) + gained;
                userQuest["points"] = Int(userQuest["points"]) + gained;
                var board = data["leaderboard"];
                board["points"] = Int(board["points"]) + gained;
                board["leader"] = Math.Max(Int(board["leader"]), Int(board["points"]));
                data["history"].AsArray().Insert(0, new JsonObject { ["title"] = (string)step["title"], ["value"] = gained, ["date"] = Today, ["modified"] = wasComplete });
            }
            userLevel["points_percent"] = Percent(Int(userLevel["points"]), Int(userLevel["points_total"]));
            userQuest["points_percent"] = Percent(Int(userQuest["points"]), Int(userQuest["points_total"]));

            var levelSteps = Steps(level).ToList();
            var next = levelSteps.SkipWhile(s => s != step).Skip(1).FirstOrDefault();
            if (next != null && Int(data["steps"][(string)next["id"]]["status"]) == -1)
                data["steps"][(string)next["id"]]["status"] = 0;

            if (levelSteps.All(s => Int(data["steps"][(string)s["id"]]["status"]) == 2))
            {
                userLevel["status"] = 2;
                // The user's rank: the highest status whose number of levels they have completed.
                var completedLevels = data["levels"].AsObject().Count(l => Int(l.Value["status"]) == 2);
                data["status"] = AppData["Statuses"].AsArray().Where(s => int.Parse((string)s["levels"]) <= completedLevels)
                    .MaxBy(s => int.Parse((string)s["levels"])).DeepClone();
            }
            else if (Int(userLevel["status"]) != 2)
                userLevel["status"] = 1;

            if (Levels(quest).All(l => Int(data["levels"][(string)l["id"]]["status"]) == 2))
            {
                userQuest["status"] = 2;
                if (quest["Badge"] is JsonObject badge && !data["badges"].AsArray().Any(b => b["id"].ToString() == badge["id"].ToString()))
                    data["badges"].AsArray().Add(badge.DeepClone());
            }
            else if (Int(userQuest["status"]) != 2)
                userQuest["status"] = 1;

            // Achievements of this quest whose minimum score (percent of the quest's points) is reached.
            foreach (var achievement in AppData["Achievements"].AsArray())
            {
                if ((string)achievement["quest_id"] == (string)quest["id"] && Int(userQuest["points_percent"]) >= int.Parse((string)achievement["min_score"])
                    && !data["achievements"].AsArray().Any(a => (string)a["id"] == (string)achievement["id"]))
                {
                    var earned = achievement.DeepClone();
                    earned["date"] = Today;
                    data["achievements"].AsArray().Add(earned);
                }
            }
            return null;
        }

        /// <summary>Sets the step's finish date to now plus the step's days.</summary>
        public string RestartTimer(ServerUser user, string stepId)
        {
            if (!steps.TryGetValue(stepId, out var found))
                return "Unknown step.";
            var days = found.Step["days"] is JsonNode d ? (int)d : 0;
            user.Data["steps"][stepId]["finishes"] = DateTime.Now.AddDays(days).ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            return null;
        }

        /// <summary>
        /// action / reflection: adds the entries. An action replaces the user's earlier action for the same parent; reflections
        /// sent with the group id of an existing group replace that group, and without one start a new group.
        /// </summary>
        public void AddReflections(ServerUser user, bool isAction, JsonArray entries)
        {
            var list = user.Data[isAction ? "actions" : "reflections"].AsArray();
            var groupId = entries.Select(e => (string)e["group_id"]).FirstOrDefault(g => !string.IsNullOrEmpty(g)) ?? NextId();
            foreach (var old in list.Where(o => isAction
                    ? entries.Any(e => !string.IsNullOrEmpty((string)e["parent_id"]) && (string)e["parent_id"] == (string)o["parent_id"])
                    : (string)o["group_id"] == groupId).ToList())
                list.Remove(old);
            foreach (var e in entries)
            {
                list.Add(new JsonObject
                {
                    ["id"] = NextId(), ["title"] = (string)e["title"], ["content"] = (string)e["content"],
                    ["tags"] = new JsonArray(e["tags"]?.AsArray().Select(t => (JsonNode)(string)t).ToArray() ?? []),
                    ["is_action"] = isAction, ["is_reflection"] = !isAction,
                    ["parent_id"] = (string)e["parent_id"], ["group_id"] = groupId,
                    ["user_id"] = (string)user.Data["user"]["id"], ["created"] = Now,
                });
            }
        }

        /// <summary>note: a parent has one note, so a note for a parent that has one updates it.</summary>
        public void SaveNote(ServerUser user, JsonObject body)
        {
            var notes = user.Data["notes"].AsArray();
            var parentId = (string)body["parent_id"];
            if (!string.IsNullOrEmpty(parentId) && notes.FirstOrDefault(n => (string)n["parent_id"] == parentId) is JsonObject note)
            {
                note["content"] = (string)body["content"];
                note["updated"] = Now;
                return;
            }
            note = new JsonObject { ["id"] = NextId(), ["content"] = (string)body["content"] };
            if (!string.IsNullOrEmpty(parentId))
                note["parent_id"] = parentId;
            note["user_id"] = (string)user.Data["user"]["id"];
            note["created"] = Now;
            note["updated"] = Now;
            notes.Add(note);
        }

        public JsonObject FindPartner(string code) =>
            Partners.FirstOrDefault(p => string.Equals((string)p["code"], code?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>Null when the code names a partner whose sponsorship has not ended, else the message to show.</summary>
        public string CheckPartnerCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return "Please enter a code.";
            var partner = FindPartner(code);
            if (partner == null || !(bool)partner["enabled"])
                return "This code is not valid.";
            if ((string)partner["expires"] is string expires && DateTime.ParseExact(expires, "yyyy-MM-dd", CultureInfo.InvariantCulture) < DateTime.Today)
                return "This code has expired.";
            return null;
        }

        /// <summary>partner_code: the user is sponsored by the partner; what that opens is the app's to decide.</summary>
        public void AttachPartner(ServerUser user, JsonObject partner)
        {
            var attached = partner.DeepClone().AsObject();
            attached.Remove("code");
            user.Data["partner"] = attached;
        }

        /// <summary>A JSON number, numeric text or null (0).</summary>
        public static int Int(JsonNode node) =>
            node == null ? 0 : node.GetValueKind() == System.Text.Json.JsonValueKind.String ? int.Parse((string)node, CultureInfo.InvariantCulture) : (int)node;

        static int Percent(int points, int total) => total == 0 ? 0 : points * 100 / total;
        static IEnumerable<JsonObject> Levels(JsonObject quest) =>
            quest["QuestLevel"].AsArray().Select(l => l.AsObject()).OrderBy(l => int.Parse((string)l["number"]));
        static IEnumerable<JsonObject> Steps(JsonObject level) =>
            (level["QuestStep"]?.AsArray() ?? []).Select(s => s.AsObject()).OrderBy(s => int.Parse((string)s["number"]));
        static IEnumerable<JsonNode> Entries(ServerUser user, string key) => user.Data[key].AsArray();
    }
}
