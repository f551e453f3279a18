/*
 * Contract for a working-hours view model that raises property-change notifications; after
 * LoadWorkingHours, callers read five message lists of WorkingHoursMessagesListModel plus the
 * regular and shift schedule lists, all settable.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

public interface IWorkingHoursViewModel : INotifyPropertyChanged
{
    void LoadWorkingHours();

    /// <summary>
    /// All five message lists share the WorkingHoursMessagesListModel element type and differ only
    /// in which kind of message each holds.
    /// </summary>
    List<WorkingHoursMessagesListModel> WorkingHoursMessagesList { get; set; }

    List<WorkingHoursMessagesListModel> ShiftWorkingHoursMessagesList { get; set; }

    List<WorkingHoursMessagesListModel> LateMessagesList { get; set; }

    List<WorkingHoursMessagesListModel> BreaksMessagesList { get; set; }

    List<WorkingHoursMessagesListModel> ExceptionsMessagesList { get; set; }

    List<WorkingHoursModel> WorkingHours { get; set; }

    List<ShiftWorkingHoursModel> ShiftWorkingHours { get; set; }
}
