using System;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.DatabaseComponent
{
    /// <summary>
    /// Writes the behaviour rule alerts held in memory to the local database; rows already written
    /// are replaced, not repeated.
    /// </summary>
    public class SyncBehaviourRuleViolatedApplications : ISyncBehaviourRuleViolatedApplications
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly ILoggingManager _loggingManager;

        public SyncBehaviourRuleViolatedApplications(IInMemoryDb inMemoryDb, ILocalDatabaseService localDatabaseService, ILoggingManager loggingManager)
        {
            _inMemoryDb = inMemoryDb;
            _localDatabaseService = localDatabaseService;
            _loggingManager = loggingManager;
        }

        public async Task SyncBehaviourRuleViolatedApplicationsFromInMemoryToLocalDatabase()
        {
            var violations = _inMemoryDb.ApplicationTimeRestrictionViolatedApplications?.ToList();
            if (violations == null || violations.Count == 0)
            {
                return;
            }
            foreach (var violation in violations)
            {
                await _localDatabaseService.InsertOrReplaceAsync(new ApplicationTimeRestrictionViolatedAppDbEntity(violation)).ConfigureAwait(false);
            }
            _loggingManager.Info($"Saved {violations.Count} behaviour rule alert(s) to the local database.");
        }
    }
}
