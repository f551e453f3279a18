using System.ComponentModel;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

/// <summary>
/// The half-idle prompt: the user has been idle for a while and is asked to click the window if
/// working, before the idle time counts in full.
/// </summary>
public interface IHalfIdleTimeViewModel : INotifyPropertyChanged
{
    IInMemoryDb InMemoryDb { get; }

    /// <summary>
    /// Seconds left before the idle time counts in full.
    /// </summary>
    int FullIdleTimeCountDown { get; set; }

    /// <summary>
    /// The user clicked the window: they are working.
    /// </summary>
    void HandleWindowClickedToProveAsWorking();
}
