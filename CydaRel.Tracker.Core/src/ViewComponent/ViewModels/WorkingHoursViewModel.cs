using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The Hours tab: the tracking hours and the minimum working hours of each working day of the server's
    /// configuration, the day's fixed break, and the late allowances and exceptions (none are configured here).
    /// </summary>
    public class WorkingHoursViewModel : ViewModelBase, IWorkingHoursViewModel
    {
        private const double RowHeight = 30;

        private readonly IInMemoryDb _inMemoryDb;
        private List<WorkingHoursMessagesListModel> _workingHoursMessagesList = new List<WorkingHoursMessagesListModel>();
        private List<WorkingHoursMessagesListModel> _shiftWorkingHoursMessagesList = new List<WorkingHoursMessagesListModel>();
        private List<WorkingHoursMessagesListModel> _lateMessagesList = new List<WorkingHoursMessagesListModel>();
        private List<WorkingHoursMessagesListModel> _breaksMessagesList = new List<WorkingHoursMessagesListModel>();
        private List<WorkingHoursMessagesListModel> _exceptionsMessagesList = new List<WorkingHoursMessagesListModel>();
        private bool _workingHoursDataVisibility;

        public WorkingHoursViewModel(IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
            _inMemoryDb.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(IInMemoryDb.TrackerConfigFromServer))
                {
                    LoadWorkingHours();
                }
            };
            LoadWorkingHours();
        }

        public List<WorkingHoursMessagesListModel> WorkingHoursMessagesList
        {
            get => _workingHoursMessagesList;
            set
            {
                _workingHoursMessagesList = value;
                OnPropertyChanged(nameof(WorkingHoursMessagesList));
                OnPropertyChanged(nameof(TrackingHoursListHeight));
            }
        }

        public List<WorkingHoursMessagesListModel> ShiftWorkingHoursMessagesList
        {
            get => _shiftWorkingHoursMessagesList;
            set
            {
                _shiftWorkingHoursMessagesList = value;
                OnPropertyChanged(nameof(ShiftWorkingHoursMessagesList));
                OnPropertyChanged(nameof(WorkingHoursListHeight));
            }
        }

        public List<WorkingHoursMessagesListModel> LateMessagesList
        {
            get => _lateMessagesList;
            set
            {
                _lateMessagesList = value;
                OnPropertyChanged(nameof(LateMessagesList));
                OnPropertyChanged(nameof(LatesListHeight));
            }
        }

        public List<WorkingHoursMessagesListModel> BreaksMessagesList
        {
            get => _breaksMessagesList;
            set
            {
                _breaksMessagesList = value;
                OnPropertyChanged(nameof(BreaksMessagesList));
                OnPropertyChanged(nameof(BreaksListHeight));
            }
        }

        public List<WorkingHoursMessagesListModel> ExceptionsMessagesList
        {
            get => _exceptionsMessagesList;
            set
            {
                _exceptionsMessagesList = value;
                OnPropertyChanged(nameof(ExceptionsMessagesList));
                OnPropertyChanged(nameof(ExceptionsListHeight));
            }
        }

        public List<WorkingHoursModel> WorkingHours { get; set; } = new List<WorkingHoursModel>();

        public List<ShiftWorkingHoursModel> ShiftWorkingHours { get; set; } = new List<ShiftWorkingHoursModel>();

        public bool WorkingHoursDataVisibility
        {
            get => _workingHoursDataVisibility;
            set
            {
                _workingHoursDataVisibility = value;
                OnPropertyChanged(nameof(WorkingHoursDataVisibility));
            }
        }

        public double TrackingHoursListHeight => WorkingHoursMessagesList.Count * RowHeight;

        public double WorkingHoursListHeight => ShiftWorkingHoursMessagesList.Count * RowHeight;

        public double LatesListHeight => LateMessagesList.Count * RowHeight;

        public double BreaksListHeight => BreaksMessagesList.Count * RowHeight;

        public double ExceptionsListHeight => ExceptionsMessagesList.Count * RowHeight;

        public void LoadWorkingHours()
        {
            Utilities.TryCatch("Loading the working hours", () =>
            {
                WorkingHours = _inMemoryDb.TrackerConfigFromServer?.WorkHours?.Where(x => x.IsWorkingDay).OrderBy(x => x.DayOfWeekEnum).ToList()
                               ?? new List<WorkingHoursModel>();
                OnPropertyChanged(nameof(WorkingHours));
                WorkingHoursMessagesList = WorkingHours
                    .Select(x => Message($"{DayName(x.DayOfWeekEnum)}: {x.WorkStartTime:hh\\:mm} - {x.WorkEndTime:hh\\:mm} ({x.TimeZoneShortName})"))
                    .ToList();
                ShiftWorkingHoursMessagesList = WorkingHours
                    .Select(x => Message(x.HaveFlexibleWorkingHours
                        ? $"{DayName(x.DayOfWeekEnum)}: {x.MinWorkingHours} hours, flexible"
                        : $"{DayName(x.DayOfWeekEnum)}: {x.MinWorkingHours} hours"))
                    .ToList();
                var fixedBreak = _inMemoryDb.FixedBreakTimings;
                BreaksMessagesList = fixedBreak?.BreakStartTimeInUtc == null || fixedBreak.BreakEndTimeInUtc == null
                    ? new List<WorkingHoursMessagesListModel>()
                    : new List<WorkingHoursMessagesListModel>
                    {
                        Message($"{fixedBreak.BreakStartTimeInUtc.RunningDateTime.ToLocalTime():HH:mm} - {fixedBreak.BreakEndTimeInUtc.RunningDateTime.ToLocalTime():HH:mm}")
                    };
                LateMessagesList = new List<WorkingHoursMessagesListModel>();
                ExceptionsMessagesList = new List<WorkingHoursMessagesListModel>();
                WorkingHoursDataVisibility = WorkingHours.Count > 0;
            });
        }

        /// <summary>
        /// The server numbers the days from Sunday = 0.
        /// </summary>
        private static string DayName(int dayOfWeekEnum)
        {
            return CultureInfo.InvariantCulture.DateTimeFormat.GetDayName((DayOfWeek)(dayOfWeekEnum % 7));
        }

        private static WorkingHoursMessagesListModel Message(string message)
        {
            return new WorkingHoursMessagesListModel { Message = message };
        }
    }
}
