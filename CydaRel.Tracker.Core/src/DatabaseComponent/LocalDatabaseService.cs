using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;

namespace CydaRel.Tracker.Core.DatabaseComponent
{
    /// <summary>
    /// The local SQLite database (sqlite-net) in &lt;CydaRelDBPathNew&gt;/&lt;ProductModuleName&gt;/.
    /// It is opened and its tables created in the background; until that has finished the
    /// connection and the tables read null, so callers wait for them or skip their write.
    /// </summary>
    public class LocalDatabaseService : ILocalDatabaseService
    {
        public const string DatabaseFileName = "tracker.db";

        private readonly ILoggingManager _loggingManager;
        private readonly string _databasePath;
        /// <summary>
        /// Completes once the database is open and its tables exist, or opening failed (logged).
        /// </summary>
        private readonly Task _initialization;

        public LocalDatabaseService(ILoggingManager loggingManager, IConfigManager configManager)
        {
            _loggingManager = loggingManager;
            _databasePath = Path.Combine(configManager.CydaRelDBPathNew, configManager.ProductModuleName, DatabaseFileName);
            _initialization = InitializeAsync();
        }

        public SQLiteAsyncConnection SqlLiteAsyncConnection { get; private set; }

        public AsyncTableQuery<TaskSessionDbEntity> TaskSessionsTable { get; private set; }

        public AsyncTableQuery<TaskLogBlockTouchDbEntity> TaskLogBlockTouchesTable { get; private set; }

        public AsyncTableQuery<TaskTrackerDayMarkerDbEntity> TaskTrackerDayMarkersTable { get; private set; }

        private async Task InitializeAsync()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_databasePath));
                var connection = new SQLiteAsyncConnection(_databasePath);
                await connection.CreateTablesAsync<TaskSessionDbEntity, TaskLogBlockTouchDbEntity, TaskTrackerDayMarkerDbEntity,
                    WorkTimeMatrixDbEntity, TrackerWebcamSnapshotsDbEntity>().ConfigureAwait(false);
                await connection.CreateTableAsync<ApplicationTimeRestrictionViolatedAppDbEntity>().ConfigureAwait(false);

                TaskSessionsTable = connection.Table<TaskSessionDbEntity>();
                TaskLogBlockTouchesTable = connection.Table<TaskLogBlockTouchDbEntity>();
                TaskTrackerDayMarkersTable = connection.Table<TaskTrackerDayMarkerDbEntity>();
                // Published last, so a writer that sees the connection also finds its table.
                SqlLiteAsyncConnection = connection;
                _loggingManager.Info($"Local database opened at {_databasePath}.");
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(InitializeAsync), nameof(LocalDatabaseService));
            }
        }

        public async Task<int> InsertOrReplaceAsync(object entity)
        {
            await _initialization.ConfigureAwait(false);
            var connection = SqlLiteAsyncConnection;
            if (connection == null)
            {
                throw new InvalidOperationException("The local database could not be opened at " + _databasePath + ".");
            }

            return await connection.InsertOrReplaceAsync(entity).ConfigureAwait(false);
        }

        /// <summary>
        /// The literal's surrounding single quotes are dropped and the key is passed as a
        /// parameter, so "'3f2504e0-…'" and "1" both match their rows.
        /// </summary>
        public async Task DeleteRecordAsync<T>(string primaryKeyLiteral)
        {
            await _initialization.ConfigureAwait(false);
            var connection = SqlLiteAsyncConnection;
            if (connection == null)
            {
                return;
            }

            var mapping = await connection.GetMappingAsync(typeof(T)).ConfigureAwait(false);
            var key = primaryKeyLiteral?.Trim().Trim('\'');
            var deleted = await connection.ExecuteAsync(
                $"DELETE FROM \"{mapping.TableName}\" WHERE \"{mapping.PK.Name}\" = ?", key).ConfigureAwait(false);
            _loggingManager.Info($"Deleted {deleted} row(s) from {mapping.TableName} with key {key}.");
        }
    }
}
