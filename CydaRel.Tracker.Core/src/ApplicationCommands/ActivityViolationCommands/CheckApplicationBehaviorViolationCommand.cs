/*
 * Checks one tracked application activity against the behaviour rule attached to it and, when a
 * limit is crossed, records the violation and may send an alert email. Execute unpacks the Payload
 * as an activity entity and hands it to ExecuteInternal. ExecuteInternal runs two independent
 * checks: a focus check on the length of this single activity, and an active check on the total
 * time spent on matching activities for the timesheet date. Both checks write JSON into the
 * entity's ViolationDetails and share the in-memory list of violated applications. That list
 * limits how many emails go out per rule, application, look-up word, user and date, and how soon
 * one may follow another. Errors in the checks are logged rather than thrown back to the caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using Unity;

namespace CydaRel.Tracker.Core.ApplicationCommands.ActivityViolationCommands
{
    /// <summary>
    /// The command changes data only on the payload entity and in the injected in-memory database.
    /// </summary>
    public class CheckApplicationBehaviorViolationCommand : CydaRelCommandBase
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ILoggingManager _loggingManager;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly IUserService _userService;
        private readonly ITaskWrapper _taskWrapper;
        /// <summary>
        /// Both checks use this after recording a violation: the focus check starts it on a new
        /// thread, while the active check awaits it.
        /// </summary>
        private readonly ISyncBehaviourRuleViolatedApplications _syncBehaviourRuleViolatedApplications;

        public CheckApplicationBehaviorViolationCommand(IUnityContainer unityContainer, IInMemoryDb inMemoryDb,
            ILoggingManager loggingManager, IApplicationDateTimeService applicationDateTimeService,
            IUserService userService,
            ITaskWrapper taskWrapper, ISyncBehaviourRuleViolatedApplications syncBehaviourRuleViolatedApplications) : base(unityContainer)
        {
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
            _userService = userService;
            _taskWrapper = taskWrapper;
            _syncBehaviourRuleViolatedApplications = syncBehaviourRuleViolatedApplications;
            ShortCode = "CHECK_APPLICATION_BEHAVIOR_VIOLATION";
        }

        /// <summary>
        /// The Payload must be an ActivityLogAppEntity. Anything else, including null, fails the
        /// pattern, so the command only logs an error and does nothing.
        /// </summary>
        public override async Task Execute()
        {
            try
            {
                _loggingManager.Enter($"{nameof(CheckApplicationBehaviorViolationCommand)} {nameof(Execute)}");
                if (!(Payload is ActivityLogAppEntity activityLogAppEntity))
                {
                    _loggingManager.Error(
                        $"Invalid call into {nameof(CheckApplicationBehaviorViolationCommand)} for {Description}. Payload is {Payload}");
                    return;
                }

                await ExecuteInternal(activityLogAppEntity).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error("Error At " + nameof(CheckApplicationBehaviorViolationCommand) + " " + nameof(Execute), exception);
            }
            finally
            {
                // Exit is logged on every path, including the early return for a bad payload and
                // after a caught exception.
                _loggingManager.Exit($"{nameof(CheckApplicationBehaviorViolationCommand)} {nameof(Execute)}");
            }
            
        }

        /// <summary>
        /// Runs the focus check and then the active check on the same entity, and both may fire in
        /// one call. If both break their limits, the active check's ViolationDetails replaces the
        /// focus check's. A null id reaching a (Guid) cast throws InvalidOperationException. The
        /// catch below logs it, and any later steps do not run.
        /// </summary>
        private async Task ExecuteInternal(ActivityLogAppEntity activityLogAppEntity)
        {
       
            try
            {
                // The violation records and email models below need the rule id as a Guid, so
                // without a RuleId the call stops here.
                if(activityLogAppEntity.RuleId == null)
                {
                    _loggingManager.Info($"RuleId is null for {activityLogAppEntity}");
                    return;
                }
                // Takes the offset in minutes from the first work-hours entry, or 0 if the list is
                // empty or any link in the chain is null. It only shifts the detected time shown in
                // the email. For example, an offset of 330 turns an end time of 10:00 into 15:30.
                var minutesOffset = _inMemoryDb?.TrackerConfigFromServer?.WorkHours?.FirstOrDefault()?.TimeZoneOffset ?? 0;

                // The pattern matches only a non-null value above zero, so a null or 0 TimeFocus
                // turns the focus check off.
                if (activityLogAppEntity.TimeFocus is int and > 0)
                {
                    _loggingManager.Info("Checking TimeFocus");
                    // Focus time is measured on this one activity alone, from its start to its
                    // end. Other activities do not add to it.
                    var timeSpent = (activityLogAppEntity.ApplicationEndTime - activityLogAppEntity.ApplicationStartTime);
                    var currentMinutes = timeSpent.TotalMinutes;
                    _loggingManager.Info(
                        $"#BR# #TF# TimeFocus => {activityLogAppEntity.TimeFocus},  RuleId => {activityLogAppEntity.RuleId},  currentminutes => {currentMinutes} " +
                        $"MatchedLookupWord => {activityLogAppEntity.MatchedBehaviourRuleLookUpWord}, IsBehaviourRuleApplicabilityByCategory => {activityLogAppEntity.IsBehaviourRuleApplicabilityByCategory}, applicationId => {activityLogAppEntity.ApplicationId}");

                    var message = $"#tf# {activityLogAppEntity}";
                    _loggingManager.Info(message);
                    // TimeFocus is in minutes. For example, a 25-minute limit with a start at
                    // 10:00:00 and an end at 10:25:30 gives 25.5 minutes, which breaks the rule;
                    // exactly 25.0 does not.
                    if (currentMinutes > activityLogAppEntity.TimeFocus)
                    {
                        _loggingManager.Info("#tf# Broke time focus rule");
                      
                        var matchDetails = new string[]  { }; 
                        if (!string.IsNullOrEmpty(activityLogAppEntity.MatchDetails))
                        {
                             matchDetails = activityLogAppEntity.MatchDetails.Split(new[]
                            { ':'}, 2);
                        }
                        // type 1 marks a focus violation in the JSON; the active check writes type
                        // 0.
                        var violationDetails = JsonConvert.SerializeObject(new
                        {
                            type = 1,
                            appName = matchDetails.Count() == 2 ? matchDetails[0] : null,
                            url = matchDetails.Count() == 2 ? matchDetails[1] : null,
                            lookUpWord = activityLogAppEntity.MatchedBehaviourRuleLookUpWord,
                            TimeFocus = activityLogAppEntity.TimeFocus
                        }, Newtonsoft.Json.Formatting.Indented);
                        
                        // The details are written onto the entity whenever the limit is broken,
                        // even if no email is sent afterwards.
                        activityLogAppEntity.ViolationDetails = violationDetails;
                        
                        _loggingManager.Info($"#BR #MATF# {activityLogAppEntity}");
                        _loggingManager.Info($"{activityLogAppEntity}");
                        _loggingManager.Info($"#tf# from curreint running activity => {activityLogAppEntity.ViolationDetails}");
                        // Reads the running entity from the in-memory activity stream only for
                        // logging. If either link in that chain is null, the exception jumps to
                        // the catch, and the rest of both checks is skipped.
                        _loggingManager.Info($"#tf# from activity streas =>{_inMemoryDb.ActivityStreamsForSyncAppEntity.RunningActivityLogAppEntity.ViolationDetails}");
                        // Only rules set to act instantly go on to decide about an email. For
                        // other rules, the entity just keeps the details written above.
                        if (activityLogAppEntity.ActionInstantly is true)
                        {
                            var canSendMail = false;
                            // A missing or empty list allows mail at once and skips the frequency
                            // and timeout tests. A missing list is created here so that the Add
                            // below has a target.
                            if (_inMemoryDb.ApplicationTimeRestrictionViolatedApplications == null || !_inMemoryDb.ApplicationTimeRestrictionViolatedApplications.Any())
                            {
                                _inMemoryDb.ApplicationTimeRestrictionViolatedApplications = new List<ApplicationTimeRestrictionViolatedAppModel>();
                                _loggingManager.Info("#tf# Can Send Mail as no violations have been recorded");
                                canSendMail = true;
                            }
                            else
                            {
                                // An earlier focus alert counts only when all of these match:
                                // rule, application, look-up word, the signed-in user from the
                                // server config, the focus kind, and the timesheet date. So the
                                // limit starts over on each timesheet date.
                                var violatedApps = _inMemoryDb.ApplicationTimeRestrictionViolatedApplications.Where(x => 
                                x.RuleId == activityLogAppEntity.RuleId && 
                                x.ApplicationId == activityLogAppEntity.ApplicationId &&
                                x.LookUpWord == activityLogAppEntity.MatchedBehaviourRuleLookUpWord &&
                                x.UserId == _inMemoryDb.TrackerConfigFromServer.UserContext.UserId &&
                                x.IsForTimeActive == false && x.TimeSheetDate == activityLogAppEntity.TimeSheetDate)
                                    .ToList();
                                _loggingManager.Info($"#TF# found {violatedApps.Count} relevent violations and limit is {activityLogAppEntity.ActionFrequency} ");
                                // ActionFrequency caps the number of alerts per match key per
                                // date, and ActionTimeOut sets the minimum minutes since the
                                // latest one. For example, take a frequency of 3, two earlier
                                // alerts with the latest at 10:00, a current time of 10:20 and a
                                // timeout of 15: 20 > 15, so mail is sent. After that third alert
                                // the count reaches 3, and no more go out that date.
                                if (violatedApps.Count() < activityLogAppEntity.ActionFrequency)
                                {
                                    var lastViolatedApp = violatedApps
                                        .OrderByDescending(x => x.LastEmailTriggeredTime).FirstOrDefault();

                                    // With no matching earlier alert the time is
                                    // DateTime.MinValue, which makes the gap huge, so the timeout
                                    // test passes.
                                    DateTime actualTime = lastViolatedApp?.LastEmailTriggeredTime ?? DateTime.MinValue;
                                    var diffInMinutes = (_applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime - actualTime).TotalMinutes;

                                    if (diffInMinutes > activityLogAppEntity.ActionTimeOut)
                                    {
                                        canSendMail = true;
                                    }

                                }


                            }
                            if (canSendMail)
                            {
                                _loggingManager.Info($"#TF# can send mail true");
                                // The record is added before the email starts, so the next call
                                // counts it even if the send later fails. Its
                                // LastEmailTriggeredTime is the current UTC running time, which
                                // the timeout test compares against.
                                var applicationTimeRestrictionViolatedAppModel = new ApplicationTimeRestrictionViolatedAppModel { RunningAppId = activityLogAppEntity.Id, RuleId = (Guid)activityLogAppEntity.RuleId, UserId = (Guid)_inMemoryDb.TrackerConfigFromServer.UserContext.UserId, LookUpWord = activityLogAppEntity.MatchedBehaviourRuleLookUpWord, ApplicationId = (Guid)activityLogAppEntity.ApplicationId , LastEmailTriggeredTime = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime,
                                TimeActive = activityLogAppEntity.TimeActive,TimeFocus = activityLogAppEntity.TimeFocus,IsForTimeActive = false, TimeSheetDate = activityLogAppEntity.TimeSheetDate
                                    
                                };
                                _inMemoryDb.ApplicationTimeRestrictionViolatedApplications.Add(applicationTimeRestrictionViolatedAppModel);

                                // Splits fractional minutes into whole minutes and truncated
                                // seconds. For example, 12.76 minutes gives 12 and 45 (0.76 × 60 =
                                // 45.6), shown as "12m 45s".
                                var minutes = (int)(currentMinutes);
                                var seconds = (int)((currentMinutes - minutes) * 60);
                                var ts = $"{minutes}m {seconds}s";
                                // TrackerDetectedTime uses a 12-hour clock with AM/PM, and the
                                // work-hours offset is added first.
                                var applicationTimeRestrictionEmailModel = new ApplicationTimeRestrictionEmailModel{ ConfiguredTime = (int)activityLogAppEntity.TimeFocus, RuleId = (Guid)activityLogAppEntity.RuleId, MatchedByLookUpWord = activityLogAppEntity.MatchedBehaviourRuleLookUpWord, ApplicationId = (Guid)activityLogAppEntity.ApplicationId, IsBehaviourRuleApplicabilityByCategory = activityLogAppEntity.IsBehaviourRuleApplicabilityByCategory, MatchedDetails = activityLogAppEntity.MatchDetails, IsForTimeActive = false, UserId = (Guid)_inMemoryDb.TrackerConfigFromServer.UserContext.UserId, CompanyId = (Guid)_inMemoryDb.TrackerConfigFromServer.UserContext.CompanyId, TimeSpent = ts, TimeSheetDate = activityLogAppEntity.TimeSheetDate.ToString("yyyy-MM-dd"), TrackerDetectedTime = activityLogAppEntity.ApplicationEndTime.AddMinutes(minutesOffset).ToString("yyyy-MM-dd hh:mm:ss tt") };
                                _loggingManager.Info($"Sending email With #tf# {applicationTimeRestrictionEmailModel}");
                                // The send runs on a separate thread and is not awaited, so a
                                // failure in it does not reach the catch in this method. The same
                                // holds for the sync started below.
                                _taskWrapper.ExecuteAsyncFunctionInNewThread(
                                    $"#tf# Sending TimeFocus alert => {activityLogAppEntity}",
                                    async () =>
                                    {
                                        await _userService.SendActivityActionBehaviourRuleViolatedEmail(applicationTimeRestrictionEmailModel);
                                    });
                                // The sync starts only after the new record is in the list. The
                                // two started tasks have no set order between them.
                                _taskWrapper.ExecuteAsyncFunctionInNewThread(
                                    $"Saving  violationdetails to inmemory #tf# => {activityLogAppEntity}",
                                    async () =>
                                    {
                                        await _syncBehaviourRuleViolatedApplications.SyncBehaviourRuleViolatedApplicationsFromInMemoryToLocalDatabase();
                                    });
                            }
                        }

                    }
                }

                // Same pattern as TimeFocus: a null or 0 value turns the active check off. It runs
                // whether or not the focus check fired.
                if (activityLogAppEntity.TimeActive is int and > 0)
                {

                    _loggingManager.Info("Checking TimeActive");

                    double currentseconds = 0;

                        // Adds up, in seconds, every activity in the in-memory stream with the
                        // same look-up word, user and application whose timesheet date equals the
                        // time summary's running date. This makes it a daily total rather than the
                        // length of this one activity. The current entity counts only if it is in
                        // that collection.
                        currentseconds = _inMemoryDb.ActivityStreamsForSyncAppEntity.ActivityLogDbEntities.Values
            .Where(x =>
                              x.MatchedBehaviourRuleLookUpWord == activityLogAppEntity.MatchedBehaviourRuleLookUpWord &&
                              x.TimeSheetDate == _inMemoryDb?.TimeSummaryAppEntity?.TimeSheetDate?.RunningDate &&
                              x.UserId == activityLogAppEntity.UserId &&
                              x.ApplicationId == activityLogAppEntity.ApplicationId)
            .Sum(x => (x.ApplicationEndTime - x.ApplicationStartTime).TotalSeconds);

                    // The value logged as currenminutes is the total in seconds.
                    _loggingManager.Info(
                        $"#BR# #ta# activityLogAppEntity => {activityLogAppEntity.TimeActive}, RuleId=> {activityLogAppEntity.RuleId}, currenminutes => {currentseconds}, lookupName => {activityLogAppEntity.MatchedBehaviourRuleLookUpWord} ");
                    
                    var message = $"#ta# {activityLogAppEntity}";
                    _loggingManager.Info(message);
                    // TimeActive is in minutes while the total is in seconds, hence the × 60. For
                    // example, a 30-minute limit is 1800 seconds, and a total of 1850 breaks it.
                    if (currentseconds > activityLogAppEntity.TimeActive * 60)
                    {
                        var matchDetails = new string[] { };
                        if (!string.IsNullOrEmpty(activityLogAppEntity.MatchDetails))
                        {
                            matchDetails = activityLogAppEntity.MatchDetails.Split(new[]
                            { ':' }, 2);
                        }
                        // type 0 marks an active-time violation. TimeSpent here is the daily total
                        // in seconds.
                        var violationDetails = JsonConvert.SerializeObject(new
                        {
                            type = 0,
                            appName = matchDetails.Count() == 2 ? matchDetails[0] : null,
                            url = matchDetails.Count() == 2 ? matchDetails[1] : null,
                            lookUpWord = activityLogAppEntity.MatchedBehaviourRuleLookUpWord,
                            TimeActive = activityLogAppEntity.TimeActive,
                            TimeSpent = currentseconds
                        }, Newtonsoft.Json.Formatting.Indented);
                        activityLogAppEntity.ViolationDetails = violationDetails;

                        _loggingManager.Info($"#BR #MATA# {activityLogAppEntity}");
                        _loggingManager.Info($"#MATA# from activity streas in Inmemory =>{_inMemoryDb.ActivityStreamsForSyncAppEntity.RunningActivityLogAppEntity.ViolationDetails}");

                        if (activityLogAppEntity.ActionInstantly is true)
                        {

                            var canSendMail = false;
                            // As in the focus check, a missing or empty list allows mail at once
                            // without the frequency and timeout tests.
                            if (_inMemoryDb.ApplicationTimeRestrictionViolatedApplications == null || !_inMemoryDb.ApplicationTimeRestrictionViolatedApplications.Any())
                            {
                                _inMemoryDb.ApplicationTimeRestrictionViolatedApplications = new List<ApplicationTimeRestrictionViolatedAppModel>();
                                _loggingManager.Info("#ta# Can Send Mail as no violations have been recorded");
                                canSendMail = true;
                            }
                            else
                            {
                                // This uses the same gate as the focus check, with two
                                // differences: it matches earlier records of the active kind, and
                                // it compares against the entity's own UserId rather than the
                                // config user.
                                var violatedApps = _inMemoryDb.ApplicationTimeRestrictionViolatedApplications.Where(x =>
                                x.RuleId == activityLogAppEntity.RuleId &&
                                x.ApplicationId == activityLogAppEntity.ApplicationId &&
                                x.LookUpWord == activityLogAppEntity.MatchedBehaviourRuleLookUpWord &&
                                x.UserId == activityLogAppEntity.UserId &&
                                x.IsForTimeActive == true && x.TimeSheetDate == activityLogAppEntity.TimeSheetDate)
                                    .ToList();
                                _loggingManager.Info($"#Ta# found {violatedApps.Count} relevent violations and limit is {activityLogAppEntity.ActionFrequency} ");
                                if (violatedApps.Count() < activityLogAppEntity.ActionFrequency)
                                {
                                    var lastViolatedApp = violatedApps.OrderByDescending(x => x.LastEmailTriggeredTime).FirstOrDefault();
                                    DateTime actualTime = lastViolatedApp?.LastEmailTriggeredTime ?? DateTime.MinValue;
                                    var diffInMinutes = (_applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime - actualTime).TotalMinutes;

                                    if (diffInMinutes > activityLogAppEntity.ActionTimeOut)
                                    {
                                        canSendMail = true;
                                    }

                                }
                            }
                            _loggingManager.Info($"canSendemail => {canSendMail}");

                            if (canSendMail)
                            {
                                // Truncates the total to whole seconds and splits it into parts.
                                // For example, 3725.6 becomes 3725, which gives 1 h, 2 m and 5 s
                                // and the text "1h2m5s". A total of 125 gives "2m5s" and 45 gives
                                // "45s". No spaces are used, unlike the focus text.
                                int hours = (int)currentseconds / 3600;
                                int minutes = ((int)currentseconds % 3600) / 60;
                                int seconds = (int)currentseconds % 60;

                                string time;
                                if (hours > 0)
                                {
                                    time = $"{hours}h{minutes}m{seconds}s";
                                }
                                else if (hours < 1 && minutes > 0)
                                {
                                    time = $"{minutes}m{seconds}s";
                                }
                                else
                                {
                                    time = $"{seconds}s";
                                }

                                // The email model is built before the violation record. Both exist
                                // before the send starts, so the record is already in the list
                                // when the email goes out.
                                var applicationTimeRestrictionEmailModel = new ApplicationTimeRestrictionEmailModel { ConfiguredTime = (int)activityLogAppEntity.TimeActive, RuleId = (Guid)activityLogAppEntity.RuleId, MatchedByLookUpWord = activityLogAppEntity.MatchedBehaviourRuleLookUpWord, ApplicationId = (Guid)activityLogAppEntity.ApplicationId, IsBehaviourRuleApplicabilityByCategory = activityLogAppEntity.IsBehaviourRuleApplicabilityByCategory, MatchedDetails = activityLogAppEntity.MatchDetails, IsForTimeActive = true, UserId = (Guid)_inMemoryDb.TrackerConfigFromServer.UserContext.UserId, CompanyId = (Guid)_inMemoryDb.TrackerConfigFromServer.UserContext.CompanyId, TimeSpent = time, TimeSheetDate = activityLogAppEntity.TimeSheetDate.ToString("yyyy-MM-dd"),TrackerDetectedTime = activityLogAppEntity.ApplicationEndTime.AddMinutes(minutesOffset).ToString("yyyy-MM-dd hh:mm:ss tt")};
                                _loggingManager.Info($"#ta# Sending email With ta =>  {applicationTimeRestrictionEmailModel}");

                                var applicationTimeRestrictionViolatedAppModel = new ApplicationTimeRestrictionViolatedAppModel { RunningAppId = activityLogAppEntity.Id, RuleId = (Guid)activityLogAppEntity.RuleId, UserId = (Guid)activityLogAppEntity.UserId, LookUpWord = activityLogAppEntity.MatchedBehaviourRuleLookUpWord, ApplicationId = (Guid)activityLogAppEntity.ApplicationId, LastEmailTriggeredTime = _applicationDateTimeService.GetCurrentUtcDateTime().RunningDateTime,
                                    TimeActive = activityLogAppEntity.TimeActive, TimeFocus = activityLogAppEntity.TimeFocus,IsForTimeActive = true,TimeSheetDate = activityLogAppEntity.TimeSheetDate
                                };

                                _inMemoryDb.ApplicationTimeRestrictionViolatedApplications.Add(applicationTimeRestrictionViolatedAppModel);
                                _taskWrapper.ExecuteAsyncFunctionInNewThread(
                                    $"#ta# Sending mail alert => {activityLogAppEntity}",
                                    async () =>
                                    {
                                        // The lambda reads ActionInstantly from the entity again
                                        // when it runs. It was true when the task was started.
                                        if (activityLogAppEntity.ActionInstantly is true)
                                        {
                                            await _userService.SendActivityActionBehaviourRuleViolatedEmail(applicationTimeRestrictionEmailModel);
                                        }
                                    });

                                _loggingManager.Info($"saving the current activity to the localdb  #ta# => {activityLogAppEntity}");

                                // Unlike the focus check, this sync is awaited, so a failure in it
                                // reaches the catch below and is logged there.
                                await _syncBehaviourRuleViolatedApplications
                                    .SyncBehaviourRuleViolatedApplicationsFromInMemoryToLocalDatabase();
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure in either check ends here. Changes already made to the in-memory
                // list or to the entity's ViolationDetails are kept.
                _loggingManager.Error(" Error at " + nameof(CheckApplicationBehaviorViolationCommand) + " " + nameof(ExecuteInternal), exception);
            }
        }

    }
}
