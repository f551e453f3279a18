using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ApplicationCommands;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.ApplicationCommands.ServerQueue;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Entities;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using Unity;

namespace CydaRel.Tracker.Core.ServerComponent
{
    /// <summary>
    /// Keeps the tracker and the server in step. A sync fetches the tracker configuration into the
    /// in-memory database, refreshes what hangs on it (dynamic configuration, storage credentials),
    /// publishes the day's time logs and the answered work-time-matrix questions, and takes the
    /// questions and reasons the server has for the user. A user signing in (a user context with
    /// a bearer token) sets the server clock, syncs, starts the task tracker, pushes this device's
    /// details and starts a sync every five minutes.
    /// </summary>
    public class ServerService : IServerService
    {
        private static readonly TimeSpan SyncPeriod = TimeSpan.FromMinutes(5);

        private readonly ILoggingManager _loggingManager;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApiWrapper _apiWrapper;
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly IDynamicConfigurationService _dynamicConfigurationService;
        private readonly IDigitalOceanSpacesTokenMaintenanceService _digitalOceanSpacesTokenMaintenanceService;
        private readonly IStatusCounterProvider _statusCounterProvider;
        private readonly IUnityContainer _unityContainer;
        private readonly SemaphoreSlim _syncLock = new SemaphoreSlim(1, 1);
        private Guid? _signedInUserId;
        private Timer _syncTimer;

