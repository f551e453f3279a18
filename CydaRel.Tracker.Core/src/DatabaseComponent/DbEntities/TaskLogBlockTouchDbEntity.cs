/*
 * Converts a tracked task block between its in-app form and a SQLite row. The constructor flattens
 * the app entity, storing enum values as ints and stamping the save time, and ToAppEntity rebuilds
 * the app entity from a loaded row. Enums round-trip through int casts, so their numeric values
 * must stay stable once rows are stored.
 */
using System;
using SQLite;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;

namespace CydaRel.Tracker.Core.DatabaseComponent.DbEntities
{
    public class TaskLogBlockTouchDbEntity
    {
        public TaskLogBlockTouchDbEntity()
        {
        }

        public TaskLogBlockTouchDbEntity(TaskLogBlockTouchAppEntity entry)
        {
            // A null entry leaves every property at its default rather than throwing.
            if (entry == null)
            {
                return;
            }

            Id = entry.SessionId;
            Owner = (int)entry.Owner;
            RecordType = (int)entry.RecordType;
            OpenedUtc = entry.OpenedUtc;
            TouchUtc = entry.TouchUtc;
            ScheduledCeilingUtc = entry.ScheduledCeilingUtc;
            AccumulatedSeconds = entry.AccumulatedSeconds;
            TaskId = entry.TaskId;
            ProjectAreaId = entry.ProjectAreaId;
            ActivityTypeId = entry.ActivityTypeId;
            TrackerMode = (int)entry.TrackerMode;
            TimeSheetDate = entry.TimeSheetDate;
            // Set to the current UTC time on each conversion rather than copied from the entry.
            LastPersistedUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// The session id becomes the key, so two blocks with the same session id map to the same
        /// row.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }

        public int Owner { get; set; }

        public int RecordType { get; set; }

        public DateTime OpenedUtc { get; set; }

        public DateTime TouchUtc { get; set; }

        public DateTime? ScheduledCeilingUtc { get; set; }

        public long AccumulatedSeconds { get; set; }

        public string TaskId { get; set; }

        public string ProjectAreaId { get; set; }

        public string ActivityTypeId { get; set; }

        public int TrackerMode { get; set; }

        public DateTime? TimeSheetDate { get; set; }

        public DateTime LastPersistedUtc { get; set; }

        /// <summary>
        /// Neither conversion in this class reads or writes UserId.
        /// </summary>
        public string UserId { get; set; }

        public TaskLogBlockTouchAppEntity ToAppEntity()
        {
            // LastPublishedTouchUtc is seeded from TouchUtc, so a restored block treats its last
            // stored touch as already published; LastPersistedUtc is not carried back.
            return new TaskLogBlockTouchAppEntity
            {
                SessionId = Id,
                Owner = (TaskLogBlockOwner)Owner,
                RecordType = (TaskRecordType)RecordType,
                OpenedUtc = OpenedUtc,
                TouchUtc = TouchUtc,
                LastPublishedTouchUtc = TouchUtc,
                ScheduledCeilingUtc = ScheduledCeilingUtc,
                AccumulatedSeconds = AccumulatedSeconds,
                TaskId = TaskId,
                ProjectAreaId = ProjectAreaId,
                ActivityTypeId = ActivityTypeId,
                TrackerMode = (TaskTrackerMode)TrackerMode,
                TimeSheetDate = TimeSheetDate
            };
        }
    }
}
