using System;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using Xunit;

namespace Core.Tests
{
    public class TaskLogWatermarkPolicyTests
    {
        [Fact]
        public void TouchIsCappedAtTheScheduledCeilingAndNeverRepeated()
        {
            var day = new DateTime(2024, 3, 5, 0, 0, 0, DateTimeKind.Utc);
            var entry = new TaskLogBlockTouchAppEntity
            {
                OpenedUtc = day.AddHours(10),
                TouchUtc = day.AddHours(10).AddMinutes(3),
                ScheduledCeilingUtc = day.AddHours(10).AddMinutes(4),
            };

            // At 10:06 the touch would move past the 10:04 ceiling, so it is capped at the
            // ceiling.
            var touch = TaskLogWatermarkPolicy.ResolveAdvancedTouchUtc(entry, day.AddHours(10).AddMinutes(6));
            Assert.Equal(entry.ScheduledCeilingUtc, touch);

            entry.TouchUtc = touch.Value;
            // Once the capped touch is stored, a later call has nothing left to advance and
            // returns null.
            Assert.Null(TaskLogWatermarkPolicy.ResolveAdvancedTouchUtc(entry, day.AddHours(10).AddMinutes(7)));
        }

        [Fact]
        public void OnlyAnAdvancedTouchWithoutPendingWatermarkPublishes()
        {
            var opened = new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc);
            var entry = new TaskLogBlockTouchAppEntity { OpenedUtc = opened, TouchUtc = opened.AddMinutes(1), LastPublishedTouchUtc = opened.AddMinutes(1) };
            // The touch equals the last published one, so there is nothing new to publish.
            Assert.False(TaskLogWatermarkPolicy.ShouldPublish(entry));

            entry.TouchUtc = opened.AddMinutes(2);
            Assert.True(TaskLogWatermarkPolicy.ShouldPublish(entry));

            entry.WatermarkPending = true;
            // A pending watermark blocks publishing even when the touch has advanced.
            Assert.False(TaskLogWatermarkPolicy.ShouldPublish(entry));
        }
    }
}
