using System.ComponentModel;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// The user's name and the day's worked time, idle time and start time.
/// </summary>
public interface ITrackerUsageViewModel : INotifyPropertyChanged
{
    IInMemoryDb InMemoryDb { get; }

    /// <summary>
    /// True when the company lets the user see idle time.
    /// </summary>
    bool canViewIdleTime { get; }

    string FullName { get; }

    bool IsUsageHidden { get; }

    string WorkedTime { get; }

    string IdleTime { get; }

    string IdleOnWorkingTime { get; }

    string IdleOnPersonalTime { get; }

    bool IsIdleInfoVisible { get; }

    string StartedAt { get; }
}
