/*
 * Holds the app's content data and wraps the user-data API calls. LoadAsync fetches one JSON
 * document and fills each content array (quests, mini-quest categories, strengths, sign-up
 * questions, an HTML template, statuses, sidekicks, pages, achievements, offers, reflection
 * templates and onboarding items). It does so by passing each JSON element, with the shared
 * logger, to that type's constructor. The other methods forward to IAPIClient. Most of them return
 * a Result<UserData> and replace the global App.UserData with its value, but only when Error is
 * null. Each content property stays null until a LoadAsync call gets through its section.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Android.Text.Method;
using Pelnetix.Services;
using Microsoft.Extensions.Logging;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Models
{
    public class AppData : IAppData
    {
        private ILogger Log { get; }

        private IAPIClient APIClient { get; }

        /// <summary>
        /// One HttpClient is created per AppData instance and reused for every LoadAsync call.
        /// </summary>
        private HttpClient client { get; }

        /// <summary>
        /// The logger must be an ILogger&lt;CoreLog&gt;, because LoadAsync casts Log back to that
        /// type for every content constructor.
        /// </summary>
        public AppData(ILogger<CoreLog> log, IAPIClient apiClient)
        {
            Log = log;
            APIClient = apiClient;
            client = new HttpClient();
        }

        public Quest[] Quests { get; private set; }

        public MiniQuestCategory[] MiniQuestCategories { get; private set; }

        public IQuestion[] SignUpQuestions { get; private set; }

        public Strength[] Strengths { get; private set; }

        public string HTMLTemplate { get; private set; }

        public UserDataStatus[] Statuses { get; private set; }

        public Sidekick[] Sidekicks { get; private set; }

        public Page[] Pages { get; private set; }

        public Achievement[] Achievements { get; private set; }

        public Offer[] Offers { get; private set; }

        public Reflection[] ReflectionTemplates { get; private set; }

        public OnboardingItem[] OnboardingItems { get; private set; }


        // Initializer method
        public async Task<Exception> LoadAsync(CancellationToken cancellationToken)
        {
            // LoadAsync signals success by returning null and a parse failure by returning the
            // caught exception instead of throwing, so callers must check the returned value; it
            // begins with a fixed two-second wait.
            await Task.Delay(TimeSpan.FromSeconds(2));

            var baseURL = $"{BuildConfig.APIBaseURL}{BuildConfig.APIVersion}";
            // The URL is the build-config base URL with the API version appended, followed by
            // appdata.json and a key query parameter; the log line below writes the URL without
            // the query.
            var url = $"{baseURL}/appdata.json?key=YOUR_API_KEY";

            Log.Info("HTTPClient - Start of LoadAppDataAsync method. Getting AppData from " + $"{baseURL}/appdata.json");
            // The request and the body read sit outside the try, so any exception they raise
            // propagates to the caller instead of being returned; whatever body the server sends,
            // whatever the status code, goes to the parser.
            HttpResponseMessage result = await client.GetAsync(url);
            string responseAsString = await result.Content.ReadAsStringAsync();
            Log.Info("HTTPClient - LoadAppDataAsync method. AppData request complete.");

            // Sections are parsed in a fixed order, and each property is assigned as soon as its
            // list is built. If a later section is missing or malformed, GetProperty or a
            // constructor throws. Earlier properties then keep their new arrays, and later ones
            // keep whatever they held before.
            try
            {
                // Create JsonDocument.
                using (var appData = JsonDocument.Parse(responseAsString))
                {
                    // Get the "Quests" property element.

                    List<Quest> questList = new List<Quest>();

                    // GetProperty throws KeyNotFoundException when the root lacks the key, and
                    // EnumerateArray throws InvalidOperationException when the value is not an
                    // array; the catch below handles both.
                    foreach (JsonElement Questelement in appData.RootElement.GetProperty("Quests").EnumerateArray())
                    {
                        questList.Add(new Quest((ILogger<CoreLog>)Log, Questelement));
                    }

                    Quests = questList.ToArray();




                    List<MiniQuestCategory> miniQuestCategoryList = new List<MiniQuestCategory>();


                    foreach (JsonElement element in appData.RootElement.GetProperty("MiniQuests").EnumerateArray())
                    {
                        miniQuestCategoryList.Add(new MiniQuestCategory((ILogger<CoreLog>)Log, element));
                    }

                    MiniQuestCategories = miniQuestCategoryList.ToArray();

                    List<Strength> StrengthsList = new List<Strength>();


                    foreach (JsonElement strength in appData.RootElement.GetProperty("Strengths").EnumerateArray())
                    {
                        StrengthsList.Add(new Strength((ILogger<CoreLog>)Log, strength));
                    }

                    Strengths = StrengthsList.ToArray();




                    List<SignUpQuestion> SignUpQuestionList = new List<SignUpQuestion>();

                    // Unlike the other sections, Quiz is a JSON object. Each of its properties,
                    // name and value together, becomes one SignUpQuestion, and the result is
                    // stored as the IQuestion array.
                    foreach (JsonProperty question in appData.RootElement.GetProperty("Quiz").EnumerateObject())
                    {
                        SignUpQuestionList.Add(new SignUpQuestion((ILogger<CoreLog>)Log, question));
                    }

                    SignUpQuestions = SignUpQuestionList.ToArray();

                    // JsonElement.ToString returns the plain string for a JSON string value and
                    // the raw JSON text for any other kind of value.
                    HTMLTemplate = appData.RootElement.GetProperty("Html").ToString();

                    List<UserDataStatus> StatusesList = new List<UserDataStatus>();

                    foreach (JsonElement status in appData.RootElement.GetProperty("Statuses").EnumerateArray())
                    {
                        StatusesList.Add(new UserDataStatus((ILogger<CoreLog>)Log, status));
                    }

                    Statuses = StatusesList.ToArray();

                    List<Sidekick> sidekicksList = new List<Sidekick>();

                    foreach (JsonElement sidekick in appData.RootElement.GetProperty("Sidekicks").EnumerateArray())
                    {
                        sidekicksList.Add(new Sidekick((ILogger<CoreLog>)Log, sidekick));
                    }

                    Sidekicks = sidekicksList.ToArray();

                    List<Page> pagesList = new List<Page>();

                    foreach (JsonElement page in appData.RootElement.GetProperty("Pages").EnumerateArray())
                    {
                        pagesList.Add(new Page((ILogger<CoreLog>)Log, page));
                    }

                    Pages = pagesList.ToArray();

                    List<Achievement> achirvementList = new List<Achievement>();

                    foreach (JsonElement achievement in appData.RootElement.GetProperty("Achievements").EnumerateArray())
                    {
                        achirvementList.Add(new Achievement((ILogger<CoreLog>)Log, achievement));
                    }

                    Achievements = achirvementList.ToArray();

                    List<Offer> offersList = new List<Offer>();

                    foreach (JsonElement offer in appData.RootElement.GetProperty("Offers").EnumerateArray())
                    {
                        offersList.Add(new Offer((ILogger<CoreLog>)Log, offer));
                    }

                    Offers = offersList.ToArray();

                    List<Reflection> reflectionsList = new List<Reflection>();

                    foreach (JsonElement reflection in appData.RootElement.GetProperty("ReflectionTemplates").EnumerateArray())
                    {
                        reflectionsList.Add(new Reflection((ILogger<CoreLog>)Log, reflection));
                    }

                    ReflectionTemplates = reflectionsList.ToArray();

                    var onboardingitem = new List<OnboardingItem>();

                    foreach (JsonElement item in appData.RootElement.GetProperty("Onboarding").EnumerateArray())
                    {
                        onboardingitem.Add(new OnboardingItem((ILogger<CoreLog>)Log, item));
                    }

                    OnboardingItems = onboardingitem.ToArray();
                }
                // This point is reached only after every section has parsed. The using block has
                // already disposed the JsonDocument, so content constructors must not keep
                // JsonElement references for later use.
                return null;
            }
            catch (Exception ex)
            {
                // Problem with JSON
                return ex;
            }
        }

        // # METHODS


        // ## STEPS
        // Update a Step
        public async Task<Result<UserData>> UpdateStep(string stepId, int? points, CancellationToken cancellationToken)
        {
            // On success the API's fresh UserData replaces App.UserData. On error the global user
            // data is left as it was, and the caller sees the error in the returned result. Every
            // Result<UserData> method below follows the same pattern.
            var result = await APIClient.UpdateStep(stepId, points, cancellationToken);

            if (result.Error == null)
            {
                App.UserData = result.Value;
            }

            return result;
        }

        // Restart a Step Timer.
        // Restarting a Step Timer is required when restarting a module.
        public async Task<Result<UserData>> RestartStepTimer(String stepId, CancellationToken cancellationToken)
        {
            var result = await APIClient.RestartStepTimer(stepId, cancellationToken);

            if (result.Error == null)
            {
                App.UserData = result.Value;
            }

            return result;
        }

        // Send submitted Reflections (Or Action Result)
        public async Task<Result<UserData>> SumbitReflections(
            bool isAction,
            UserReflection[] userReflections,
            CancellationToken cancellationToken)
        {
            // isAction and the full reflection array are forwarded in a single API call.
            var result = await APIClient.SumbitReflections(isAction, userReflections, cancellationToken);

            if (result.Error == null)
            {
                App.UserData = result.Value;
            }

            return result;
        }

        // Delete Action Reflection
        public async Task<Result<UserData>>
            DeleteActionReflection(String[] ids, CancellationToken cancellationToken)
        {
            // Takes an array of ids, so several action reflections are removed in one request.
            var result =
                await APIClient.DeleteActionReflection(ids, cancellationToken);

            if (result.Error == null)
            {
                App.UserData = result.Value;
            }

            return result;
        }

        // Sumbit Notes
        public async Task<Result<UserData>> SumbitNote(
            UserNote note,
            CancellationToken cancellationToken)
        {
            var result = await APIClient.SumbitNote(note, cancellationToken);

            if (result.Error == null)
            {
                App.UserData = result.Value;
            }

            return result;
        }

        public async Task<Result<UserData>> DeleteNote(
            String id,
            CancellationToken cancellationToken)
        {
            // Removes a single note by id; as with the other mutators, App.UserData changes only
            // when the API reports no error.
            var result = await APIClient.DeleteNote(id, cancellationToken);

            if (result.Error == null)
            {
                App.UserData = result.Value;
            }

            return result;
        }



        public async Task<Result<UserData>> SubmitOnboardingAnswers(
            IQuestion[] answeredQuestions,
            CancellationToken cancellationToken)
        {
            // The answered questions are forwarded as an IQuestion array, the same interface type
            // used for SignUpQuestions.
            var result = await APIClient.SubmitOnboardingAnswers(answeredQuestions, cancellationToken);

            if (result.Error == null)
            {
                App.UserData = result.Value;
            }

            return result;
        }

        public async Task<Result<UserData>> SubmitStrengths(string[] strengthIds, CancellationToken cancellationToken)
        {
            var result = await APIClient.SubmitStrengths(strengthIds, cancellationToken);

            if (result.Error == null)
            {
                App.UserData = result.Value;
            }

            return result;
        }


        /// <summary>
        /// Returns the API's bool directly; neither this method nor ResendEmailValidation stores
        /// any user data.
        /// </summary>
        public async Task<bool> RequestForgotPasswordEmail(string email, CancellationToken cancellationToken)
        {
            return await APIClient.RequestForgotPasswordEmail(email, cancellationToken);
        }

        public async Task<Result<UserData>>
            UpdateUserDetails(String username, String email, String password,
                CancellationToken cancellationToken)
        {
            // Username, email and password are forwarded together in one call, and App.UserData is
            // replaced only on success.
            var result = await APIClient.UpdateUserDetails(username, email, password, cancellationToken);

            if (result.Error == null)
            {
                App.UserData = result.Value;
            }

            return result;
        }

        /// <summary>
        /// Returns the API's string as it is; this method and the code methods below leave
        /// App.UserData untouched.
        /// </summary>
        public async Task<string> GetHashForString(string str, CancellationToken cancellationToken)
        {
            return await APIClient.GetHashForString(str, cancellationToken);
        }

        public async Task<Result<UserData>> UpsertDeviceToken(string deviceID, string platform, string deviceTokenString,
            CancellationToken cancellationToken)
        {
            // Device id, platform and token string are passed in that order, and a successful
            // upsert also refreshes App.UserData.
            var result = await APIClient.UpsertDeviceToken(deviceID, platform, deviceTokenString, cancellationToken);

            if (result.Error == null)
            {
                App.UserData = result.Value;
            }

            return result;
        }

        public async Task<bool> ResendEmailValidation(string email, CancellationToken cancellationToken)
        {
            return await APIClient.ResendEmailValidation(email, cancellationToken);
        }

        /// <summary>
        /// RedeemCode and VerifyCode both forward the code and return the API client's string
        /// unchanged.
        /// </summary>
        public async Task<string> RedeemCode(string code, CancellationToken cancellationToken)
        {
            return await APIClient.RedeemCode(code, cancellationToken);
        }

        public async Task<string> VerifyCode(string code, CancellationToken cancellationToken)
        {
            return await APIClient.VerifyCode(code, cancellationToken);
        }
    }
}
