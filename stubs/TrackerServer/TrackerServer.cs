// Stand-in for the tracker's own server, which cannot be had. It serves the routes the tracker
// core calls (login, tracker configuration, clock, manager mails, sync, device info, storage
// credentials, task events, work-time-matrix answers, base paths, hybrid work mode), the company
// site backend under /site (device agent mode, OS permissions) and the SignalR hub
// activity/realtimestatus.
// Its state lives in memory and every answer is computed from that state and the request: users
// and the configuration come from tracker-server.json, bearer tokens are random, received mails,
// events, time logs and device info are recorded for reading back. Subscription and trial are
// reported ended unless a caller of SetSubscriptionActive/SetTrialActive in this process sets them.
// Replies use ASP.NET Core's camelCase JSON, which the client's Newtonsoft models read by name.
// Console start: dotnet run --project stubs/TrackerServer -- --urls http://127.0.0.1:5080 [--settings copy-of-tracker-server.json]
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs.TrackerServer
{
    public class TrackerServer
    {
        private static readonly JsonNodeOptions CaseInsensitive = new JsonNodeOptions { PropertyNameCaseInsensitive = true };

        private readonly JsonObject _settings;
        private readonly List<TrackerUser> _users = new List<TrackerUser>();
        private readonly ConcurrentDictionary<string, TrackerUser> _tokens = new ConcurrentDictionary<string, TrackerUser>();
        private readonly ConcurrentDictionary<string, string> _resetCodes = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<Guid, Queue<DateTime>> _requestTimes = new ConcurrentDictionary<Guid, Queue<DateTime>>();
        private readonly List<JsonObject> _workTimeMatrixQuestions = new List<JsonObject>();
        private readonly List<Received> _mails = new List<Received>();
        private readonly List<Received> _events = new List<Received>();
        private readonly List<Received> _timeLogs = new List<Received>();
        private readonly List<Received> _deviceInfos = new List<Received>();
        private readonly List<Received> _workTimeMatrixAnswers = new List<Received>();
        private readonly List<Received> _storageTokens = new List<Received>();
        private readonly List<Received> _timerSyncs = new List<Received>();
        private readonly List<Received> _workModes = new List<Received>();
        private readonly List<Received> _siteReports = new List<Received>();
        private volatile bool _subscriptionActive;
        private volatile bool _trialActive;

        public TrackerServer(string settingsPath = null)
        {
            settingsPath ??= Path.Combine(AppContext.BaseDirectory, "tracker-server.json");
            _settings = JsonNode.Parse(File.ReadAllText(settingsPath), CaseInsensitive).AsObject();
            foreach (var user in _settings["users"]?.AsArray() ?? new JsonArray())
            {
                _users.Add(user.Deserialize<TrackerUser>(JsonSerializerOptions.Web));
            }
            RequestsPerMinute = _settings["requestsPerMinute"]?.GetValue<int>() ?? 600;
        }

        public WebApplication App { get; private set; }

        public string Url => App.Urls.First();

        /// <summary>Requests one user may make in a sliding minute; beyond it the answer is 429 with Retry-After.</summary>
        public int RequestsPerMinute { get; set; }

        /// <summary>How far the server's clock (GetUtcTime) stands from this machine's; zero unless a test sets it.</summary>
        public TimeSpan ClockOffset { get; set; }

        public IReadOnlyList<Received> Mails => Snapshot(_mails);
        public IReadOnlyList<Received> Events => Snapshot(_events);
        public IReadOnlyList<Received> TimeLogs => Snapshot(_timeLogs);
        public IReadOnlyList<Received> DeviceInfos => Snapshot(_deviceInfos);
        public IReadOnlyList<Received> WorkTimeMatrixAnswers => Snapshot(_workTimeMatrixAnswers);
        public IReadOnlyList<Received> StorageTokens => Snapshot(_storageTokens);
        public IReadOnlyList<Received> TimerSyncs => Snapshot(_timerSyncs);
        public IReadOnlyList<Received> WorkModes => Snapshot(_workModes);
        /// <summary>What the company site backend (under /site) received: device agent modes and OS permissions.</summary>
        public IReadOnlyList<Received> SiteReports => Snapshot(_siteReports);
        public IReadOnlyList<TrackerUser> Users => Snapshot(_users);

        public static async Task Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var server = new TrackerServer(builder.Configuration["settings"]);
            server.Build(builder);
            await server.App.StartAsync();
            Console.WriteLine("Tracker server stand-in listening on " + server.Url);
            await server.App.WaitForShutdownAsync();
        }

        /// <summary>Starts the stand-in in this process on a free loopback port.</summary>
        public static async Task<TrackerServer> StartAsync(string settingsPath = null)
        {
            var server = new TrackerServer(settingsPath);
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Logging.ClearProviders();
            server.Build(builder);
            await server.App.StartAsync();
            return server;
        }

        public Task StopAsync() => App.StopAsync();

        public void SetSubscriptionActive(bool active) => _subscriptionActive = active;

        public void SetTrialActive(bool active) => _trialActive = active;

        /// <summary>Holds a work-time-matrix question for a user; the next sync hands it out until it is answered.</summary>
        public void AddWorkTimeMatrixQuestion(JsonObject question)
        {
            lock (_workTimeMatrixQuestions)
            {
                _workTimeMatrixQuestions.Add(question);
            }
        }

        private void Build(WebApplicationBuilder builder)
        {
            builder.Services.AddSingleton(this);
            builder.Services.AddSignalR();
            App = builder.Build();

            MapOpen("api/LoginApi/AuthoriseUserFromAgentAndAutoAssignDesktop", (body, _) => Login(body, null));
            MapOpen("api/LoginApi/AuthoriseUserForACompanyFromAgentAndAutoAssignDesktop", (body, _) => Login(body, Guid.TryParse((string)body["companyId"], out var c) ? c : null));
            App.MapGet("api/LoginApi/ForgotPassword", (string emailId) => Results.Json(SendResetCode(emailId, "ForgotPassword")));
            App.MapGet("api/LoginApi/ForgotPasswordForMobile", (string emailId) => Results.Json(SendResetCode(emailId, "ForgotPasswordForMobile")));
            MapOpen("api/LoginApi/UpdatePassword", (body, _) => UpdatePassword(body));
            App.MapGet("ActTracker/ActTrackerApi/GetUtcTime", () => Results.Json(Ok(DateTime.UtcNow + ClockOffset)));
            App.MapGet("/", () => "Tracker server stand-in");
            App.MapGet("site", () => "Tracker server stand-in: company site backend");
            App.MapGet("CompanyApiController/GetMasterDataConfiguration", (Guid companyId) => Results.Json(KnownCompany(companyId)
                ? Ok(new JsonObject { ["backendBasePath"] = Url + "/site" }) : Failed("Unknown company.")));
            App.MapGet("CorpdbApiController/GetCompanyBasePathsBasedOnCompanyId", (Guid companyId) => Results.Json(KnownCompany(companyId)
                ? Ok(Url) : Failed("Unknown company.")));
            MapOpen("site/api/Computers/UpsertDeviceAgentMode", (body, _) => SiteReport("UpsertDeviceAgentMode", body, (string)body["deviceId"]));
            MapOpen("site/api/Computers/UpsertDeviceOsPermissions", (body, _) => SiteReport("UpsertDeviceOsPermissions", body, (string)body["computerId"]));

            MapUser("api/LoginApi/AssignDeviceToUser", (user, body, _) => Record(_deviceInfos, "AssignDeviceToUser", user, body));
            MapUser("api/LoginApi/TrackerBearerTokenHealthCheck", (user, body, _) => Ok(true));
            MapUser("api/LoginApi/GetNewBearerTokenForTracker", (user, body, token) =>
            {
                _tokens.TryRemove(token, out _);
                return Ok(IssueToken(user));
            });
            MapUser("ActTracker/ActTrackerApi/GetTrackerConfigurationForAgent", (user, body, _) => Ok(Configuration(user)));
            MapUser("ActTracker/ActTrackerApi/UpsertSystemInformationInServer", (user, body, _) => Record(_deviceInfos, "UpsertSystemInformationInServer", user, body));
            MapUser("ActTracker/ActTrackerApi/GetAzureSASUri", (user, body, _) => StorageCredentials(user, body));
            MapUser("ActivityTracker/ActivityTrackerApi/UpsertTrackedActivitiesFromAgent", (user, body, _) => Record(_timeLogs, "UpsertTrackedActivitiesFromAgent", user, body));
            MapUser("ActTracker/ActTrackerApi/UpsertTaskTrackerEvents", (user, body, _) => Record(_events, "UpsertTaskTrackerEvents", user, body));
            MapUser("ActTracker/ActTrackerApi/GetTaskTrackerProjects", (user, body, _) => Ok(_settings["projects"]?.DeepClone() ?? new JsonArray()));
            MapUser("ActTracker/ActTrackerApi/WorkTimeMatrixAction", (user, body, _) => WorkTimeMatrixAction(user, body));
            MapUser("ActTracker/ActTrackerApi/GetTrackerSyncResponseValues", (user, body, _) => SyncResponseValues(user));
            MapUser("HybridWork/TrackerApi/TrackerApi/UpsertUserWorkModeStatus", (user, body, _) => Record(_workModes, "UpsertUserWorkModeStatus", user, body));
            MapUser("HybridWork/TrackerApi/TrackerApi/GetWorkModeAndHybridTypeForTracker", (user, body, _) =>
                Ok(WorkModes.LastOrDefault(x => x.UserId == user.UserId)?.Body?.DeepClone()), get: true);

            // Manager mails: recorded when the user has a manager to send them to.
            MapMail("ActTracker/ActTrackerApi/SendPauseStatusMailToManager", mail => new JsonObject { ["mailId"] = mail.Id, ["sentUtc"] = mail.ReceivedUtc });
            MapMail("ActTracker/ActTrackerApi/SendResumeStatusMailToManager", mail => true);
            MapMail("ActivityTracker/ActivityTrackerApi/SendIdleTimeEmailToManager", mail => mail.Id);
            MapMail("ActivityTracker/ActivityTrackerApi/SendSuspiciousEmailToManager", mail => mail.Id);
            MapMail("ActivityTracker/ActivityTrackerApi/SendSuspiciousTimeEmailToManager", mail => mail.Id);
            MapMail("ActivityTracker/ActivityTrackerApi/SendWorkStartEmailToManager", mail => mail.Id);
            MapMail("ActTracker/ActTrackerApi/SendLateAlertMailNotification", mail => mail.Id);
            MapMail("ActTracker/ActTrackerApi/SendNonProductiveAppUsageAlert", mail => mail.Id);
            MapMail("ActTracker/ActTrackerApi/SendActivityActionBehaviourRuleViolatedEmail", mail => true);
            MapMail("ActTracker/ActTrackerApi/SendInactivityPowerActionBehaviourRuleViolatedEmail", mail => mail.Id);
            MapMail("ActTracker/ActTrackerApi/SendInactivityPowerActionFailureEmail", mail => mail.Id);
            MapMail("ActTracker/ActTrackerApi/SendAgentActionsBehaviourRuleViolatedEmail", mail => mail.Body?.DeepClone() ?? new JsonArray());

            App.MapHub<TimerHub>("activity/realtimestatus");
        }

        internal TrackerUser UserOfToken(string token) => token != null && _tokens.TryGetValue(token, out var user) ? user : null;

        internal void RecordTimerSync(TrackerUser user, JsonNode payload) => Record(_timerSyncs, "TimerSync", user, payload);

        private void MapOpen(string route, Func<JsonObject, HttpRequest, object> handler)
        {
            App.MapPost(route, async (HttpRequest request) => Results.Json(handler(await ReadBody(request) as JsonObject ?? new JsonObject(), request)));
        }

        private void MapUser(string route, Func<TrackerUser, JsonNode, string, object> handler, bool get = false)
        {
            App.MapMethods(route, new[] { get ? HttpMethods.Get : HttpMethods.Post }, async (HttpRequest request) =>
            {
                var token = request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") ? header.Substring(7).Trim() : null;
                var user = UserOfToken(token);
                if (user == null)
                {
                    return Results.Unauthorized();
                }
                var retryAfter = Throttle(user);
                if (retryAfter > 0)
                {
                    request.HttpContext.Response.Headers.RetryAfter = retryAfter.ToString();
                    return Results.StatusCode(StatusCodes.Status429TooManyRequests);
                }
                return Results.Json(handler(user, await ReadBody(request), token));
            });
        }

        private void MapMail(string route, Func<Received, object> data)
        {
            var kind = route.Substring(route.LastIndexOf('/') + 1);
            MapUser(route, (user, body, _) =>
            {
                if (string.IsNullOrWhiteSpace(user.ManagerEmail))
                {
                    return Failed("No manager is set for " + user.UserName + ".");
                }
                var mail = new Received(Guid.NewGuid(), kind, user.UserId, body, DateTime.UtcNow, user.ManagerEmail);
                Add(_mails, mail);
                return Ok(data(mail));
            });
        }

        /// <summary>Seconds until the user may call again, 0 while the sliding minute's budget lasts.</summary>
        private int Throttle(TrackerUser user)
        {
            var now = DateTime.UtcNow;
            var times = _requestTimes.GetOrAdd(user.UserId, _ => new Queue<DateTime>());
            lock (times)
            {
                while (times.Count > 0 && now - times.Peek() >= TimeSpan.FromMinutes(1))
                {
                    times.Dequeue();
                }
                if (times.Count >= RequestsPerMinute)
                {
                    return times.Count == 0 ? 60 : Math.Max(1, (int)Math.Ceiling((times.Peek().AddMinutes(1) - now).TotalSeconds));
                }
                times.Enqueue(now);
                return 0;
            }
        }

        private object Login(JsonObject body, Guid? companyId)
        {
            var userName = (string)body["userName"];
            var password = (string)body["password"];
            var user = _users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase)
                                                  && u.Password == password && (companyId == null || u.CompanyId == companyId));
            if (user == null)
            {
                return Failed("The user name or password is not correct.");
            }
            return Ok(new JsonObject
            {
                ["backendBasePath"] = Url + "/site",
                ["siteUrl"] = Url + "/site",
                ["userId"] = user.UserId,
                ["companyId"] = user.CompanyId,
                ["userName"] = user.UserName,
                ["firstName"] = user.FirstName,
                ["userPreferredTracking"] = user.UserPreferredTracking,
                ["bearerToken"] = IssueToken(user)
            });
        }

        private string IssueToken(TrackerUser user)
        {
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            _tokens[token] = user;
            return token;
        }

        private object SendResetCode(string emailId, string kind)
        {
            var user = _users.FirstOrDefault(u => string.Equals(u.UserName, emailId, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                return Failed("No user is registered with " + emailId + ".");
            }
            var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            _resetCodes[user.UserName] = code;
            Add(_mails, new Received(Guid.NewGuid(), kind, user.UserId, new JsonObject { ["code"] = code }, DateTime.UtcNow, user.UserName));
            return Ok(true);
        }

        private object UpdatePassword(JsonObject body)
        {
            var userName = (string)body["userName"] ?? (string)body["emailId"];
            var user = _users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
            var newPassword = (string)body["newPassword"] ?? (string)body["password"];
            if (user == null || string.IsNullOrEmpty(newPassword) || !_resetCodes.TryGetValue(user.UserName, out var code)
                || code != ((string)body["otp"] ?? (string)body["code"]))
            {
                return Failed("The reset code is not valid.");
            }
            _resetCodes.TryRemove(user.UserName, out _);
            user.Password = newPassword;
            return Ok(true);
        }

        private bool KnownCompany(Guid companyId) => _users.Any(u => u.CompanyId == companyId);

        /// <summary>
        /// The company site keeps a device report when it names a known company and a device;
        /// it answers "Stored", or "InvalidRequest" for a report it turns down.
        /// </summary>
        private object SiteReport(string kind, JsonObject body, string deviceId)
        {
            var user = _users.FirstOrDefault(u => Guid.TryParse((string)body["companyId"], out var companyId) && u.CompanyId == companyId);
            if (user == null || string.IsNullOrWhiteSpace(deviceId))
            {
                return Ok("InvalidRequest");
            }
            Add(_siteReports, new Received(Guid.NewGuid(), kind, null, body.DeepClone(), DateTime.UtcNow, null));
            return Ok("Stored");
        }

        private JsonObject Configuration(TrackerUser user)
        {
            var configuration = _settings["configuration"]?.DeepClone().AsObject() ?? new JsonObject();
            configuration["userContext"] = new JsonObject { ["userId"] = user.UserId, ["companyId"] = user.CompanyId };
            var trackerSettings = configuration["trackerSettings"] as JsonObject ?? new JsonObject();
            trackerSettings["isOnTrail"] = _trialActive;
            trackerSettings["isSubscriptionEnded"] = !_subscriptionActive && !_trialActive;
            configuration["trackerSettings"] = trackerSettings;
            return configuration;
        }

        private object StorageCredentials(TrackerUser user, JsonNode body)
        {
            if (!Guid.TryParse((string)body?["userId"], out var userId) || userId != user.UserId)
            {
                return Failed("Storage credentials are only handed out for the signed-in user.");
            }
            var connection = new JsonObject
            {
                ["credential"] = new JsonObject
                {
                    ["accessKeyId"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(10)),
                    ["secretAccessKey"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(30))
                },
                ["bucketName"] = "tracker-" + user.CompanyId.ToString("N") + ((bool?)body["requestingForBackupSas"] == true ? "-backup" : string.Empty),
                ["region"] = "local",
                ["serviceUrl"] = Url + "/storage"
            };
            Record(_storageTokens, "GetAzureSASUri", user, connection);
            return Ok(connection.ToJsonString());
        }

        private object WorkTimeMatrixAction(TrackerUser user, JsonNode body)
        {
            var answers = body as JsonArray ?? new JsonArray(body?.DeepClone());
            lock (_workTimeMatrixQuestions)
            {
                foreach (var answer in answers)
                {
                    var question = _workTimeMatrixQuestions.FirstOrDefault(q => (string)q["id"] == (string)answer?["id"]);
                    if (question != null && (bool?)answer["answered"] == true)
                    {
                        question["answered"] = true;
                        question["violationReason"] = answer["violationReason"]?.DeepClone();
                        question["reasonOptionId"] = answer["reasonOptionId"]?.DeepClone();
                    }
                }
            }
            Record(_workTimeMatrixAnswers, "WorkTimeMatrixAction", user, answers);
            return Ok(answers.Count);
        }

        private object SyncResponseValues(TrackerUser user)
        {
            lock (_workTimeMatrixQuestions)
            {
                var pending = _workTimeMatrixQuestions
                    .Where(q => Guid.TryParse((string)q["userId"], out var id) && id == user.UserId && (bool?)q["answered"] != true)
                    .Select(q => q.DeepClone());
                return Ok(new JsonObject
                {
                    ["workTimeMatrixResponseModel"] = new JsonArray(pending.ToArray()),
                    ["workMatrixViolationReasons"] = _settings["workMatrixViolationReasons"]?.DeepClone() ?? new JsonArray()
                });
            }
        }

        private object Record(List<Received> list, string kind, TrackerUser user, JsonNode body)
        {
            var received = new Received(Guid.NewGuid(), kind, user.UserId, body?.DeepClone(), DateTime.UtcNow, null);
            Add(list, received);
            return Ok(received.Id);
        }

        private static async Task<JsonNode> ReadBody(HttpRequest request)
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            try
            {
                return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text, CaseInsensitive);
            }
            catch (JsonException)
            {
                // A bare word such as "CheckTokenHealth" is kept as text.
                return JsonValue.Create(text);
            }
        }

        private static object Ok(object data) => new { success = true, data, apiResponseMessages = new object[0] };

        private static object Failed(string message) => new { success = false, data = (object)null, apiResponseMessages = new[] { new { message } } };

        private static void Add<T>(List<T> list, T item)
        {
            lock (list)
            {
                list.Add(item);
            }
        }

        private static IReadOnlyList<T> Snapshot<T>(List<T> list)
        {
            lock (list)
            {
                return list.ToList();
            }
        }
    }

    /// <summary>A user the stand-in holds (tracker-server.json).</summary>
    public class TrackerUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public Guid UserId { get; set; }
        public Guid CompanyId { get; set; }
        public string ManagerEmail { get; set; }
        public int UserPreferredTracking { get; set; }
    }

    /// <summary>Something the stand-in received: a mail it sent (To is the recipient), an event, a time log, device info...</summary>
    public sealed record Received(Guid Id, string Kind, Guid? UserId, JsonNode Body, DateTime ReceivedUtc, string To);
}