        public ServerService(ILoggingManager loggingManager, IInMemoryDb inMemoryDb, IApiWrapper apiWrapper,
            ILocalDatabaseService localDatabaseService, IApplicationDateTimeService applicationDateTimeService,
            IDynamicConfigurationService dynamicConfigurationService,
            IDigitalOceanSpacesTokenMaintenanceService digitalOceanSpacesTokenMaintenanceService,
            IStatusCounterProvider statusCounterProvider, IUnityContainer unityContainer)
        {
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _apiWrapper = apiWrapper;
            _localDatabaseService = localDatabaseService;
            _applicationDateTimeService = applicationDateTimeService;
            _dynamicConfigurationService = dynamicConfigurationService;
            _digitalOceanSpacesTokenMaintenanceService = digitalOceanSpacesTokenMaintenanceService;
            _statusCounterProvider = statusCounterProvider;
            _unityContainer = unityContainer;
            _inMemoryDb.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(IInMemoryDb.UserContextAppEntity))
                {
                    OnUserContextChanged();
                }
            };
        }

        public async Task TrySyncToServerAsync(string reason, object state)
        {
            // One sync at a time; a trigger while one runs syncs once it is done, so what the trigger brings (a new
            // sign-in, the stretch an exit or sign-out closed) is not left to a sync that started before it.
            await _syncLock.WaitAsync().ConfigureAwait(false);
            try
            {
                _loggingManager.Enter(nameof(TrySyncToServerAsync), nameof(ServerService));
                _loggingManager.Info($"Syncing with the server: {reason}");
                if (string.IsNullOrWhiteSpace(_inMemoryDb.UserContextAppEntity?.BearerToken))
                {
                    _loggingManager.Info("Not signed in, nothing to sync.");
                    return;
                }
                _inMemoryDb.IsSyncToServerInProgress = true;

                var configuration = await _apiWrapper.GetConfiguration(Environment.MachineName, _inMemoryDb.UserContextAppEntity.CompanyId).ConfigureAwait(false);
                if (configuration == null)
                {
                    return;
                }
                _inMemoryDb.TrackerConfigFromServer = configuration;
                _dynamicConfigurationService.Refresh();
                if (configuration.UserContext?.UserId is Guid userId)
                {
                    await _digitalOceanSpacesTokenMaintenanceService.CheckAndUpdateTheDigitalOceanSpacesToken(userId).ConfigureAwait(false);
                }

                await PublishTimeLogsAsync().ConfigureAwait(false);
                await PublishWorkTimeMatrixAnswersAsync().ConfigureAwait(false);
                await TakeSyncResponseValuesAsync().ConfigureAwait(false);
                _statusCounterProvider.ServerTime = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime;
                _statusCounterProvider.TrackerLatestSyncMarker = _statusCounterProvider.ServerTime;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(TrySyncToServerAsync), nameof(ServerService));
            }
            finally
            {
                _inMemoryDb.IsSyncToServerInProgress = false;
                _syncLock.Release();
                _loggingManager.Exit(nameof(TrySyncToServerAsync), nameof(ServerService));
            }
        }

        private void OnUserContextChanged()
        {
            var userContext = _inMemoryDb.UserContextAppEntity;
            if (userContext == null)
            {
                // Signed out: the next sign-in, of the same user too, syncs again.
                _signedInUserId = null;
                return;
            }
            if (string.IsNullOrWhiteSpace(userContext.BearerToken) || userContext.UserId == null || userContext.UserId == _signedInUserId)
            {
                return;
            }
            _signedInUserId = userContext.UserId;
            _loggingManager.Info($"User {userContext.UserId} signed in.");
            if (!_applicationDateTimeService.IsServerTimeSet)
            {
                _applicationDateTimeService.FetchServerDateTimeAsync();
            }
            Task.Run(async () =>
            {
                await TrySyncToServerAsync("Signed in", null).ConfigureAwait(false);
                // The task tracker starts with the configuration in hand: it recovers a killed
                // session, follows the breaks and sends its task events.
                var taskTrackerService = _unityContainer.Resolve<ITaskTrackerService>();
                _loggingManager.Info($"[TaskTracker] Started in {taskTrackerService.CurrentMode} mode.");
                var pushDeviceInfoCommand = _unityContainer.Resolve<PushDeviceInfoCommand>();
                pushDeviceInfoCommand.UserId = userContext.UserId;
                pushDeviceInfoCommand.Description = "After sign-in";
                pushDeviceInfoCommand.Payload = new DeviceInfoModel { DeviceId = Environment.MachineName, CompanyId = userContext.CompanyId };
                _unityContainer.Resolve<ICydaRelCommandManager>(CydaRelCommandManager.ServerQueue).QueueCommandForExecution(pushDeviceInfoCommand);
            });
            _syncTimer ??= new Timer(_ => TrySyncToServerAsync("Timer", null), null, SyncPeriod, SyncPeriod);
            _statusCounterProvider.TrackerSyncPeriod = SyncPeriod;
        }

        /// <summary>
        /// The signed-in user's stretches of the day; the server upserts them.
        /// </summary>
        private async Task PublishTimeLogsAsync()
        {
            var userId = _inMemoryDb.UserContextAppEntity?.UserId;
            var timeLogs = (_inMemoryDb.DayActivitySummaryModels ?? new List<DayActivitySummaryModel>()).Where(x => x.UserId == userId).ToList();
            if (timeLogs.Count == 0)
            {
                return;
            }
            var result = await _apiWrapper.PostEntityToActivityTrackerApi(ApiUrls.PublishTrackedActivitiesApi, timeLogs).ConfigureAwait(false);
            _loggingManager.Info($"Published {timeLogs.Count} time log(s): {result}");
        }

        private async Task PublishWorkTimeMatrixAnswersAsync()
        {
            var answers = (_inMemoryDb.WorkTimeMatrixResponseModel ?? new List<WorkTimeMatrixAppModel>()).Where(x => x.Answered && !x.IsPublished).ToList();
            if (answers.Count == 0)
            {
                return;
            }
            var result = await _apiWrapper.PostEntityToActivityTrackerApi(ApiUrls.WorkTimeMatrixAction, answers).ConfigureAwait(false);
            if (!IsSuccess(result))
            {
                _loggingManager.Warn($"Work time matrix answers not published: {result}");
                return;
            }
            foreach (var answer in answers)
            {
                answer.IsPublished = true;
                await _localDatabaseService.InsertOrReplaceAsync(new WorkTimeMatrixDbEntity(answer)).ConfigureAwait(false);
            }
            _loggingManager.Info($"Published {answers.Count} work time matrix answer(s).");
        }

        /// <summary>
        /// Adds the server's questions the tracker does not hold yet, and replaces the reasons.
        /// </summary>
        private async Task TakeSyncResponseValuesAsync()
        {
            var result = await _apiWrapper.PostEntityToActivityTrackerApi(ApiUrls.GetTrackerSyncResponseValues, new { _inMemoryDb.UserContextAppEntity?.UserId }).ConfigureAwait(false);
            if (!IsSuccess(result))
            {
                return;
            }
            var data = JsonConvert.DeserializeObject<PrivoNorJsonResult>(result).Data as JObject ?? new JObject();
            var questions = data.GetValue("WorkTimeMatrixResponseModel", StringComparison.OrdinalIgnoreCase)?.ToObject<List<WorkTimeMatrixAppModel>>() ?? new List<WorkTimeMatrixAppModel>();
            var held = _inMemoryDb.WorkTimeMatrixResponseModel ?? new List<WorkTimeMatrixAppModel>();
            var newQuestions = questions.Where(q => held.All(h => h.Id != q.Id)).ToList();
            if (newQuestions.Count > 0)
            {
                _inMemoryDb.WorkTimeMatrixResponseModel = held.Concat(newQuestions).ToList();
            }
            var reasons = data.GetValue("WorkMatrixViolationReasons", StringComparison.OrdinalIgnoreCase)?.ToObject<List<WorkMatrixViolationReasons>>();
            if (reasons != null)
            {
                _inMemoryDb.WorkMatrixViolationReasons = reasons;
            }
            _inMemoryDb.CanAskForViolationResponse = _inMemoryDb.WorkTimeMatrixResponseModel?.Any(x => !x.Answered) == true;
        }

        private static bool IsSuccess(string result)
        {
            return !string.IsNullOrWhiteSpace(result) && result.TrimStart().StartsWith("{")
                   && JsonConvert.DeserializeObject<PrivoNorJsonResult>(result)?.Success == true;
        }
    }
}
