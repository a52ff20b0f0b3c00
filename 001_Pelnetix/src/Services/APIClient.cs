/*
 * Wraps every call the app makes to its backend over one shared HttpClient: sign-up and login,
 * fetching and changing user data, account upkeep, partner codes, and in-app purchase receipts.
 * Sign-up and login store the credentials in Settings and keep the returned session token in a
 * field. Every user-scoped URL then carries that token as a query parameter, so one of them must
 * succeed before the other user calls. Most methods build a JSON body or path, send, log the raw
 * response, parse it, and return either a new UserData built from the response root or an error
 * with a user-facing message. The purchase methods build platform-specific bodies and hand them to
 * one private sender that throws on failure.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using HttpMethod = System.Net.Http.HttpMethod;
using Microsoft.Extensions.Logging;
using WelbeBex.Xplat;
using System;
using Pelnetix.Models;

namespace Pelnetix.Services
{
    /// <summary>
    /// Each request method creates its own request or content object, but all of them go through
    /// the single client created in the constructor, so default headers set there apply to every
    /// call.
    /// </summary>
    public class APIClient : IAPIClient
    {
        readonly HttpClient client;
        /// <summary>
        /// Session token, written only by ExecuteSignUpAsync and LoadUserAsync from the "token"
        /// property of their responses. Until one of them succeeds it is null, and the interpolated
        /// URLs then end in an empty "token=" parameter.
        /// </summary>
        string Token;
        /// <summary>
        /// Appended as the "key" query parameter to every endpoint URL in this class except the
        /// transaction health check.
        /// </summary>
        const string APIKey = "YOUR_API_KEY";
        /// <summary>
        /// The logger must be an ILogger&lt;CoreLog&gt;. Log is assigned only here, so the later
        /// casts of Log back to ILogger&lt;CoreLog&gt; (used when building AppData and UserData)
        /// always succeed.
        /// </summary>
        public APIClient(ILogger<CoreLog> log, ISettings settings)
        {
            Log = log;
            Settings = settings;
            client = new HttpClient();
            // Two Accept entries are sent with every request, so the server may answer with either
            // JSON or HTML. The JSON parsing in each method decides what happens with an HTML
            // body.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/html"));           
        }

        /// <summary>
        /// Kept as the general ILogger interface, and cast back to the constructor's concrete type
        /// wherever a model needs it.
        /// </summary>
        ILogger Log { get; }
        ISettings Settings { get; }

        /// <summary>
        /// App data loads itself from the server's appdata.json; its load error, if any, comes back
        /// with it.
        /// </summary>
        public async Task<Result<IAppData>> LoadAppDataAsync(CancellationToken cancellationToken)
        {
            // AppData gets this client so it can fetch its own data. LoadAsync's return value
            // (null or an error) becomes the error part of the Result, while the AppData object is
            // returned even when loading failed.
            var appData = new AppData((ILogger<CoreLog>)Log, this);
            return new Result<IAppData>(appData, await appData.LoadAsync(cancellationToken));
        }

        /// <summary>
        /// Registers a new account and, unless simulating, signs the user in and returns their
        /// fetched data. Sending and reading the response happen outside the try block, so network
        /// failures propagate to the caller as exceptions rather than as a failed Result.
        /// </summary>
        public async Task<Result<UserData>> ExecuteSignUpAsync(SignUp signUp, bool simulation, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of ExecuteSignUpAsync method.");

            var bodyJson = new JSONObject();
            bodyJson.SetString("email", signUp.Email ?? "");
            bodyJson.SetString("password", signUp.Password ?? "");
            bodyJson.SetString("username", signUp.Name ?? "");

            var body = new StringContent(bodyJson.ToJSONString(), Encoding.UTF8, "application/json");

            // With simulation true the query becomes "?simulate&key=...", otherwise "?key=...".
            // The key parameter always follows, so both forms stay well formed.
            string simulatePath = simulation ? "?simulate&" : "?";
            string url = $"{BuildConfig.APIBaseURL}{BuildConfig.APIVersion}/users/add{simulatePath}key={APIKey}";
            Log.Info($"HTTPClient - ExecuteSignUpAsync method. Posting to {url}");
            var httpRequestMessage = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
                Content = body
            };
            var response = await client.SendAsync(httpRequestMessage);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - ExecuteSignUpAsync method. Response string: {responseString}");
            try
            {
                // Parsing happens before the status check, so a body that is not JSON sends even a
                // success response into the catch block with the generic message.
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    // A successful simulated sign-up stores no credentials and no token, and
                    // returns the UserData already held by App instead of asking the server.
                    if (simulation)
                    {
                        return new Result<UserData>(App.UserData, null);
                    }
                    // Credentials are saved before the token is read. If the "token" property is
                    // missing, GetProperty throws into the catch block, but Settings already hold
                    // the new email and password.
                    Settings.Email = signUp.Email;
                    Settings.Password = signUp.Password;
                    Token = result.RootElement.GetProperty("token").GetString();
                    // The final result is whatever the user-data fetch returns, so a sign-up can
                    // succeed on the server and still yield a failed Result here if that fetch
                    // fails.
                    return await GetUserData(cancellationToken);
                }
                else
                {
                    // The server's "message" field becomes the user-facing error. A missing
                    // "message" key throws KeyNotFoundException, which the catch below turns into
                    // the generic message.
                    var dictionary = JsonSerializer.Deserialize<Dictionary<string, object>>(responseString);
                    var error_message = dictionary["message"].ToString();
                    return new Result<UserData>(null, new Exception(error_message));
                }

            }
            catch
            {
                return new Result<UserData>(null, new Exception("An unknown error occurred. Please try again."));
            }
        }

        /// <summary>
        /// Logs in with an email and password. On success it stores both in Settings, keeps the
        /// session token and chains into GetUserData. Both a non-success status and an unparsable
        /// or token-less body yield the same "no matching user" error.
        /// </summary>
        public async Task<Result<UserData>> LoadUserAsync(string email, string password, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of LoadUserAsync method.");

            var bodyJson = new JSONObject();
            bodyJson.SetString("email", email ?? "");
            bodyJson.SetString("password", password ?? "");

            var body = new StringContent(bodyJson.ToJSONString(), Encoding.UTF8, "application/json");

            string url = $"{BuildConfig.APIBaseURL}{BuildConfig.APIVersion}/users/auth?key={APIKey}";
            Log.Info($"HTTPClient - LoadUserAsync method. Posting to {url}");

            // Unlike sign-up, this uses PostAsync directly. A failure to connect is thrown before
            // the try block and reaches the caller as an exception.
            var response = await client.PostAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - LoadUserAsync method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);
                if (response.IsSuccessStatusCode)
                {
                    // Settings are updated only after a success status, so a failed login leaves
                    // the previously stored credentials in place.
                    Settings.Email = email;
                    Settings.Password = password;
                    Token = result.RootElement.GetProperty("token").GetString();
                    return await GetUserData(cancellationToken);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("No user matching the supplied credentials could be found."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("No user matching the supplied credentials could be found."));
            }
        }

        /// <summary>
        /// Fetches the current user's data using the stored Token. ExecuteSignUpAsync and
        /// LoadUserAsync call it right after setting the token, and it can be called again later to
        /// refresh.
        /// </summary>
        public async Task<Result<UserData>> GetUserData(CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of GetUserData method.");

            // User-scoped endpoints put "user/" before the version segment (base + "user/" +
            // version + "/data"), whereas account endpoints such as login use base + version +
            // "/users/...". Callers building new URLs must pick the matching form.
            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/data?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - GetUserData method. Posting {url}");
            var httpRequestMessage = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url)
            };
            var response = await client.SendAsync(httpRequestMessage);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - GetUserData method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    // The whole response root is handed to UserData, which builds the user's state
                    // from it. The mutation methods below reuse this step because the server
                    // answers each change with the full user data.
                    return new Result<UserData>(new UserData((ILogger<CoreLog>)Log, result.RootElement), null);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("No user matching the supplied credentials could be found."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("No user matching the supplied credentials could be found."));
            }
        }

        /// <summary>
        /// Marks a step completed with a point value, or in progress when points is null, and
        /// returns the refreshed user data.
        /// </summary>
        public async Task<Result<UserData>> UpdateStep(string stepId, int? points, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of UpdateStep method.");

            // A null points interpolates as empty, leaving a trailing slash: stepId "s1" with
            // points 5 gives ".../complete_step/s1/5?key=...", while points null gives
            // ".../complete_step/s1/?key=...".
            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/complete_step/{stepId}/{points}?key={APIKey}&token={Token}";
            // Only the log text depends on points. The request itself differs only in the path
            // segment built above.
            var logMessage = points != null ? "Changing step status to Completed" : "Changing step status to in progress";
            Log.Info($"HTTPClient - UpdateStep method. Posting {url}\n{logMessage}");
            var httpRequestMessage = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url)
            };
            var response = await client.SendAsync(httpRequestMessage);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - UpdateStep method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    return new Result<UserData>(new UserData((ILogger<CoreLog>)Log, result.RootElement), null);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("Could not update this step, please try again."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("Could not update this step, please try again."));
            }
        }

        /// <summary>
        /// GET request with the step id in the path. The server's reply is parsed into a fresh
        /// UserData, just like the other mutations.
        /// </summary>
        public async Task<Result<UserData>> RestartStepTimer(string stepId, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of RestartStepTimer method.");

            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/restart_timer/{stepId}?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - RestartStepTimer method. Posting {url}");
            var httpRequestMessage = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url)
            };
            var response = await client.SendAsync(httpRequestMessage);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - RestartStepTimer method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    return new Result<UserData>(new UserData((ILogger<CoreLog>)Log, result.RootElement), null);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("Could not restart the timer of this step, please try again."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("Could not restart the timer of this step, please try again."));
            }
        }

        /// <summary>
        /// Posts a batch of reflections to either the "action" or the "reflection" endpoint,
        /// depending on isAction.
        /// </summary>
        public async Task<Result<UserData>> SumbitReflections(bool isAction, UserReflection[] userReflections, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of SumbitReflections method.");

            string reflectionType = isAction ? "action" : "reflection";

            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/{reflectionType}?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - SumbitReflections method. Posting {url}");

            // Builds a JSON array by hand from each item's own JSON text. With two reflections the
            // body is "[" + r0 + "," + r1 + "]", and an empty array gives "[]". Each GetJSONString
            // result must therefore be a complete JSON value.
            string jsonString = "[";
            for (int i = 0; i < userReflections.Length; i++)
            {
                jsonString += userReflections[i].GetJSONString();
                jsonString += i != userReflections.Length - 1 ? "," : "";
            }
            jsonString += "]";

            var body = new StringContent(jsonString, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - SumbitReflections method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    return new Result<UserData>(new UserData((ILogger<CoreLog>)Log, result.RootElement), null);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("Could not submit this action, please try again."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("Could not submit this action, please try again."));
            }
        }

        /// <summary>
        /// Deletes several actions or reflections in one request by putting all their ids in the
        /// path.
        /// </summary>
        public async Task<Result<UserData>> DeleteActionReflection(string[] ids, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of DeleteActionReflection method.");

            // Ids are joined with commas into one path segment: {"4","9"} gives
            // ".../action_reflection/delete/4,9?key=...". An empty array leaves
            // ".../delete/?key=...".
            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/action_reflection/delete/{string.Join(",", ids)}?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - DeleteActionReflection method. Posting {url}");

            // The request carries an empty body with a JSON content type, since the ids travel in
            // the URL.
            var body = new StringContent("", Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - DeleteActionReflection method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    return new Result<UserData>(new UserData((ILogger<CoreLog>)Log, result.RootElement), null);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("Could not delete this action/reflection, please try again."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("Could not delete this action/reflection, please try again."));
            }
        }

        /// <summary>
        /// Posts a single note and returns the refreshed user data. Its log lines and error text
        /// reuse the wording of the reflection and action calls.
        /// </summary>
        public async Task<Result<UserData>> SumbitNote(UserNote note, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of SumbitNote method.");

            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/note?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - SumbitReflections method. Posting {url}");
            // The note serialises itself; the resulting string is sent unchanged as the request
            // body.
            var body = new StringContent(note.GetJSONString(), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - SumbitReflections method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    return new Result<UserData>(new UserData((ILogger<CoreLog>)Log, result.RootElement), null);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("Could not submit this action, please try again."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("Could not submit this action, please try again."));
            }
        }

        /// <summary>
        /// Removes one note by id, which is placed in the path. Like the other deletes it posts an
        /// empty JSON body.
        /// </summary>
        public async Task<Result<UserData>> DeleteNote(string id, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of DeleteNote method.");

            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/note_delete/{id}?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - DeleteNote method. Posting {url}");

            var body = new StringContent("", Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - DeleteNote method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    return new Result<UserData>(new UserData((ILogger<CoreLog>)Log, result.RootElement), null);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("Could not delete this note, please try again."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("Could not delete this note, please try again."));
            }
        }

        /// <summary>
        /// Saves onboarding quiz answers and returns the refreshed user data.
        /// </summary>
        public async Task<Result<UserData>> SubmitOnboardingAnswers(IQuestion[] answeredQuestions, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of SubmitOnboardingAnswers method.");

            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/save/quiz?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - SubmitOnboardingAnswers method. Posting {url}");

            // Fragments are joined inside braces rather than brackets: two questions give "{" + q0
            // + "," + q1 + "}". For a valid JSON object, each question's GetJSONString must
            // produce a name/value member, not a whole object. No answers give "{}".
            string jsonString = "{";
            for (int i = 0; i < answeredQuestions.Length; i++)
            {
                jsonString += answeredQuestions[i].GetJSONString();
                jsonString += i != answeredQuestions.Length - 1 ? "," : "";
            }
            jsonString += "}";

            var body = new StringContent(jsonString, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - SubmitOnboardingAnswers method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    return new Result<UserData>(new UserData((ILogger<CoreLog>)Log, result.RootElement), null);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("Could not submit this action, please try again."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("Could not submit this action, please try again."));
            }
        }

        /// <summary>
        /// Saves the chosen strengths. The first log line reuses the onboarding method's name,
        /// while the later lines name this method.
        /// </summary>
        public async Task<Result<UserData>> SubmitStrengths(string[] strengthIds, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of SubmitOnboardingAnswers method.");

            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/save/strengths?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - SubmitStrengths method. Posting {url}");

            // Ids are inserted without quotes, so each must already be a JSON literal such as a
            // number: {"3","7"} gives "[3,7]". A non-numeric id like "abc" would make the body
            // invalid JSON.
            string jsonString = "[";
            for (int i = 0; i < strengthIds.Length; i++)
            {
                jsonString += strengthIds[i];
                jsonString += i != strengthIds.Length - 1 ? "," : "";
            }
            jsonString += "]";

            var body = new StringContent(jsonString, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - SubmitStrengths method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    return new Result<UserData>(new UserData((ILogger<CoreLog>)Log, result.RootElement), null);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("Could not submit strengths, please try again."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("Could not submit strengths, please try again."));
            }
        }

        /// <summary>
        /// Asks the server to send a password-reset email. The only signal back is whether the
        /// status code was a success; the response body is logged but not inspected.
        /// </summary>
        public async Task<bool> RequestForgotPasswordEmail(string email, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of RequestForgotPasswordEmail method.");

            var bodyJson = new JSONObject();
            bodyJson.SetString("email", email ?? "");

            var body = new StringContent(bodyJson.ToJSONString(), Encoding.UTF8, "application/json");

            string url = $"{BuildConfig.APIBaseURL}{BuildConfig.APIVersion}/users/forgot?key={APIKey}";
            Log.Info($"HTTPClient - RequestForgotPasswordEmail method. Posting {bodyJson.ToJSONString()} to {url}");
            var response = await client.PostAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - RequestForgotPasswordEmail method. Response string: {responseString}");

            // Connection failures are not caught here and surface as exceptions from PostAsync or
            // ReadAsStringAsync.
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Changes any of username, email and password. A null argument means leave that field
        /// unchanged, and all three null sends an empty JSON object.
        /// </summary>
        public async Task<Result<UserData>> UpdateUserDetails(string username, string email, string password, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of UpdateUserDetails method.");

            // Only non-null fields are added, so the server receives exactly the fields being
            // changed.
            var bodyJson = new JSONObject();
            if (email != null)
            {
                bodyJson.SetString("email", email);
            }
            if (password != null)
            {
                bodyJson.SetString("password", password);
            }
            if (username != null)
            {
                bodyJson.SetString("username", username);
            }

            var body = new StringContent(bodyJson.ToJSONString(), Encoding.UTF8, "application/json");

            string url = $"{BuildConfig.APIBaseURL}{BuildConfig.APIVersion}/users?key={APIKey}";
            Log.Info($"HTTPClient - UpdateUserDetails method. Posting to {url}");
            var response = await client.PutAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - UpdateUserDetails method. Response string: {responseString}");

            // There is no JSON parsing on this path: the status code alone decides success, and a
            // failure carries only a generic message.
            if (response.IsSuccessStatusCode)
            {
                // Settings are updated only for values that changed, so the stored pair stays
                // usable for the re-login below.
                if (email != null)
                {
                    Settings.Email = email;
                }
                if (password != null)
                {
                    Settings.Password = password;
                }                
                // Logging in again with the stored credentials refreshes Token and returns current
                // user data. A new password therefore takes effect for the session immediately,
                // and a failed re-login makes the whole update report failure.
                return await LoadUserAsync(Settings.Email, Settings.Password, cancellationToken);
            }
            else
            {
                return new Result<UserData>(null, new Exception("An error has occured."));
            }
        }

        /// <summary>
        /// Asks the server to hash a string and returns the raw response body. Status codes are not
        /// checked, so an error page would come back as if it were the hash.
        /// </summary>
        public async Task<string> GetHashForString(string str, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of GetHashForString method.");

            // Uri.EscapeDataString encodes everything reserved, then "%2F" is turned back into
            // "/", so slashes in the input become path separators. For example "a/b c" becomes
            // "a/b%20c".
            var url = $"{BuildConfig.APIBaseURL}{BuildConfig.APIVersion}/passwordhash/{Uri.EscapeDataString(str).Replace("%2F", "/")}?key={APIKey}";
            // The logged URL stops at the endpoint path, so the string being hashed does not
            // appear in the log.
            Log.Info($"HTTPClient - GetHashForString method. Posting {BuildConfig.APIBaseURL}{BuildConfig.APIVersion}/passwordhash");
            var httpRequestMessage = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url)
            };
            var response = await client.SendAsync(httpRequestMessage);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Registers or updates this device's push notification token for the signed-in user and
        /// returns the refreshed user data.
        /// </summary>
        public async Task<Result<UserData>> UpsertDeviceToken(string deviceID, string platform, string deviceTokenString, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of UpsertDeviceToken method.");

            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/save/notification_token?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - UpsertDeviceToken method. Posting {url}");

            // The JSON is assembled by concatenation, with each value inserted between quotes as
            // given: "d1", "ios", "t" yields {"deviceId": "d1","platform":
            // "ios","deviceTokenString": "t"}. Values containing a quote or backslash would break
            // the JSON.
            var body = new StringContent("" + 
                "{" +
                "\"deviceId\": \"" + deviceID + "\"," +
                "\"platform\": \"" + platform + "\"," +
                "\"deviceTokenString\": \"" + deviceTokenString + "\"" +
                "}" + 
                "", Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - UpsertDeviceToken method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                if (response.IsSuccessStatusCode)
                {
                    return new Result<UserData>(new UserData((ILogger<CoreLog>)Log, result.RootElement), null);
                }
                else
                {
                    return new Result<UserData>(null, new Exception("Could not submit this token, please try again."));
                }
            }
            catch
            {
                return new Result<UserData>(null, new Exception("Could not submit this token, please try again."));
            }
        }

        /// <summary>
        /// Asks the server to resend the address-verification email. The email argument plays no
        /// part in the request; the user is identified by the session token.
        /// </summary>
        public async Task<bool> ResendEmailValidation(string email, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of ResendEmailValidation method.");

            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/resend_validation?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - ResendEmailValidation method to {url}");

            var response = await client.GetAsync(url);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - ResendEmailValidation method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                // The result comes from the body's "email_sent" field whatever the status code is.
                // A missing field, a non-boolean value or an unparsable body all end in the catch
                // and return false.
                return result.RootElement.GetProperty("email_sent").GetBoolean();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Redeems a partner code for the signed-in user. It returns null when the server accepts
        /// the code, and otherwise the server's error message.
        /// </summary>
        public async Task<string> RedeemCode(string code, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of RedeemCode method.");

            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/partner_code?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - RedeemCode method to {url}");

            var body = new JSONObject();
            // A null code sends an empty JSON object rather than a "code": null field.
            if (code != null)
            {
                body.SetString("code", code);
            }

            var message = new StringContent(body.ToJSONString(), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, message);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - RedeemCode method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                // "message" is read before the status is checked. If it is missing or not a
                // string, the catch returns null, the same value as a success.
                var errorString = result.RootElement.GetProperty("message").GetString();

                return response.IsSuccessStatusCode ? null : errorString;
            }
            catch
            {
                // Any parse or property failure is reported as null, which callers receive exactly
                // like an accepted code.
                return null;
            }
        }

        /// <summary>
        /// Same contract as RedeemCode, but the check needs no signed-in user. It goes to an
        /// account-level URL with only the key, so it can run before login.
        /// </summary>
        public async Task<string> VerifyCode(string code, CancellationToken cancellationToken)
        {
            Log.Info("HTTPClient - Start of VerifyCode method.");

            var url = $"{BuildConfig.APIBaseURL}{BuildConfig.APIVersion}/verify_partner_code?key={APIKey}";
            Log.Info($"HTTPClient - VerifyCode method to {url}");

            var body = new JSONObject();
            if (code != null)
            {
                body.SetString("code", code);
            }

            var message = new StringContent(body.ToJSONString(), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, message);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - VerifyCode method. Response string: {responseString}");
            try
            {
                var result = JsonDocument.Parse(responseString);

                var errorString = result.RootElement.GetProperty("message").GetString();

                // Null means the code was accepted. On a failure status the server's "message" is
                // returned for display.
                return response.IsSuccessStatusCode ? null : errorString;
            }
            catch
            {
                return null;
            }
        }

        #region SharedIAP
        /// <summary>
        /// Confirms the purchase endpoint is reachable before receipts are submitted. It returns
        /// normally when healthy and throws otherwise.
        /// </summary>
        public async Task TransactionHealthCheck()
        {
            var url = $"{BuildConfig.APIBaseURL}developer/healthCheck/transaction";
            Log.Info($"HTTPClient - TransactionHealthCheck method. Posting {url}");
            // The check uses its own 30-second timeout instead of a caller token. When it expires,
            // GetAsync throws a cancellation exception to the caller, and the source is not
            // disposed here.
            var cts = new CancellationTokenSource();
            cts.CancelAfter(TimeSpan.FromSeconds(30));
            var response = await client.GetAsync(url, cts.Token);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - TransactionHealthCheck method. Response string: {responseString}");
            // Healthy only when the status is a success and the body is exactly the text "1".
            // Surrounding whitespace or a JSON-quoted "1" counts as a failure.
            if (!response.IsSuccessStatusCode || responseString != "1")
            {
                throw new Exception("Transaction endpoint health check failed.");
            }
        }

        /// <summary>
        /// Apple one-off purchase: transaction id, product id and receipt data are sent. This body
        /// is identical to the subscription variant below, so the server can tell the two apart
        /// only by product.
        /// </summary>
        public async Task SubmitAppleTransaction(string productID, string transactionID, string receiptData)
        {
            var bodyJson = new JSONObject();
            bodyJson.SetString("transaction_identifier", transactionID);
            bodyJson.SetString("product_identifier", productID);
            bodyJson.SetString("receipt_data", receiptData);

            await SubmitIAP(bodyJson);
        }

        public async Task SubmitAppleSubscription(string productID, string transactionID, string receiptData)
        {
            var bodyJson = new JSONObject();
            bodyJson.SetString("transaction_identifier", transactionID);
            bodyJson.SetString("product_identifier", productID);
            bodyJson.SetString("receipt_data", receiptData);

            await SubmitIAP(bodyJson);
        }

        /// <summary>
        /// Same as the Apple transaction body plus a "level" field naming the level the purchase
        /// unlocks. The quest variant below adds "quest" instead.
        /// </summary>
        public async Task SubmitAppleLevelUnlock(string productID, string transactionID, string receiptData, string levelID)
        {
            var bodyJson = new JSONObject();
            bodyJson.SetString("transaction_identifier", transactionID);
            bodyJson.SetString("product_identifier", productID);
            bodyJson.SetString("receipt_data", receiptData);
            bodyJson.SetString("level", levelID);

            await SubmitIAP(bodyJson);
        }

        public async Task SubmitAppleQuestUnlock(string productID, string transactionID, string receiptData, string questID)
        {
            var bodyJson = new JSONObject();
            bodyJson.SetString("transaction_identifier", transactionID);
            bodyJson.SetString("product_identifier", productID);
            bodyJson.SetString("receipt_data", receiptData);
            bodyJson.SetString("quest", questID);

            await SubmitIAP(bodyJson);
        }

        /// <summary>
        /// Google purchases send the purchase token and order id in place of Apple's transaction id
        /// and receipt. The subscription variant builds the same fields.
        /// </summary>
        public async Task SubmitGoogleTransaction(string productID, string purchaseToken, string orderID)
        {
            var bodyJson = new JSONObject();
            bodyJson.SetString("purchase_token", purchaseToken);
            bodyJson.SetString("product_identifier", productID);
            bodyJson.SetString("order_identifier", orderID);

            await SubmitIAP(bodyJson);
        }

        public async Task SubmitGoogleSubscription(string productID, string purchaseToken, string orderID)
        {
            var bodyJson = new JSONObject();
            bodyJson.SetString("purchase_token", purchaseToken);
            bodyJson.SetString("product_identifier", productID);
            bodyJson.SetString("order_identifier", orderID);

            await SubmitIAP(bodyJson);
        }

        /// <summary>
        /// Google level unlock: the Google purchase fields plus "level". The quest variant swaps in
        /// "quest".
        /// </summary>
        public async Task SubmitGoogleLevelUnlock(string productID, string purchaseToken, string orderID, string levelID)
        {
            var bodyJson = new JSONObject();
            bodyJson.SetString("purchase_token", purchaseToken);
            bodyJson.SetString("product_identifier", productID);
            bodyJson.SetString("order_identifier", orderID);
            bodyJson.SetString("level", levelID);

            await SubmitIAP(bodyJson);
        }

        public async Task SubmitGoogleQuestUnlock(string productID, string purchaseToken, string orderID, string questID)
        {
            var bodyJson = new JSONObject();
            bodyJson.SetString("purchase_token", purchaseToken);
            bodyJson.SetString("product_identifier", productID);
            bodyJson.SetString("order_identifier", orderID);
            bodyJson.SetString("quest", questID);

            await SubmitIAP(bodyJson);
        }

        /// <summary>
        /// Shared sender for all eight purchase variants. It posts the prepared body to the
        /// user-scoped iap endpoint with the session token, so a user must be signed in.
        /// </summary>
        async Task SubmitIAP(JSONObject bodyJson)
        {
            Log.Info("HTTPClient - Start of SubmitIAP method.");

            var body = new StringContent(bodyJson.ToJSONString(), Encoding.UTF8, "application/json");
            var platform = "android";
            // The platform path segment is set inside this method, so every purchase variant posts
            // to the same URL whichever store built the body.
            var url = $"{BuildConfig.APIBaseURL}user/{BuildConfig.APIVersion}/iap/{platform}?key={APIKey}&token={Token}";
            Log.Info($"HTTPClient - SubmitIAP method. Posting {url}");
            var response = await client.PostAsync(url, body);
            var responseString = await response.Content.ReadAsStringAsync();
            Log.Debug($"HTTPClient - SubmitIAP method. Response string: {responseString}");
            // A success returns nothing and the body is only logged. Any non-success status
            // throws, with the status code included in the message.
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"Could not submit IAP transaction to server (error code {response.StatusCode}).");
            }
        }
        #endregion
    }
}
