using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>
    /// The user's current break record: a set BreakInTime with no BreakOutTime is an open break.
    /// </summary>
    public class TimeBreakDetailsAppEntity : INotifyPropertyChanged
    {
        private DateTime? _breakInTime;
        private DateTime? _breakOutTime;

        public DateTime? BreakInTime
        {
            get => _breakInTime;
            set
            {
                _breakInTime = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(BreakInDisplayTimeWithoutLabel));
            }
        }

        /// <summary>
        /// When the break started, in local time.
        /// </summary>
        public string BreakInDisplayTimeWithoutLabel => BreakInTime?.ToLocalTime().ToString("hh:mm tt");

        public DateTime? BreakOutTime
        {
            get => _breakOutTime;
            set
            {
                _breakOutTime = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
