using System;
using System.Collections.Generic;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using Xunit;

namespace Core.Tests
{
    public class InMemoryDbTests
    {
        [Fact]
        public void OvernightShiftStaysActiveAfterMidnightUntilItsEnd()
        {
            // Friday 22:00-06:00 UTC: it crosses into Saturday, and its end is excluded.
            var db = new InMemoryDb
            {
                TrackerConfigFromServer = new TrackerConfigFromServerModel
                {
                    WorkHours = new List<WorkingHoursModel>
                    {
                        new WorkingHoursModel
                        {
                            // The cast stores Friday as the number DayOfWeek gives it, 5.
                            DayOfWeekEnum = (int)DayOfWeek.Friday,
                            WorkStartTime = TimeSpan.FromHours(22),
                            WorkEndTime = TimeSpan.FromHours(6)
                        }
                    }
                }
            };

            // 3 May 2024 is a Friday; 21:59 is a minute before the 22:00 start.
            Assert.False(db.IsThereAnActiveShiftNow(At(2024, 5, 3, 21, 59)));
            // 03:00 Saturday falls inside Friday's shift.
            Assert.True(db.IsThereAnActiveShiftNow(At(2024, 5, 4, 3, 0)));
            // 06:00 is the shift's end and does not count as active.
            Assert.False(db.IsThereAnActiveShiftNow(At(2024, 5, 4, 6, 0)));
            // Saturday evening has no shift of its own.
            Assert.False(db.IsThereAnActiveShiftNow(At(2024, 5, 4, 23, 0)));
        }

        private static ApplicationDateTimeEntity At(int year, int month, int day, int hour, int minute)
        {
            return new ApplicationDateTimeEntity(new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc));
        }
    }
}
