/*
 * Builds the app's reference content from a JSON resource embedded in the assembly, and forwards
 * user actions to an API client. LoadAsync reads the whole resource into a string and parses it
 * once. It then fills each array property by walking one top-level JSON section and passing each
 * element, with the shared logger, to that model's constructor. The content properties are null at
 * runtime until LoadAsync succeeds, so callers must await it and check that it returned null
 * before reading them. Every other method awaits the matching APIClient call and hands back its
 * result unchanged.
 */
using System.Reflection;
using System.Text.Json;
using Pelnetix.Services;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    /// <summary>
    /// Implements IAppData. The content properties have private setters and are assigned only
    /// inside LoadAsync.
    /// </summary>
    public class MockAppData : IAppData
    {
        /// <summary>
        /// Log is cast to ILogger&lt;CoreLog&gt; for every model constructor. If it holds an object
        /// of any other logger type, the cast throws InvalidCastException inside LoadAsync, and the
        /// catch returns that exception.
        /// </summary>
        private ILogger Log { get; }
        /// <summary>
        /// Every request method below awaits this client and returns its result without caching or
        /// changing it.
        /// </summary>
        private IAPIClient APIClient { get; }

        public Quest[] Quests { get; private set; } = default!;

        public MiniQuestCategory[] MiniQuestCategories { get; private set; } = default!;

        public IQuestion[] SignUpQuestions { get; private set; } = default!;

        public Strength[] Strengths { get; private set; } = default!;

        public UserDataStatus[] Statuses { get; private set; } = default!;

        public Sidekick[] Sidekicks { get; private set; } = default!;

        public Page[] Pages { get; private set; } = default!;

        public Achievement[] Achievements { get; private set; } = default!;

        public Offer[] Offers { get; private set; } = default!;

        public Reflection[] ReflectionTemplates { get; private set; } = default!;

        public string HTMLTemplate { get; private set; } = default!;

        public OnboardingItem[] OnboardingItems { get; private set; } = default!;

        /// <summary>
        /// Returns null on success, or the caught exception on failure, instead of throwing, so
        /// callers must inspect the return value. If a failure happens partway through, the
        /// sections assigned before it keep their new arrays and the later ones keep their earlier
        /// values.
        /// </summary>
        public async Task<Exception?> LoadAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Waits a fixed two seconds before reading the resource.
                await Task.Delay(2000);

                string jsonString = "";

                var assembly = Assembly.GetExecutingAssembly();
                // Must match the embedded resource's manifest name exactly. When no resource has
                // this name, GetManifestResourceStream returns null, the StreamReader constructor
                // then throws ArgumentNullException, and the catch below returns it.
                var resourceName = "Pelnetix.Models.MockAppData.json";

                using (var stream = assembly.GetManifestResourceStream(resourceName))
                using (var reader = new StreamReader(stream!))
                {
                    jsonString = reader.ReadToEnd();
                }

                // The document is parsed up front. Each section below is fetched with GetProperty,
                // which throws KeyNotFoundException when a top-level key is absent, so every key
                // read here is required.
                var json = JsonDocument.Parse(jsonString);

                {
                    var quests = new List<Quest>();
                    // Quests keep the array order of the JSON section, with one Quest per element.
                    foreach (var x in json.RootElement.GetProperty("Quests").EnumerateArray())
                    {
                        quests.Add(new Quest((ILogger<CoreLog>)Log, x));
                    }
                    // The property is assigned only after the whole loop finishes. An element that
                    // fails to parse therefore leaves Quests as it was before the call; the same
                    // holds for every section below.
                    this.Quests = quests.ToArray();
                }

                {
                    var miniquestCategories = new List<MiniQuestCategory>();
                    // The JSON key is MiniQuests while the property is MiniQuestCategories; each
                    // array element becomes one category.
                    foreach (var x in json.RootElement.GetProperty("MiniQuests").EnumerateArray())
                    {
                        miniquestCategories.Add(new MiniQuestCategory((ILogger<CoreLog>)Log, x));
                    }
                    this.MiniQuestCategories = miniquestCategories.ToArray();
                }

                {
                    var strengtehs = new List<Strength>();
                    foreach (var x in json.RootElement.GetProperty("Strengths").EnumerateArray())
                    {
                        strengtehs.Add(new Strength((ILogger<CoreLog>)Log, x));
                    }
                    this.Strengths = strengtehs.ToArray();
                }

                {
                    var quiz = new List<SignUpQuestion>();
                    // Quiz is a JSON object, not an array. Each property, name and value together,
                    // is passed whole to SignUpQuestion in the order it appears in the document.
                    foreach (var x in json.RootElement.GetProperty("Quiz").EnumerateObject())
                    {
                        quiz.Add(new SignUpQuestion((ILogger<CoreLog>)Log, x));
                    }
                    // The SignUpQuestion[] is stored through array covariance as IQuestion[].
                    // Writing an element of any other IQuestion type into SignUpQuestions later
                    // throws ArrayTypeMismatchException.
                    this.SignUpQuestions = quiz.ToArray();
                }

                {
                    // JsonElement.ToString returns the plain text when Html is a JSON string, and
                    // the raw JSON text for any other kind, so a non-string Html is stored without
                    // error.
                    this.HTMLTemplate = json.RootElement.GetProperty("Html").ToString();
                }

                {
                    var statuses = new List<UserDataStatus>();
                    foreach (var x in json.RootElement.GetProperty("Statuses").EnumerateArray())
                    {
                        statuses.Add(new UserDataStatus((ILogger<CoreLog>)Log, x));
                    }
                    this.Statuses = statuses.ToArray();
                }

                {
                    var temp = new List<Sidekick>();
                    foreach (var x in json.RootElement.GetProperty("Sidekicks").EnumerateArray())
                    {
                        temp.Add(new Sidekick((ILogger<CoreLog>)Log, x));
                    }
                    this.Sidekicks = temp.ToArray();
                }

                {
                    var temp = new List<Page>();
                    // Pages is an object keyed by name, but only each value is passed on. The keys
                    // are dropped, and each Page keeps only the id read from its own value.
                    foreach (var x in json.RootElement.GetProperty("Pages").EnumerateObject())
                    {
                        temp.Add(new Page((ILogger<CoreLog>)Log, x.Value));
                    }
                    this.Pages = temp.ToArray();
                }

                {
                    var temp = new List<Achievement>();
                    foreach (var x in json.RootElement.GetProperty("Achievements").EnumerateArray())
                    {
                        temp.Add(new Achievement((ILogger<CoreLog>)Log, x));
                    }
                    this.Achievements = temp.ToArray();
                }

                {
                    var temp = new List<Offer>();
                    foreach (var x in json.RootElement.GetProperty("Offers").EnumerateArray())
                    {
                        temp.Add(new Offer((ILogger<CoreLog>)Log, x));
                    }
                    this.Offers = temp.ToArray();
                }

                {
                    var temp = new List<Reflection>();
                    // ReflectionTemplates are built as Reflection models, the same type Module
                    // uses for an action's reflections.
                    foreach (var x in json.RootElement.GetProperty("ReflectionTemplates").EnumerateArray())
                    {
                        temp.Add(new Reflection((ILogger<CoreLog>)Log, x));
                    }
                    this.ReflectionTemplates = temp.ToArray();
                }

                {
                    var temp = new List<OnboardingItem>();
                    foreach (var x in json.RootElement.GetProperty("Onboarding").EnumerateArray())
                    {
                        temp.Add(new OnboardingItem((ILogger<CoreLog>)Log, x));
                    }
                    this.OnboardingItems = temp.ToArray();
                }

                return null; // Success
            }

            catch (Exception e)
            {
                // Covers missing keys, wrong JSON kinds, failed casts and any model constructor
                // throwing.
                return e;
            }
        }

        /// <summary>
        /// Unlike LoadAsync, this and the following methods have no try block, so any exception
        /// from the client reaches the caller.
        /// </summary>
        public async Task<Result<UserData>> UpdateStep(string stepId, int? points, CancellationToken cancellationToken)
        {
            return await APIClient.UpdateStep(stepId, points, cancellationToken);
        }

        public async Task<Result<UserData>> RestartStepTimer(string stepId, CancellationToken cancellationToken)
        {
            return await APIClient.RestartStepTimer(stepId, cancellationToken);
        }

        public async Task<Result<UserData>> SumbitReflections(bool isAction, UserReflection[] userReflections, CancellationToken cancellationToken)
        {
            return await APIClient.SumbitReflections(isAction, userReflections, cancellationToken);
        }

        public async Task<Result<UserData>> DeleteActionReflection(string[] ids, CancellationToken cancellationToken)
        {
            return await APIClient.DeleteActionReflection(ids, cancellationToken);
        }

        public async Task<Result<UserData>> SubmitOnboardingAnswers(IQuestion[] answeredQuestions, CancellationToken cancellationToken)
        {
            return await APIClient.SubmitOnboardingAnswers(answeredQuestions, cancellationToken);
        }

        public async Task<Result<UserData>> SubmitStrengths(string[] strengthIds, CancellationToken cancellationToken)
        {
            return await APIClient.SubmitStrengths(strengthIds, cancellationToken);
        }

        public async Task<bool> RequestForgotPasswordEmail(string email, CancellationToken cancellationToken)
        {
            return await APIClient.RequestForgotPasswordEmail(email, cancellationToken);
        }

        public async Task<Result<UserData>> UpdateUserDetails(string username, string email, string password, CancellationToken cancellationToken)
        {
            return await APIClient.UpdateUserDetails(username, email, password, cancellationToken);
        }

        /// <summary>
        /// The hash comes from the client; nothing is computed locally.
        /// </summary>
        public async Task<string> GetHashForString(string str, CancellationToken cancellationToken)
        {
            return await APIClient.GetHashForString(str, cancellationToken);
        }

        public async Task<Result<UserData>> UpsertDeviceToken(string deviceID, string platform, string deviceTokenString, CancellationToken cancellationToken)
        {
            return await APIClient.UpsertDeviceToken(deviceID, platform, deviceTokenString, cancellationToken);
        }

        public async Task<Result<UserData>> SumbitNote(UserNote note, CancellationToken cancellationToken)
        {
            return await APIClient.SumbitNote(note, cancellationToken);
        }

        public async Task<Result<UserData>> DeleteNote(string id, CancellationToken cancellationToken)
        {
            return await APIClient.DeleteNote(id, cancellationToken);
        }

        public async Task<bool> ResendEmailValidation(string email, CancellationToken cancellationToken)
        {
            return await APIClient.ResendEmailValidation(email, cancellationToken);
        }

        public async Task<string> RedeemCode(string code, CancellationToken cancellationToken)
        {
            return await APIClient.RedeemCode(code, cancellationToken);
        }

        public async Task<string> VerifyCode(string email, CancellationToken cancellationToken)
        {
            return await APIClient.VerifyCode(email, cancellationToken);
        }
    }
}
