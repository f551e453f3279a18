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
        private long _idleTimeInMilliseconds;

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
                OnPropertyChanged(nameof(PrStartTime));
            }
        }

        public ApplicationDateTimeEntity FinishDateTimeEntity
        {
            get => _finishDateTimeEntity;
            set
            {
                _finishDateTimeEntity = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FinishTimeWithoutLabel));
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
                OnPropertyChanged(nameof(WorkingTimeDisplay));
            }
        }

        public long IdleTimeInMilliseconds
        {
            get => _idleTimeInMilliseconds;
            set
            {
                _idleTimeInMilliseconds = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IdleTimeDisplay));
            }
        }

        public string WorkingTimeDisplay => HoursAndMinutes(WorkingTimeInMilliseconds);

        public string IdleTimeDisplay => HoursAndMinutes(IdleTimeInMilliseconds);

        /// <summary>
        /// When the day's first stretch started, in local time.
        /// </summary>
        public string PrStartTime => StartDateTimeEntity?.RunningDateTime.ToLocalTime().ToString("hh:mm tt");

        /// <summary>
        /// When the day was finished, in local time; empty while it is not.
        /// </summary>
        public string FinishTimeWithoutLabel => FinishDateTimeEntity?.RunningDateTime.ToLocalTime().ToString("hh:mm tt");

        public event PropertyChangedEventHandler PropertyChanged;

        private static string HoursAndMinutes(long milliseconds)
        {
            var duration = TimeSpan.FromMilliseconds(milliseconds);
            return $"{(int)duration.TotalHours:00}h {duration.Minutes:00}m";
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
