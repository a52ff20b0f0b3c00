// Stand-in for the app's web API: the endpoints APIClient and AppData call, plus a LogDNA ingestion stand-in, on 127.0.0.1.
using System.IO.Compression;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Pelnetix.Server
{
    /// <summary>
    /// Paths as APIClient builds them: {base}{version}/... without a user and {base}user/{version}/... with one (token=),
    /// any version segment, key= on both. PUT users carries no token, so sign-in and sign-up also set a session cookie,
    /// which the app's HttpClient sends back.
    /// </summary>
    public static class ServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        const string SessionCookie = "pelnetix_session";
        /// <summary>Where the data files' pictures stand; this server serves each of them, at its own address, as a blank picture.</summary>
        const string PictureAddress = "https://example.com/images/";

        public static void Main(string[] args) => Build(args).Run();

        /// <summary>Starts the server in-process on url (port 0 picks a free port; app.Urls then tells it). Dispose or StopAsync ends it.</summary>
        public static WebApplication Start(string url)
        {
            var app = Build(["--urls", url]);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>The store of a started server, for tests and host checks.</summary>
        public static ServerStore Store(this WebApplication app) => app.Services.GetRequiredService<ServerStore>();

        static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var store = new ServerStore(Path.Combine(AppContext.BaseDirectory, "Data"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();

            // Without a user.
            app.MapGet("/{v}/appdata.json", (HttpContext c, string v) => Keyed(c, () => Results.Text(Pictures(c, store.AppDataJson), "application/json")));
            app.MapPost("/{v}/users/add", (HttpContext c, string v) => WithBody(c, store, body =>
            {
                string email = (string)body["email"], password = (string)body["password"], username = (string)body["username"];
                if (!ServerStore.IsValidEmail(email))
                    return Message(400, "Please enter a valid e-mail address.");
                if (store.FindByEmail(email) != null)
                    return Message(409, "An account with this e-mail address already exists.");
                if (string.IsNullOrEmpty(password))
                    return Message(400, "Please enter a password.");
                if (c.Request.Query.ContainsKey("simulate"))
                    return Message(200, "OK");
                return SignedIn(c, store, store.AddUser(email, password, username ?? ""));
            }));
            app.MapPost("/{v}/users/auth", (HttpContext c, string v) => WithBody(c, store, body =>
            {
                var user = store.FindByEmail((string)body["email"]);
                if (user == null || (string)user.Data["user"]["password"] != ServerStore.Hash((string)body["password"] ?? ""))
                    return Message(401, "No user matching the supplied credentials could be found.");
                return SignedIn(c, store, user);
            }));
            app.MapPost("/{v}/users/forgot", (HttpContext c, string v) => WithBody(c, store, body =>
            {
                var user = store.FindByEmail((string)body["email"]);
                if (user == null)
                    return Message(404, "No account uses this e-mail address.");
                store.Outbox.Add((user.Email, "password_reset"));
                return Message(200, "A password reset e-mail has been sent.");
            }));
            app.MapPut("/{v}/users", (HttpContext c, string v) => WithBody(c, store, body =>
            {
                var token = c.Request.Cookies[SessionCookie] ?? (string)c.Request.Query["token"];
                if (token == null || !store.Tokens.TryGetValue(token, out var user))
                    return Message(401, "Please sign in again.");
                var account = user.Data["user"];
                if (body["email"] is JsonNode emailNode)
                {
                    var email = (string)emailNode;
                    if (!ServerStore.IsValidEmail(email))
                        return Message(400, "Please enter a valid e-mail address.");
                    if (store.FindByEmail(email) is { } other && other != user)
                        return Message(409, "An account with this e-mail address already exists.");
                    account["email"] = email;
                }
                if (body["password"] is JsonNode password)
                {
                    if (string.IsNullOrEmpty((string)password))
                        return Message(400, "Please enter a password.");
                    account["password"] = ServerStore.Hash((string)password);
                }
                if (body["username"] is JsonNode username)
                    account["username"] = (string)username;
                return Message(200, "Your details have been updated.");
            }));
            app.MapGet("/{v}/passwordhash/{**text}", (HttpContext c, string v, string text) => Keyed(c, () => Results.Text(ServerStore.Hash(text ?? ""))));
            app.MapPost("/{v}/verify_partner_code", (HttpContext c, string v) => WithBody(c, store, body =>
                store.CheckPartnerCode((string)body["code"]) is string error ? Message(404, error) : Message(200, "This code is valid.")));
            app.MapGet("/developer/healthCheck/transaction", () => Results.Text("1"));
            var picture = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "placeholder.png"));
            app.MapGet("/images/{**path}", () => Results.File(picture, "image/png"));

            // With a user (token=); each answers with the user's whole data, or a message when it fails.
            app.MapGet("/user/{v}/data", (HttpContext c, string v) => ForUser(c, store, (user, _) => Done(c, user, null)));
            app.MapGet("/user/{v}/complete_step/{stepId}/{points?}", (HttpContext c, string v, string stepId, int? points) =>
                ForUser(c, store, (user, _) => Done(c, user, store.UpdateStep(user, stepId, points))));
            app.MapGet("/user/{v}/restart_timer/{stepId}", (HttpContext c, string v, string stepId) => ForUser(c, store, (user, _) => Done(c, user, store.RestartTimer(user, stepId))));
            app.MapPost("/user/{v}/action", (HttpContext c, string v) => ForUser(c, store, (user, body) => { store.AddReflections(user, true, body.AsArray()); return Done(c, user, null); }, true));
            app.MapPost("/user/{v}/reflection", (HttpContext c, string v) => ForUser(c, store, (user, body) => { store.AddReflections(user, false, body.AsArray()); return Done(c, user, null); }, true));
            app.MapPost("/user/{v}/action_reflection/delete/{ids?}", (HttpContext c, string v, string? ids) => ForUser(c, store, (user, _) =>
            {
                var gone = (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                foreach (var key in new[] { "actions", "reflections" })
                    foreach (var entry in user.Data[key].AsArray().Where(e => gone.Contains((string)e["id"])).ToList())
                        user.Data[key].AsArray().Remove(entry);
                return Done(c, user, null);
            }));
            app.MapPost("/user/{v}/note", (HttpContext c, string v) => ForUser(c, store, (user, body) => { store.SaveNote(user, body.AsObject()); return Done(c, user, null); }, true));
            app.MapPost("/user/{v}/note_delete/{id}", (HttpContext c, string v, string id) => ForUser(c, store, (user, _) =>
            {
                var notes = user.Data["notes"].AsArray();
                var note = notes.FirstOrDefault(n => (string)n["id"] == id);
                if (note == null)
                    return Message(404, "No such note.");
                notes.Remove(note);
                return Done(c, user, null);
            }));
            app.MapPost("/user/{v}/save/quiz", (HttpContext c, string v) => ForUser(c, store, (user, body) =>
            {
                // The shape SignUpQuestion reads: "id":{"title":{"answer":"",...}}.
                if (body.AsObject().Any(q => q.Value is not JsonObject title || title.Count != 1 || title.First().Value is not JsonObject))
                    return Message(400, "The answers are not in the expected form.");
                user.Data["quiz"] = body;
                return Done(c, user, null);
            }, true));
            app.MapPost("/user/{v}/save/strengths", (HttpContext c, string v) => ForUser(c, store, (user, body) =>
            {
                var all = store.AppData["Strengths"].AsArray();
                var chosen = body.AsArray().Select(id => all.FirstOrDefault(s => (string)s["id"] == id.ToString())).ToList();
                if (chosen.Contains(null))
                    return Message(400, "Unknown strength.");
                user.Data["strengths"] = new JsonArray(chosen.Select(s => s.DeepClone()).ToArray());
                return Done(c, user, null);
            }, true));
            app.MapPost("/user/{v}/save/notification_token", (HttpContext c, string v) => ForUser(c, store, (user, body) =>
            {
                user.DeviceTokens[(string)body["deviceId"] ?? ""] = body.AsObject();
                return Done(c, user, null);
            }, true));
            app.MapGet("/user/{v}/resend_validation", (HttpContext c, string v) => ForUser(c, store, (user, _) =>
            {
                store.Outbox.Add((user.Email, "validation"));
                return Results.Json(new { email_sent = true });
            }));
            app.MapPost("/user/{v}/partner_code", (HttpContext c, string v) => ForUser(c, store, (user, body) =>
            {
                var code = (string)body["code"];
                if (store.CheckPartnerCode(code) is string error)
                    return Message(404, error);
                store.AttachPartner(user, store.FindPartner(code));
                return Message(200, "Your code has been redeemed.");
            }, true));
            // No store can be asked here, so no receipt is ever verified and nothing is unlocked.
            app.MapPost("/user/{v}/iap/{platform}", (HttpContext c, string v) => ForUser(c, store, (user, _) => Message(400, "The purchase could not be verified.")));

            // LogDNA ingestion stand-in.
            app.MapPost("/logs/ingest", async (HttpRequest request) =>
            {
                var buffer = new MemoryStream();
                await request.Body.CopyToAsync(buffer);
                var bytes = buffer.ToArray();
                if (bytes.Length > 1 && bytes[0] == 0x1f && bytes[1] == 0x8b)
                    bytes = await new StreamContent(new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress)).ReadAsByteArrayAsync();
                JsonArray lines;
                try { lines = JsonNode.Parse(bytes)["lines"].AsArray(); }
                catch (Exception) { return Message(400, "Malformed request."); }
                lock (store)
                    store.LogLines.AddRange(lines.Select(l => l.DeepClone()));
                return Results.Json(new { status = "ok" });
            });
            // LogDNA offers no read-back at its ingestion address. Here a GET returns a copy of
            // every line received so far, wrapped as {"lines":[...]}.
            app.MapGet("/logs/ingest", () => { lock (store) return Results.Text(new JsonObject { ["lines"] = new JsonArray(store.LogLines.Select(l => l.DeepClone()).ToArray()) }.ToJsonString(), "application/json"); });
            return app;
        }

        static IResult Message(int status, string message) => Results.Json(new { message }, statusCode: status);

        static IResult Keyed(HttpContext c, Func<IResult> handle) =>
            string.IsNullOrEmpty(c.Request.Query["key"]) ? Message(401, "Missing API key.") : handle();

        static IResult SignedIn(HttpContext c, ServerStore store, ServerUser user)
        {
            var token = store.IssueToken(user);
            c.Response.Cookies.Append(SessionCookie, token, new CookieOptions { HttpOnly = true, Path = "/" });
            return Results.Json(new { token });
        }

        static async Task<JsonNode> ReadBody(HttpContext c)
        {
            try { return JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()); }
            catch (Exception) { return null; }
        }

        static async Task<IResult> WithBody(HttpContext c, ServerStore store, Func<JsonObject, IResult> handle)
        {
            var body = await ReadBody(c);
            return Keyed(c, () => Locked(store, () => body is JsonObject o ? handle(o) : Message(400, "Malformed request.")));
        }

        static async Task<IResult> ForUser(HttpContext c, ServerStore store, Func<ServerUser, JsonNode, IResult> handle, bool hasBody = false)
        {
            var body = hasBody ? await ReadBody(c) : null;
            return Keyed(c, () => Locked(store, () =>
                !store.Tokens.TryGetValue((string)c.Request.Query["token"] ?? "", out var user) ? Message(401, "Please sign in again.")
                : hasBody && body == null ? Message(400, "Malformed request.")
                : handle(user, body)));
        }

        static IResult Done(HttpContext c, ServerUser user, string error) => error == null ? UserData(c, user) : Message(400, error);

        static IResult UserData(HttpContext c, ServerUser user) => Results.Text(Pictures(c, user.Data.ToJsonString()), "application/json");

        /// <summary>The JSON with each picture address pointed at this server, as the request reached it.</summary>
        static string Pictures(HttpContext c, string json) => json.Replace(PictureAddress, $"{c.Request.Scheme}://{c.Request.Host}/images/");

        static IResult Locked(ServerStore store, Func<IResult> handle)
        {
            lock (store)
            {
                try { return handle(); }
                catch (Exception e) when (e is InvalidOperationException or FormatException or NullReferenceException or KeyNotFoundException)
                {
                    return Message(400, "Malformed request.");
                }
            }
        }
    }
}
