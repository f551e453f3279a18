using System.Collections.Generic;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ConfigComponent.Interfaces;

/// <summary>
/// Works out which timesheet (shift) day a moment belongs to.
/// </summary>
public interface IDateCalendarService
{
    /// <summary>
    /// The timesheet date the moment at falls on under the given working hours; its RunningDate
    /// is that day.
    /// </summary>
    ApplicationDateTimeEntity GetTimeSheetDateBasedOnTime(List<WorkingHoursModel> workHours, ApplicationDateTimeEntity at);
}
