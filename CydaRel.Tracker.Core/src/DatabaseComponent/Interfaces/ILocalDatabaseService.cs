using System.Threading.Tasks;
using SQLite;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;

namespace CydaRel.Tracker.Core.DatabaseComponent.Interfaces
{
    /// <summary>
    /// The local SQLite database. The connection and tables stay null until the database has been
    /// opened and its tables created.
    /// </summary>
    public interface ILocalDatabaseService
    {
        SQLiteAsyncConnection SqlLiteAsyncConnection { get; }

        AsyncTableQuery<TaskSessionDbEntity> TaskSessionsTable { get; }

        AsyncTableQuery<TaskLogBlockTouchDbEntity> TaskLogBlockTouchesTable { get; }

        AsyncTableQuery<TaskTrackerDayMarkerDbEntity> TaskTrackerDayMarkersTable { get; }

        Task<int> InsertOrReplaceAsync(object entity);

        /// <summary>
        /// Deletes the row of T whose primary key is the given SQL literal, e.g. "'3f2504e0-...'"
        /// or "1".
        /// </summary>
        Task DeleteRecordAsync<T>(string primaryKeyLiteral);
    }
}
