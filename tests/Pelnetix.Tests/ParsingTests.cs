/*
 * Checks the model parsing. UserQuestStep is read from loose JSON, where numbers may come as
 * strings and a missing key stops the read. UserData, built from the embedded MockUserData.json,
 * is checked against MockAppData so every quest, level and step id lines up. The remaining tests
 * check that every Strings property has a value and that the embedded icon set can be looked up by
 * name. Embedded reads a manifest resource from the assembly holding MockAppData.
 */
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using Pelnetix.Models;
using WelbeBex.Graphics.Icons;
using WelbeBex.Graphics.Icons.MaterialDesign;
using Xunit;

namespace Pelnetix.Tests;

public class ParsingTests
{
    static readonly NullLogger<CoreLog> log = NullLogger<CoreLog>.Instance;

    static JsonElement Embedded(string name)
    {
        using var stream = typeof(MockAppData).Assembly.GetManifestResourceStream(name)!;
        // Clone gives an element that no longer depends on the parsed JsonDocument, which isn't
        // kept.
        return JsonDocument.Parse(stream).RootElement.Clone();
    }

    [Fact]
    public void UserQuestStep_takes_numbers_or_numeric_strings_and_keeps_going_past_a_bad_entry()
    {
        // Step "7": a null points reads as 0, "50" as 50 and status "1" as InProgress, and
        // finishes is parsed as a local date and time.
        var steps = JsonDocument.Parse("""
            {"7": {"points": null, "points_total": "50", "points_percent": 0, "status": "1", "finishes": "2024-05-01 10:00:00"},
             "8": {"points_total": 50, "status": 2}}
            """).RootElement.EnumerateObject().Select(p => new UserQuestStep(log, p)).ToArray();

        Assert.Equal((0, 50, Status.InProgress, new DateTime(2024, 5, 1, 10, 0, 0)), (steps[0].Points, steps[0].PossiblePoints, steps[0].Status, steps[0].FinishDate));
        // A missing "points" key is caught and logged: the step keeps its id and defaults.
        Assert.Equal(("8", 0, Status.NotStarted), (steps[1].ID, steps[1].PossiblePoints, steps[1].Status));
    }

    [Fact]
    public async Task UserData_covers_every_quest_level_and_step_of_the_app_data()
    {
        var app = new MockAppData();
        Assert.Null(await app.LoadAsync(CancellationToken.None));
        var user = new UserData(log, Embedded("Pelnetix.Models.MockUserData.json"));

        // The screens look these up without null checks, so each must be there.
        var quests = app.Quests.Concat(app.MiniQuestCategories.SelectMany(c => c.Quests)).ToList();
        // Ids are compared as sorted lists. User ids are numbers turned to strings to match the
        // app data's string ids.
        Assert.Equal(quests.Select(q => q.ID).Order(), user.Quests.Select(q => q.ID.ToString()).Order());
        Assert.Equal(quests.SelectMany(q => q.Levels).Select(l => l.ID).Order(), user.QuestLevels.Select(l => l.ID.ToString()).Order());
        var steps = quests.SelectMany(q => q.Levels).SelectMany(l => l.Steps).ToList();
        Assert.Equal(steps.Select(s => s.ID).Order(), user.QuestSteps.Select(s => s.ID).Order());
        // At least one in-progress step carries a finish date, the case the mission timer screens
        // need.
        Assert.Contains(user.QuestSteps, s => s.Status == Status.InProgress && s.FinishDate != default);

        Assert.Equal("sam@example.com", user.User.Email);
        Assert.True(user.Partner.Enabled);
        Assert.Equal(DateTime.MaxValue, user.Partner.Expires);
        Assert.Equal(24, user.Strengths.Length);
        Assert.Equal("Yes", user.SignUpQuestions[0].PossibleAnswers[0].Text);
        // Modules without reflections give an empty list. The check shows that each action's
        // parent is a reflection id rather than a module id.
        var actionIds = steps.SelectMany(s => s.Modules).SelectMany(m => m.Reflections ?? []).Select(r => r.Id);
        Assert.All(user.UserActions, a => Assert.Contains(a.ParentId, actionIds));
        Assert.All(user.UserReflections, r => Assert.Contains(r.ParentId, steps.SelectMany(s => s.Modules).Select(m => m.ID)));
        Assert.All(user.UserNotes, n => Assert.Contains(n.ParentId, steps.SelectMany(s => s.Modules).Select(m => m.ID)));
        Assert.NotNull(user.Status.Title);
        Assert.NotEmpty(user.PointsHistory);
        Assert.NotEmpty(user.Badges);
        Assert.NotEmpty(user.Achievements);
    }

    [Fact]
    public void Strings_has_a_value_for_every_key()
    {
        var keys = typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string));

        // The count of 75 pins the number of keys, so adding or removing a string property needs
        // this number changed.
        Assert.Equal(75, keys.Count());
        // The property name is the failure message, naming the key whose value is empty.
        Assert.All(keys, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
    }

    [Fact]
    public void MaterialDesignExtended_serves_the_embedded_icons()
    {
        // Lookups go through the IXIconSource interface, while the names come from the class
        // itself.
        IXIconSource icons = new MaterialDesignExtended();

        Assert.Equal(15, new MaterialDesignExtended().GetIconNames().Length);
        var chevron = icons.GetIconData("chevron-right");
        // "chevron-right" has a 24 by 24 canvas and one path, and an unknown name gives null
        // rather than throwing.
        Assert.Equal((24f, 24f, 1), (chevron.CanvasSize.Width, chevron.CanvasSize.Height, chevron.Paths.Length));
        Assert.Null(icons.GetIconData("no-such-icon"));
    }
}
