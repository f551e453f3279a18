/*
 * Builds the list of tracker events for the timesheet day currently on display.
 * LoadEventsForTheDay runs on RefreshCommand or when called directly. It filters the in-memory
 * events to the displayed date and the current user, orders them newest first, maps each to a
 * display model and replaces TrackerEvents, which raises PropertyChanged. The class implements
 * INotifyPropertyChanged itself.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CydaRel.Tracker.Core.Annotations;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class TimeEventsViewModel : ITimeEventsViewModel, INotifyPropertyChanged
    {
        private readonly ILoggingManager _loggingManager;
        private readonly IInMemoryDb _inMemoryDb;

        public TimeEventsViewModel(ILoggingManager loggingManager,
            IInMemoryDb inMemoryDb)
        {
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            RefreshCommand = new RelayCommand(LoadEventsForTheDay);
        }

        public RelayCommand RefreshCommand { get; }

        /// <summary>
        /// Null until the first successful load. The list is always replaced whole through the
        /// setter, never edited in place, so bindings are notified.
        /// </summary>
        private System.Collections.Generic.List<TrackerEventsSummaryDisplayModel> _trackerEvents;

        public System.Collections.Generic.List<TrackerEventsSummaryDisplayModel> TrackerEvents
        {
            get => _trackerEvents;
            set
            {
                _trackerEvents = value;
                OnPropertyChanged(nameof(TrackerEvents));
            }
        }

        public void LoadEventsForTheDay()
        {
            try
            {
                _loggingManager.Info("Load events.");

                // The null check on TimeSummaryAppEntity sits inside the predicate, so with no
                // summary every event is filtered out and the list is empty. UserContextAppEntity
                // is read only for events whose date matches.
                var dbEvents = _inMemoryDb.TrackerEventModels
                    .Where(x => _inMemoryDb.TimeSummaryAppEntity != null &&
                                x.TimeSheetDate == _inMemoryDb.TimeSummaryAppEntity.DisplayTimeSheetDate &&
                                x.UserId == _inMemoryDb.UserContextAppEntity.UserId)
                    .OrderByDescending(x => x.AlertDateTime)
                    .ToList();

                _loggingManager.Info($"Found {dbEvents.Count} events.");

                TrackerEvents = dbEvents.Select(x => new TrackerEventsSummaryDisplayModel()
                {
                    EventDateTime = x.AlertDateTime,
                    EventSummary = x.AlertName
                }).ToList();
            }
            catch (Exception e)
            {
                // On any failure the error is logged and TrackerEvents keeps its earlier list,
                // because the assignment is the last step.
                _loggingManager.Error(e);
            }
        }

        /// <summary>
        /// CallerMemberName would supply the calling property's name, but the setter here passes
        /// nameof explicitly.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
