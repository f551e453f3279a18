using System;
using System.Collections.Generic;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Xunit;
using Tests.Shared;

namespace Windows.Tests
{
    public class UserBreaksTests
    {
        [Fact]
        public void TodayListsTheFixedAndUserBreaksNewestFirstAndAddsABreakWhenTheBreakRecordChanges()
        {
            var userId = Guid.NewGuid();
            var today = DateTime.Today;
            var db = new InMemoryDb
            {
                UserContextAppEntity = new UserContextAppEntity { UserId = userId },
                TimeBreakDetailsAppEntity = new TimeBreakDetailsAppEntity(),
                DayActivitySummaryModels = new List<DayActivitySummaryModel>
                {
                    Row(userId, TrackerStatusEnum.Break, today.AddHours(12), today.AddHours(13), "Fixed break"),
                    Row(userId, TrackerStatusEnum.Working, today.AddHours(9), today.AddHours(12), null),
                    Row(userId, TrackerStatusEnum.Break, today.AddHours(15), today.AddHours(15.25), "Coffee"),
                    Row(Guid.NewGuid(), TrackerStatusEnum.Break, today.AddHours(10), today.AddHours(11), "Someone else's"),
                    Row(userId, TrackerStatusEnum.Break, today.AddDays(-1).AddHours(16), today.AddDays(-1).AddHours(17), "Yesterday")
                }
            };
            var pauses = new List<PauseCommandEventArgs>();
            var daySummary = Fake.Of<IDayActivitySummaryService>(("PauseAsync", a => { pauses.Add((PauseCommandEventArgs)a[0]); return null; }));
            var config = Fake.Of<IConfigManager>(("DefaultPausePeriod", _ => 15));
            var clock = Fake.Of<IApplicationDateTimeService>(("GetCurrentUtcDateTime", _ => new ApplicationDateTimeEntity(DateTime.UtcNow)));

            var breaks = new UserBreaksViewModel(db, daySummary, config, clock);

            Assert.Equal(new[] { "Coffee", "Fixed break" }, breaks.UserBreaks.Select(b => b.BreakReason));
            Assert.False(breaks.NoBreaksMessageVisibility);
            Assert.True(breaks.PauseImageVisibility);

            // The user takes a break now: the day tracker adds its row and opens the break record.
            db.DayActivitySummaryModels.Add(Row(userId, TrackerStatusEnum.Break, today.AddHours(16), null, "Lunch"));
            db.TimeBreakDetailsAppEntity.BreakInTime = today.AddHours(16);
            Assert.Equal(new[] { "Lunch", "Coffee", "Fixed break" }, breaks.UserBreaks.Select(b => b.BreakReason));

            breaks.PauseCommand.Execute(null);
            Assert.Equal(TimeSpan.FromMinutes(15), Assert.Single(pauses).PauseAmount);

            // PreviousDateCommand steps back to yesterday, where no pause is offered; NextDateCommand returns to today.
            breaks.PreviousDateCommand.Execute(null);
            Assert.Equal("Yesterday", Assert.Single(breaks.UserBreaks).BreakReason);
            Assert.False(breaks.PauseImageVisibility);
            breaks.NextDateCommand.Execute(null);
            Assert.Equal(today, breaks.TimesheetDate);
            Assert.True(breaks.PauseImageVisibility);
        }

        private static DayActivitySummaryModel Row(Guid userId, TrackerStatusEnum status, DateTime start, DateTime? end, string reason)
        {
            return new DayActivitySummaryModel
            {
                UserId = userId,
                TimeSheetDate = start.Date,
                TrackerStatus = status,
                StartApplicationDateTimeEntity = new ApplicationDateTimeEntity(start),
                EndApplicationDateTimeEntity = end.HasValue ? new ApplicationDateTimeEntity(end.Value) : null,
                BreakReason = reason
            };
        }
    }
}
