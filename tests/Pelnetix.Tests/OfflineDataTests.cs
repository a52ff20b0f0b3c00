/*
 * Checks the offline classes. MockAppData loads the embedded sample app data and exposes its
 * collections. MockAuthManager, built over MockAPIClient, signs up any new email, then signs in
 * with the embedded user while refusing an unknown email. MemorySettings keeps settings in memory,
 * so the test can read back the email that sign-in stored.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Pelnetix.Controllers;
using Pelnetix.Models;
using Pelnetix.Services;
using Xunit;

namespace Pelnetix.Tests;

// J41: the offline classes serve the embedded sample data.
public class OfflineDataTests
{
    /// <summary>
    /// GetString returns null for a key never set, because it uses GetValueOrDefault.
    /// </summary>
    class MemorySettings : ISettings
    {
        readonly Dictionary<string, string> values = new();
        public bool OnboardingCompleted { get; set; }
        public bool StartedSelfAwareness { get; set; }
        public string? Password { get; set; }
        public string? Email { get; set; }
        public string? NativePushToken { get; set; }
        public bool DidUploadPushNotificationToken { get; set; }
        public bool DidPlayInitialSound { get; set; }
        public Dictionary<string, int> QuestStepsReattempts { get; set; } = new();
        public string? GetString(string key) => values.GetValueOrDefault(key);
        public void SetString(string key, string value) => values[key] = value;
    }

    [Fact]
    public async Task MockAppData_fills_every_collection_from_the_embedded_file()
    {
        var data = new MockAppData();

        // LoadAsync returns null when it succeeds, and the same check appears in ParsingTests.
        Assert.Null(await data.LoadAsync(CancellationToken.None));

        Assert.Equal("Self-Awareness", data.Quests[0].Title);
        Assert.Equal(6, data.Quests.Length);
        // The flows take a level's steps by position: learning, test, mission, reflection.
        var stepTypes = new[] { StepType.Learning, StepType.Test, StepType.Mission, StepType.Reflection };
        // Every level of both the main quests and the mini quest categories must have exactly
        // these four steps in this order, each with at least one module.
        foreach (var level in data.Quests.Concat(data.MiniQuestCategories.SelectMany(c => c.Quests)).SelectMany(q => q.Levels))
        {
            Assert.Equal(stepTypes, level.Steps.Select(s => s.Type));
            Assert.All(level.Steps, s => Assert.NotEmpty(s.Modules));
        }
        var modules = data.Quests.SelectMany(q => q.Levels).SelectMany(l => l.Steps).SelectMany(s => s.Modules).ToList();
        Assert.All(modules.Where(m => m.Type == ModuleType.Question), m => Assert.NotEmpty(m.ReattemptQuestions));
        Assert.All(modules.Where(m => m.Type == ModuleType.Action), m => Assert.NotEmpty(m.Reflections));
        Assert.Contains(modules, m => m.Type == ModuleType.VIASurvey);
        Assert.NotEmpty(data.MiniQuestCategories);
        Assert.True(data.Strengths.Length >= 24);
        // The second answer of the first sign-up question branches to question "3".
        Assert.Equal("3", data.SignUpQuestions[0].Answers[1].NextQuestionID);
        Assert.Contains("{{html}}", data.HTMLTemplate);
        Assert.NotEmpty(data.Statuses);
        Assert.NotEmpty(data.Sidekicks);
        Assert.Contains(data.Pages, p => p.RedirectURL != null);
        Assert.NotEmpty(data.Achievements);
        Assert.NotEmpty(data.Offers);
        Assert.NotEmpty(data.ReflectionTemplates);
        Assert.NotEmpty(data.OnboardingItems);
    }

    [Fact]
    public async Task Signing_up_then_in_serves_the_embedded_user_and_an_unknown_email_is_refused()
    {
        var settings = new MemorySettings();
        var client = new MockAPIClient(NullLogger<CoreLog>.Instance, settings);
        var auth = new MockAuthManager(NullLogger<CoreLog>.Instance, client, settings);

        // The sign-up is needed before the sign-in: the sign-in then succeeds for that email and
        // returns the embedded user, whose username is "Sam".
        var signUp = await auth.SignUp(new SignUp { Email = "new@example.com", Name = "New", Password = "pw" }, false, CancellationToken.None);
        var signIn = await auth.SignIn("new@example.com", "pw", CancellationToken.None);
        var unknown = await auth.SignIn("nobody@example.com", "pw", CancellationToken.None);

        Assert.Null(signUp.Error);
        Assert.Null(signIn.Error);
        Assert.Equal("Sam", signIn.Value.User.Username);
        // A successful sign-in stores the email in settings.
        Assert.Equal("new@example.com", settings.Email);
        Assert.Null(unknown.Value);
        // An unknown email gives a null Value and an error with the same message that J06 shows on
        // screen.
        Assert.Equal("No user matching the supplied credentials could be found.", unknown.Error.Message);
    }
}
