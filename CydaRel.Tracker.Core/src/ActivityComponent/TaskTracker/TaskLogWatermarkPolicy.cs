using System.Collections.Generic;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>
    /// Watermark and interval policy for the block-touch log. Only an ADVANCED touch
    /// may be published: every publish must move the open block's stored touch
    /// forward past its publish watermark.
    /// </summary>
    internal static class TaskLogWatermarkPolicy
    {
        internal const int MinCadenceSeconds = 15;
        internal const int DefaultCadenceSeconds = 60;

        /// <summary>Clamp the publish cadence into the safe band.</summary>
        internal static int ResolveCadenceSeconds(int configuredSeconds)
        {
            // Values below the minimum fall back to the default, not to the minimum. 10 becomes
            // 60, while 20 stays 20.
            return configuredSeconds >= MinCadenceSeconds ? configuredSeconds : DefaultCadenceSeconds;
        }

        /// <summary>
        /// The OPEN block's Opened stamp: the end of the latest ended pause segment,
        /// else the session start.
        /// </summary>
        internal static System.DateTime ResolveAccruingSinceUtc(TaskSessionAppEntity session)
        {
            if (session == null) return default(System.DateTime);
            System.DateTime accruingSince = session.StartedUtc;
            if (session.PauseSegments != null)
            {
                foreach (var segment in session.PauseSegments)
                {
                    // Open pause segments (no end yet) are ignored, and ends earlier than the
                    // session start never move the stamp backwards.
                    if (segment == null || !segment.EndUtc.HasValue) continue;
                    if (segment.EndUtc.Value > accruingSince) accruingSince = segment.EndUtc.Value;
                }
            }
            return accruingSince;
        }

        /// <summary>
        /// Accrued seconds for the open block: frozen wall clock while paused,
        /// otherwise elapsed minus accrued pause. Never negative.
        /// </summary>
        internal static long ResolveEffectiveSeconds(TaskSessionAppEntity session, System.DateTime nowUtc, System.DateTime? endOverrideUtc = null)
        {
            if (session == null) return 0L;
            // An explicit end wins over the pause moment, which wins over now, so a paused session
            // reports the same total on every call.
            var end = endOverrideUtc ?? session.PausedAtUtc ?? nowUtc;
            // Example: started 10:00:00, now 10:05:00, 60 s paused gives 240 s. Fractional seconds
            // are truncated by the cast.
            var effective = end - session.StartedUtc - session.TotalPausedDuration;
            return effective.TotalSeconds > 0 ? (long)effective.TotalSeconds : 0L;
        }

        /// <summary>
        /// User-facing bucket for the OPEN block: Break on a break state, else
        /// Working.
        /// </summary>
        internal static TaskRecordType ResolveRecordType(TaskSessionState state)
        {
            return (state == TaskSessionState.CustomBreakRunning || state == TaskSessionState.FixedBreakRunning)
                ? TaskRecordType.Break
                : TaskRecordType.Working;
        }

        /// <summary>
        /// Opened anchor for a paused block is the pause moment; a running block
        /// anchors at the accruing boundary.
        /// </summary>
        internal static System.DateTime ResolveOpenedUtc(TaskSessionAppEntity session, System.DateTime nowUtc)
        {
            if (session == null) return nowUtc;
            // Only these two states anchor at the pause moment; every other state, break states
            // included, anchors at the accruing boundary.
            if (session.State == TaskSessionState.UserPaused || session.State == TaskSessionState.FixedBreakPaused)
                return session.PausedAtUtc ?? nowUtc;
            return ResolveAccruingSinceUtc(session);
        }

        /// <summary>
        /// The value a touch should be WRITTEN as: <paramref name="nowUtc"/>, capped at
        /// the block's scheduled ceiling.
        /// </summary>
        /// <returns>The newer touch value to write, or null when the candidate is not
        /// later than the block's opened stamp and current touch (never move a block
        /// backwards, and never touch a no-op).</returns>
        internal static System.DateTime? ResolveAdvancedTouchUtc(TaskLogBlockTouchAppEntity entry, System.DateTime nowUtc)
        {
            if (entry == null) return null;

            // HARD SCHEDULED CEILING: a block must never be written
            // past its scheduled end.
            var candidateUtc = nowUtc;
            // Capping happens before the comparisons, so a block already touched at its ceiling
            // yields null instead of a repeated write.
            if (entry.ScheduledCeilingUtc.HasValue && candidateUtc > entry.ScheduledCeilingUtc.Value)
                candidateUtc = entry.ScheduledCeilingUtc.Value;

            // Example: opened 10:00, touch 10:03, ceiling 10:04, now 10:06 gives 10:04. A second
            // call then gives null because 10:04 is not later than the touch.
            if (candidateUtc <= entry.OpenedUtc) return null;
            if (candidateUtc <= entry.TouchUtc) return null;
            return candidateUtc;
        }

        /// <summary>
        /// Watermark PUBLISH dedupe: publish iff the OPEN block advanced since its
        /// per-block publish watermark.
        /// </summary>
        internal static bool ShouldPublish(TaskLogBlockTouchAppEntity entry)
        {
            if (entry == null) return false;
            // A block with a pending watermark is never selected again until that flag is cleared
            // elsewhere.
            if (entry.WatermarkPending) return false;
            // Strictly-advanced touch vs the later of the last published touch
            // and the opened stamp.
            var baselineUtc = entry.LastPublishedTouchUtc > entry.OpenedUtc
                ? entry.LastPublishedTouchUtc
                : entry.OpenedUtc;
            // Strictly greater: a touch equal to the last published value or to the opened stamp
            // does not publish.
            return entry.TouchUtc > baselineUtc;
        }

        /// <summary>
        /// Build the wire <see cref="TaskLogAppEntity"/> for a publish attempt
        /// (<c>Type = Heartbeat</c>), spanning the block from its opened stamp to its touch.
        /// </summary>
        internal static TaskLogAppEntity BuildWatermarkEvent(TaskLogBlockTouchAppEntity entry)
        {
            if (entry == null) return null;
            return new TaskLogAppEntity
            {
                SessionId = entry.SessionId,
                TaskId = entry.TaskId,
                ProjectAreaId = entry.ProjectAreaId,
                ActivityTypeId = entry.ActivityTypeId,
                Type = TaskEventType.Heartbeat,
                OccurredUtc = entry.TouchUtc,
                TrackerMode = entry.TrackerMode,
                AccumulatedSeconds = entry.AccumulatedSeconds,
                RecordType = entry.RecordType,
                TimeSheetDate = entry.TimeSheetDate,
                BlockStartUtc = entry.OpenedUtc,
                BlockEndUtc = entry.TouchUtc,
            };
        }

        /// <summary>
        /// Select every block whose touch gate (<see cref="ShouldPublish"/>) passes,
        /// OLDEST FIRST by opened stamp. Pure selection only.
        /// </summary>
        internal static List<TaskLogBlockTouchAppEntity> SelectPublishable(IEnumerable<TaskLogBlockTouchAppEntity> entries)
        {
            var selected = new List<TaskLogBlockTouchAppEntity>();
            // Null input yields an empty list, never null.
            if (entries == null) return selected;
            foreach (var entry in entries)
            {
                if (ShouldPublish(entry)) selected.Add(entry);
            }
            // Oldest first, so earlier blocks reach the wire before later ones. List.Sort is not
            // stable, so blocks with equal opened stamps keep no defined order.
            selected.Sort((a, b) => a.OpenedUtc.CompareTo(b.OpenedUtc));
            return selected;
        }
    }

    /// <summary>
    /// WAKE-SKIP gate for the heartbeat tick. The first tick after a wake lands
    /// well past the previous cadence tick; publishing it would clamp the block's
    /// tail to that first wake second.
    ///
    /// SKIP the publish when the inter-tick gap EXCEEDS the cadence (a wake).
    /// SELF-HEALING: an armed skip is not repeated on the following tick unless
    /// more than 1.5 cadence has passed since it was armed.
    /// </summary>
    internal sealed class WakeSkipGate
    {
        private bool _skipped;
        private System.DateTime? _skippedAtUtc;

        internal bool ShouldSkip(
            System.DateTime nowUtc,
            System.DateTime previousTickUtc,
            int cadenceSeconds)
        {
            if (previousTickUtc == default(System.DateTime))
            {
                // A default previous tick means no earlier tick is known, so any armed state is
                // dropped and the tick publishes.
                Clear();
                return false; // first tick after (re)start: nothing sustained
            }
            // A gap longer than the cadence is treated as a wake.
            if ((nowUtc - previousTickUtc).TotalSeconds > cadenceSeconds)
            {
                // Skip unless already armed; an armed skip older than
                // 1.5 cadence re-arms and skips again.
                if (!_skipped
                    || (_skippedAtUtc.HasValue
                        && (nowUtc - _skippedAtUtc.Value).TotalSeconds > cadenceSeconds * 1.5))
                {
                    _skipped = true;
                    _skippedAtUtc = nowUtc;
                    return true;
                }
            }
            // Reached on a normal-gap tick and on an already-armed long gap alike; both disarm the
            // gate.
            Clear(); // normal cadence tick
            return false;
        }

        /// <summary>Drops the armed state so the next eligible wake skips again.</summary>
        internal void Clear()
        {
            _skipped = false;
            _skippedAtUtc = null;
        }
    }
}
