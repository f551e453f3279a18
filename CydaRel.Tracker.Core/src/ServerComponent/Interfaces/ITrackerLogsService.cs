/*
 * Two log entry points: a synchronous one given a DateTime, and an asynchronous one yielding a
 * list of LogsOutputModel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;

namespace CydaRel.Tracker.Core.ServerComponent.Interfaces;

public interface ITrackerLogsService
{
    void FetchLogsAndPushToServer(DateTime uploadHitOn);

    Task<List<LogsOutputModel>> SystemInfoFetchLogsFilesAndPushToServer();
}
