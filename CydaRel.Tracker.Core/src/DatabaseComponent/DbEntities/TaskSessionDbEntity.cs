using System;
using SQLite;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Enums;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;

namespace CydaRel.Tracker.Core.DatabaseComponent.DbEntities
{
    /// <summary>
    /// The open task session as saved for crash recovery: a row left behind at startup is a
    /// session the previous process never closed.
    /// </summary>
    public class TaskSessionDbEntity
    {
        /// <summary>
        /// SQLite-net needs a parameterless constructor to create objects for rows it reads.
        /// </summary>
        public TaskSessionDbEntity()
        {
        }

        public TaskSessionDbEntity(TaskSessionAppEntity session)
        {
            Id = session.SessionId;
            TaskId = session.TaskId;
            ProjectId = session.ProjectId;
            ActivityTypeId = session.ActivityTypeId;
            StartedUtc = session.StartedUtc;
            PausedAtUtc = session.PausedAtUtc;
            TotalPausedSeconds = (long)session.TotalPausedDuration.TotalSeconds;
            // A session with neither a task nor a project is stored with the NoTask mode, which is
            // how recovery tells a task-less session to resume.
            StartedInMode = string.IsNullOrEmpty(session.TaskId) && string.IsNullOrEmpty(session.ProjectId)
                ? (byte)TaskTrackerMode.NoTask
                : (byte)session.StartedInMode;
            State = (int)session.State;
        }

        /// <summary>
        /// The session id, so saving the same session again replaces its row.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }

        public string UserId { get; set; }

        public string TaskId { get; set; }

        public string ProjectId { get; set; }

        public string ActivityTypeId { get; set; }

        public DateTime StartedUtc { get; set; }

        public DateTime LastPersistedUtc { get; set; }

        public DateTime? PausedAtUtc { get; set; }

        public long TotalPausedSeconds { get; set; }

        public byte StartedInMode { get; set; }

        public int State { get; set; }
    }
}
