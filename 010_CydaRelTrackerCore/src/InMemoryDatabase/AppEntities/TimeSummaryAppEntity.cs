using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>
    /// The time totals of the timesheet day. A set FinishDateTimeEntity means the day was finished.
    /// </summary>
    public class TimeSummaryAppEntity : INotifyPropertyChanged
    {
        private ApplicationDateTimeEntity _timeSheetDate;
        private ApplicationDateTimeEntity _startDateTimeEntity;
        private ApplicationDateTimeEntity _finishDateTimeEntity;
        private DateTime _displayTimeSheetDate;
        private long _workingTimeInMilliseconds;

        public ApplicationDateTimeEntity TimeSheetDate
        {
            get => _timeSheetDate;
            set
            {
                _timeSheetDate = value;
                OnPropertyChanged();
            }
        }

        public ApplicationDateTimeEntity StartDateTimeEntity
        {
            get => _startDateTimeEntity;
            set
            {
                _startDateTimeEntity = value;
                OnPropertyChanged();
            }
        }

        public ApplicationDateTimeEntity FinishDateTimeEntity
        {
            get => _finishDateTimeEntity;
            set
            {
                _finishDateTimeEntity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The timesheet date the views show.
        /// </summary>
        public DateTime DisplayTimeSheetDate
        {
            get => _displayTimeSheetDate;
            set
            {
                _displayTimeSheetDate = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayTimeSheetDateDisplay));
            }
        }

        /// <summary>
        /// Empty while no display date is set.
        /// </summary>
        public string DisplayTimeSheetDateDisplay =>
            DisplayTimeSheetDate == default(DateTime) ? string.Empty : DisplayTimeSheetDate.ToString("ddd, dd MMM yyyy");

        public long WorkingTimeInMilliseconds
        {
            get => _workingTimeInMilliseconds;
            set
            {
                _workingTimeInMilliseconds = value;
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
