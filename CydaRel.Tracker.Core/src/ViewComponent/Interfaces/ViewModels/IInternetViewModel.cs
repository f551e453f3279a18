/*
 * Contract exposing internet availability as a settable flag with change notification, plus
 * disposal.
 */
using System;
using System.ComponentModel;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

public interface IInternetViewModel : INotifyPropertyChanged, IDisposable
{
    bool IsInternetAvailable { get; set; }
}
