using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using Xunit;

namespace Windows.Tests
{
    public class WorkingHoursTests
    {
        [Fact]
        public void ServerHoursInUtcShowAsLocalHoursAndAnOvernightShiftEndsTheNextDay()
        {
            // 02:00-10:00 UTC at UTC-5 (the page shows the local times).
            var hours = new WorkingHoursModel
            {
                DayOfWeekEnum = (int)DayOfWeek.Monday,
                WorkStartTime = TimeSpan.FromHours(2),
                WorkEndTime = TimeSpan.FromHours(10),
                TimeZoneOffset = -300,
                ReferenceDataDateEntity = new ApplicationDateTimeEntity(new DateTime(2024, 5, 6))
            };

            Assert.Equal(TimeSpan.FromHours(21), hours.WorkStartLocalTime);
            Assert.Equal(TimeSpan.FromHours(5), hours.WorkEndLocalTime);
            Assert.Equal(new DateTime(2024, 5, 6, 21, 0, 0), hours.WorkStartActualLocalTime.RunningDateTime);
            Assert.Equal(new DateTime(2024, 5, 7, 5, 0, 0), hours.WorkEndActualLocalTime.RunningDateTime);

            // 23:00-07:00 UTC at UTC+2 wraps past midnight the other way: 01:00-09:00 the same day.
            var eastern = new WorkingHoursModel
            {
                WorkStartTime = TimeSpan.FromHours(23),
                WorkEndTime = TimeSpan.FromHours(7),
                TimeZoneOffset = 120,
                ReferenceDataDateEntity = new ApplicationDateTimeEntity(new DateTime(2024, 5, 6))
            };
            Assert.Equal(TimeSpan.FromHours(1), eastern.WorkStartLocalTime);
            Assert.Equal(new DateTime(2024, 5, 6, 9, 0, 0), eastern.WorkEndActualLocalTime.RunningDateTime);
        }
    }
}
