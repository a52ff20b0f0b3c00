/*
 * Groups quests under a title read from JSON, building each Quest from the required "Quests"
 * array, and can copy itself through a protected copy constructor.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Pelnetix.Models
{
    public class MiniQuestCategory
    {
        private ILogger Log { get; }
        public string GroupTitle { get; private set; }       
        public Quest[] Quests { get; set; }

        public MiniQuestCategory(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            GroupTitle = json.GetProperty("group").GetString();
            List<Quest> questsList = [];

            foreach (JsonElement quest in json.GetProperty("Quests").EnumerateArray())
            {
                questsList.Add(new Quest((ILogger<CoreLog>)Log, quest));
            }
            Quests = questsList.ToArray();
        }

        protected MiniQuestCategory(ILogger<CoreLog> log, MiniQuestCategory quest)
        {
            Log = log;
            GroupTitle = quest.GroupTitle;
            // Array.Clone copies only the array, so the copy holds the same Quest objects:
            // replacing an entry affects one category, but changing a Quest shows in both.
            Quests = (Quest[])quest.Quests.Clone();
        }

        public MiniQuestCategory Clone()
        {
            return new MiniQuestCategory((ILogger<CoreLog>)Log, this);
        }
    }
}
