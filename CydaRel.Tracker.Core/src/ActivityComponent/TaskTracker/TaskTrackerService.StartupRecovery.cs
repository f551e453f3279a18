using System;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    public partial class TaskTrackerService : ITaskTrackerService
    {
        #region Crash recovery on startup

        /// <summary>
        /// Force-quit detection. If the previous process exited with a task session
        /// still open, the persisted row holds (a) the task identity, (b) <c>startedUtc</c>,
        /// (c) the pause accumulator, (d) whether the session was itself inside a
        /// pause when we died. Synthesize a Stop event whose wall-clock equals the
        /// last instant we DEFINITELY know the session was alive — the row's
        /// <c>lastPersistedUtc</c>, or <c>pausedAtUtc</c> when that is later.
        ///
        /// Polls for the local session table and the current user for up to 30s
        /// before recovering, and signals completion in a finally block.
        /// </summary>
        private async Task RecoverCrashedSessionOnStartupAsync()
        {
            // On any exit path — including every early return in the body below —
            // signal that startup recovery has run.
            try
            {
                _loggingManager.Info("[TaskTracker] CrashRecovery: entering RecoverCrashedSessionOnStartupAsync.");
                // Wait briefly for the local session table and the signed-in user.
                for (int attempt = 0; attempt < 30; attempt++)
                {
                    // Both the table and a non-empty, non-Guid.Empty user id are needed before
                    // recovery can pick rows, so the loop waits up to about 30 one-second delays.
                    if (_localDb?.TaskSessionsTable != null
                        && !string.IsNullOrEmpty(_inMemoryDb?.UserContextAppEntity?.UserId?.ToString())
                        && _inMemoryDb?.UserContextAppEntity?.UserId.ToString() != Guid.Empty.ToString())
                        break;
                    await Task.Delay(1000).ConfigureAwait(false);
                }

                // The loop can end by timeout, so availability is checked again. Only a missing
                // table stops recovery here, and a missing user is handled below.
                if (_localDb?.TaskSessionsTable == null)
                {
                    _loggingManager.Info("[TaskTracker] CrashRecovery: TaskSessionsTable never became available — skipping recovery.");
                    return;
                }

                var rows = await _localDb.TaskSessionsTable.ToListAsync().ConfigureAwait(false);
                _loggingManager.Info($"[TaskTracker] CrashRecovery: read {rows?.Count ?? 0} row(s) from TaskSessionsTable.");
                // An empty table means there was no open session, so there is nothing to stop or
                // resume.
                if (rows == null || rows.Count == 0) return;

                // Recover ONLY sessions that belong to the CURRENT user.
                var currentUserId = _inMemoryDb?.UserContextAppEntity?.UserId.ToString();
                // The user may still be unresolved after the wait. The rows are then left in place
                // so a later run can recover them under the right identity.
                if (string.IsNullOrEmpty(currentUserId) || currentUserId == Guid.Empty.ToString())
                {
                    // Never write under an unknown identity.
                    _loggingManager.Info("[TaskTracker] CrashRecovery: no current user resolved yet — skipping recovery (will retry after login).");
                    return;
                }

                // Rows of other users, or rows with no matching user id, stay in the table
                // untouched, and the deletes below never reach them.
                var ownRows = rows.Where(r => RecoveryRowBelongsToCurrentUser(r?.UserId, currentUserId)).ToList();
                var skippedForeign = rows.Count - ownRows.Count;
                rows = ownRows;
                if (skippedForeign > 0)
                {
                    _loggingManager.Info($"[TaskTracker] CrashRecovery: {rows.Count} row(s) for user {currentUserId}; {skippedForeign} foreign/legacy-user row(s) left untouched (not recovered).");
                }
                // If only foreign rows were found, nothing is stopped, credited or queued for
                // resume.
                if (rows.Count == 0) return;

                // Pick the one whose lastPersistedUtc is most recent (= the one we wrote last before crash).
                TaskSessionDbEntity latest = rows.OrderByDescending(r => r.LastPersistedUtc).FirstOrDefault();

                // Accumulate the recovered seconds that fall on today so they can be
                // credited to today's day marker.
                long recoveredAccumulatedSeconds = 0;
                // The local date is captured once so every row is compared against the same day,
                // even if the loop runs past midnight.
                var recoveryDateToday = DateTime.Today;

                foreach (var s in rows)
                {
                    try
                    {
                        _loggingManager.Info(
                            $"[TaskTracker] CrashRecovery: found unfinished session {s.Id} " +
                            $"taskId={s.TaskId ?? "(null)"} startedUtc={s.StartedUtc:o} " +
                            $"lastPersistedUtc={s.LastPersistedUtc:o} — synthesizing Stop event.");

                        var totalPausedSpan = TimeSpan.FromSeconds(s.TotalPausedSeconds);
                        // Run time is measured up to the pause start when the row died paused,
                        // else to the last persisted tick, minus accumulated pause. Example:
                        // started 09:00, last tick 10:00, 600 s paused gives 3000 s. A negative
                        // result is clamped to zero.
                        var accumulatedSpan = (s.PausedAtUtc ?? s.LastPersistedUtc) - s.StartedUtc - totalPausedSpan;
                        if (accumulatedSpan < TimeSpan.Zero) accumulatedSpan = TimeSpan.Zero;

                        // Latest moment we know the session was alive: pause start if it is
                        // after the last persisted tick, otherwise the last persisted tick.
                        DateTime stopUtc = s.PausedAtUtc.HasValue && s.PausedAtUtc.Value > s.LastPersistedUtc
                            ? s.PausedAtUtc.Value
                            : s.LastPersistedUtc;

                        // A stop at or before the start means no interval was ever recorded, so
                        // the row is deleted without an event and without credit.
                        if (stopUtc <= s.StartedUtc)
                        {
                            // Degenerate — row was created but no real tick was ever recorded.
                            // Drop the row without crediting any time.
                            _loggingManager.Info(
                                $"[TaskTracker] CrashRecovery: skipping degenerate session {s.Id} — " +
                                $"stopUtc={stopUtc:o} is not after startedUtc={s.StartedUtc:o}.");
                            // The id is passed wrapped in single quotes, the same form used for
                            // the delete after a successful stop.
                            await _localDb.DeleteRecordAsync<TaskSessionDbEntity>("'" + s.Id + "'").ConfigureAwait(false);
                            continue;
                        }

                        var stopEvent = new TaskLogAppEntity
                        {
                            SessionId = s.Id,
                            TaskId = s.TaskId,
                            Type = TaskEventType.Stop,
                            // Observed wall-clock: DateTime.UtcNow semantics — Kind must be Utc.
                            OccurredUtc = DateTime.SpecifyKind(stopUtc, DateTimeKind.Utc),
                            Reason = null,
                            TrackerMode = (TaskTrackerMode)s.StartedInMode,
                            AccumulatedSeconds = (long)accumulatedSpan.TotalSeconds,
                            ProjectAreaId = s.ProjectId,
                            ActivityTypeId = s.ActivityTypeId,
                            // The record type follows the persisted session state the row was killed in.
                            RecordType = TaskLogWatermarkPolicy.ResolveRecordType((TaskSessionState)s.State)
                        };

                        // The Stop is enqueued with persist set before the row is deleted below,
                        // so a failure between the two leaves the row for the next startup rather
                        // than losing the stop.
                        _batchSync.Enqueue(stopEvent, persist: true);
                        // Same value as the accumulator stamped onto the synthesized Stop event.
                        var recoveredSpanSeconds = (long)accumulatedSpan.TotalSeconds;
                        if (recoveredSpanSeconds > 0)
                        {
                            // Credit goes to today only when the last persisted tick falls on
                            // today's local date. A session alive until yesterday is still stopped
                            // but adds nothing to today's marker.
                            var boundary = s.LastPersistedUtc.ToLocalTime();
                            if (boundary.Date == recoveryDateToday)
                            {
                                recoveredAccumulatedSeconds += recoveredSpanSeconds;
                            }
                        }

                        // Notify subscribers so the UI can show "previous session was
                        // recovered — X h Y m credited". Wrapped in its own try/catch
                        // so a subscriber bug doesn't roll back the synthesized Stop
                        // event we just enqueued.
                        try
                        {
                            // The event reports the last persisted tick as its stop time, which
                            // can be earlier than the paused-at time used on the synthesized Stop.
                            SessionRecovered?.Invoke(this, new TaskSessionRecoveredEventArgs(
                                stoppedSessionId: s.Id.ToString(),
                                taskId: s.TaskId,
                                projectId: s.ProjectId,
                                activityTypeId: s.ActivityTypeId,
                                stopUtc: s.LastPersistedUtc,
                                accumulatedSeconds: recoveredSpanSeconds,
                                mode: (TaskTrackerMode)s.StartedInMode));
                        }
                        catch (Exception notifyEx)
                        {
                            _loggingManager.Error(notifyEx, "RecoverCrashedSessionOnStartupAsync:SessionRecovered", "TaskTrackerService");
                        }

                        // The row is removed only after its Stop is enqueued. If anything above
                        // throws, the catch below keeps the row so a later startup can retry it.
                        await _localDb.DeleteRecordAsync<TaskSessionDbEntity>("'" + s.Id + "'").ConfigureAwait(false);
                    }
                    catch (Exception rowEx)
                    {
                        // One bad row is logged and skipped so the remaining rows are still
                        // recovered.
                        _loggingManager.Error(rowEx, "RecoverCrashedSessionOnStartupAsync:row", "TaskTrackerService");
                    }
                }

                // ── Auto-resume the recovered task (or project / no-task session) ──
                // A no-task session is detected via its persisted mode byte (TaskTrackerMode.NoTask).
                if (latest != null)
                {
                    // Only the most recently persisted row is considered for resume. Every other
                    // row is stopped above and not resumed.
                    _pendingRecoveryLastPersistedUtc = latest.LastPersistedUtc;

                    // Resume priority is task id, then project, then the no-task mode. This
                    // decides which pending field is set.
                    if (!string.IsNullOrEmpty(latest.TaskId))
                    {
                        _pendingRecoveryTaskId = latest.TaskId;
                        _loggingManager.Info($"[TaskTracker] CrashRecovery: queued auto-resume for real task id={latest.TaskId} (lastPersistedUtc={latest.LastPersistedUtc:o}).");
                    }
                    else if (!string.IsNullOrEmpty(latest.ProjectId))
                    {
                        _pendingRecoveryProjectId = latest.ProjectId;
                        _pendingRecoveryActivityTypeId = latest.ActivityTypeId;
                        _loggingManager.Info($"[TaskTracker] CrashRecovery: queued auto-resume for project session projectId={latest.ProjectId} activityId={latest.ActivityTypeId ?? "(null)"} (lastPersistedUtc={latest.LastPersistedUtc:o}).");
                    }
                    else if (latest.StartedInMode == (byte)TaskTrackerMode.NoTask)
                    {
                        _pendingRecoveryIsNoTaskSession = true;
                        _loggingManager.Info($"[TaskTracker] CrashRecovery: queued auto-resume for no-task session (lastPersistedUtc={latest.LastPersistedUtc:o}).");
                    }
                    else
                    {
                        _loggingManager.Info("[TaskTracker] CrashRecovery: most-recent row has null TaskId / ProjectId and non-Automatic StartedInMode — not queuing auto-resume.");
                    }

                    // This runs even when no target was queued, once the pending last-persisted
                    // time is recorded.
                    TryAutoResumeRecoveredTask();
                }

                // Credit the recovered seconds of today to today's day marker.
                if (recoveredAccumulatedSeconds > 0)
                {
                    // This runs after the loop, so the marker gets the sum of all of today's
                    // recovered rows in a single bump.
                    await BumpMode3DayMarkerAsync(recoveredAccumulatedSeconds, recoveryDateToday).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "RecoverCrashedSessionOnStartupAsync", "TaskTrackerService");
            }
            finally
            {
                // Count every exit path (the table-unavailable / no-user early returns included).
                _recoveryCompletedTcs.TrySetResult(true);
            }
        }

        /// <summary>
        /// Closes the blocks that the persisted block-touch journal recorded as open when
        /// the agent was killed. A journaled block whose watermark advanced past its open
        /// time gets a Stop stamped at its last proof of life, carrying the journaled
        /// identity, record type and time-sheet date; a block that never advanced, or one
        /// with the default owner, is discarded. Every handled row is removed from the
        /// journal, and the Stop is enqueued for batch sync.
        /// </summary>
        private async Task RecoverJournaledBlockTouchesOnStartupAsync()
        {
            // Unlike session recovery, this step does not wait for the table or the user, and it
            // signals no completion.
            try
            {
                if (_localDb?.TaskLogBlockTouchesTable == null)
                {
                    _loggingManager.Info("[TaskTracker] WatermarkRecovery: table unavailable — skipping.");
                    return;
                }

                var rows = await _localDb.TaskLogBlockTouchesTable.ToListAsync().ConfigureAwait(false);
                if (rows == null || rows.Count == 0) return;

                var currentUserId = _inMemoryDb?.UserContextAppEntity?.UserId.ToString();
                _loggingManager.Info($"[TaskTracker] WatermarkRecovery: read {rows.Count} journaled open-block watermark(s).");

                foreach (var row in rows)
                {
                    try
                    {
                        // A null row or one with an empty id cannot be matched to a session and is
                        // skipped without being deleted.
                        if (row == null || row.Id == Guid.Empty) continue;
                        // A row is skipped only when both ids are known and differ, ignoring case.
                        // Rows with no user id, or a run with no resolved user, are still
                        // processed.
                        if (!string.IsNullOrEmpty(row.UserId)
                            && !string.IsNullOrEmpty(currentUserId)
                            && !string.Equals(row.UserId, currentUserId, StringComparison.OrdinalIgnoreCase)) continue;

                        var owner = (TaskLogBlockOwner)row.Owner;
                        // A block with the default owner value is discarded without a Stop.
                        if (owner == default(TaskLogBlockOwner))
                        {
                            DeletePersistedBlockTouch(row.Id);
                            continue;
                        }

                        // A watermark that never moved past the open time shows no proof the block
                        // was alive, so it is dropped instead of closed.
                        if (row.TouchUtc <= row.OpenedUtc)
                        {
                            _loggingManager.Info($"[TaskTracker] WatermarkRecovery: discarding {owner} block {row.Id} — watermark never advanced past {row.OpenedUtc:O}.");
                            DeletePersistedBlockTouch(row.Id);
                            continue;
                        }

                        _loggingManager.Info($"[TaskTracker] WatermarkRecovery: closing {owner} block for session {row.Id} recordType={(TaskRecordType)row.RecordType} opened={row.OpenedUtc:O} lastProofOfLife={row.TouchUtc:O} (agent was killed while the block was open).");
                        // AccumulatedSeconds is left null because the journal holds no
                        // accumulator. The stop is stamped at the last touch, and record type and
                        // time-sheet date are taken from the journal.
                        _batchSync.Enqueue(new TaskLogAppEntity
                        {
                            SessionId = row.Id,
                            TaskId = row.TaskId,
                            ProjectAreaId = row.ProjectAreaId,
                            ActivityTypeId = row.ActivityTypeId,
                            Type = TaskEventType.Stop,
                            OccurredUtc = DateTime.SpecifyKind(row.TouchUtc, DateTimeKind.Utc),
                            Reason = null,
                            TrackerMode = (TaskTrackerMode)row.TrackerMode,
                            AccumulatedSeconds = null,
                            RecordType = (TaskRecordType)row.RecordType,
                            TimeSheetDate = row.TimeSheetDate
                        }, persist: true);
                        // The journal row is deleted after the enqueue, so a throw in between
                        // keeps it for the next startup.
                        DeletePersistedBlockTouch(row.Id);
                    }
                    catch (Exception ex)
                    {
                        _loggingManager.Error(ex, "RecoverJournaledBlockTouchesOnStartupAsync:row", "TaskTrackerService");
                    }
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, "RecoverJournaledBlockTouchesOnStartupAsync", "TaskTrackerService");
            }
        }

        #endregion
    }
}
