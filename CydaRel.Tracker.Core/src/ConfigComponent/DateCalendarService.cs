using System;
using System.Collections.Generic;
using System.Linq;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ConfigComponent
{
    /// <summary>
    /// The timesheet day of a moment is the user's local day (the working hours' time zone
    /// offset), except inside a shift that began the day before and runs past midnight: that time
    /// still belongs to the day the shift began. Without working hours the UTC day is used.
    /// </summary>
    public class DateCalendarService : IDateCalendarService
    {
        public ApplicationDateTimeEntity GetTimeSheetDateBasedOnTime(List<WorkingHoursModel> workHours, ApplicationDateTimeEntity at)
        {
            var offsetMinutes = workHours?.FirstOrDefault()?.TimeZoneOffset ?? 0;
            var local = at.RunningDateTime.AddMinutes(offsetMinutes);
            var timeSheetDate = local.Date;

            var previousDay = local.Date.AddDays(-1);
            var overnightShift = workHours?.FirstOrDefault(x => x.DayOfWeekEnum == (int)previousDay.DayOfWeek
                                                                && x.WorkStartLocalTime != null && x.WorkEndLocalTime != null
                                                                && x.WorkEndLocalTime <= x.WorkStartLocalTime);
            if (overnightShift != null && local.TimeOfDay < overnightShift.WorkEndLocalTime.Value)
            {
                timeSheetDate = previousDay;
            }

            return new ApplicationDateTimeEntity(at.RunningDateTime, timeSheetDate, at.IsTheTimeSpecifiedFromServer);
        }
    }
}
