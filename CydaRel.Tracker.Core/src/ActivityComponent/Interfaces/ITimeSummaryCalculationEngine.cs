/*
 * Contract for an engine with start and stop calls around time calculation, plus a builder that
 * turns a date, an optional user and day summaries into one time summary entity.
 */
using System;
using System.Collections.Generic;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces;

public interface ITimeSummaryCalculationEngine
{
    void StartTrackingTimeCalculation();
    void StopTrackingTimeCalculation();
    void CalculateTimes();

    TimeSummaryAppEntity GetTimeSummaryAppEntity(DateTime timeSheetDate, Guid? userId,
        List<DayActivitySummaryModel> dayActivitySummaryModels);
}
