using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CydaRel.Tracker.Core.ServerComponent.Ett
{
    /// <summary>
    /// The sync status shown beside the sync button: when the last sync went through and how often
    /// the timed sync runs. ServerService sets both; the tracking view model sets the status text.
    /// </summary>
    public class StatusCounterProvider : IStatusCounterProvider, INotifyPropertyChanged
    {
        private DateTime? _trackerLatestSyncMarker;
        private TimeSpan? _trackerSyncPeriod;
        private DateTime? _userLastActiveOn;
        private DateTime? _serverTime;
        private string _currentStatusDisplay;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime? TrackerLatestSyncMarker
        {
            get => _trackerLatestSyncMarker;
            set
            {
                _trackerLatestSyncMarker = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan? TrackerSyncPeriod
        {
            get => _trackerSyncPeriod;
            set
            {
                _trackerSyncPeriod = value;
                OnPropertyChanged();
            }
        }

        public DateTime? UserLastActiveOn
        {
            get => _userLastActiveOn;
            set
            {
                _userLastActiveOn = value;
                OnPropertyChanged();
            }
        }

        public DateTime? ServerTime
        {
            get => _serverTime;
            set
            {
                _serverTime = value;
                OnPropertyChanged();
            }
        }

        public string CurrentStatusDisplay
        {
            get => _currentStatusDisplay;
            set
            {
                _currentStatusDisplay = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
