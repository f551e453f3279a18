using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using System.Threading;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    /// <summary>
    /// Owns the fixed break timers, so whoever creates it must dispose it to release them. Start
    /// and end each come in two forms. The methods named Async return void, so callers cannot await
    /// or observe completion. TryFixedBreakEndSync exists for paths that must close the break
    /// before continuing. Every date-time argument is optional and may be null. Call
    /// CloseAnyBreakSchedules before re-initializing for another organization, then
    /// RefreshFixedBreakScheduleTriggers so the new timings apply without waiting for the server.
    /// </summary>
    public interface IFixedBreaksService: IDisposable
    {
        /// <summary>
        /// Schedules/registers the fixed break timers for firing the break start and break end actions
        /// </summary>
        void ScheduleFixedBreakTriggers();

        /// <summary>
        /// Validate and mark the start of a break
        /// </summary>
        void TryFixedBreakStartAsync(CancellationToken? cancellationToken = null, ApplicationDateTimeEntity applicationDateTimeEntity = null);

        /// <summary>
        /// Validate and mark the end of a break
        /// </summary>
        void TryFixedBreakEndAsync(CancellationToken? cancellationToken = null, ApplicationDateTimeEntity applicationDateTimeEntity = null);
        
        /// <summary>
        /// Validate and mark the end of a break synchronously
        /// </summary>
        void TryFixedBreakEndSync(ApplicationDateTimeEntity applicationDateTimeEntity = null);

        /// <summary>
        /// Should be called for any active break timings when
        /// ReInitializing SDK due to organization change,
        /// As significant things has been changed regarding the
        /// fixedbreaktimings
        /// </summary>
        void CloseAnyBreakSchedules();

        /// <summary>
        /// Getting the fixedbreak timings
        /// from the service
        /// </summary>
        /// <returns></returns>
        FixedBreakTimings GetFixedBreaksTimings();

        /// <summary>
        /// Should be called when the organization settings has been assigned in the
        /// activity services so that it don't have to wait for the server to
        /// refresh the settings and reset the timers.
        /// Because there will be a possibility that the next utilization pulse may have already
        /// been pushed, because we are checking for the fixedbreak timings in the break pulse events as well.
        /// (PulseService PushPulseEventAsync())
        /// </summary>
        void RefreshFixedBreakScheduleTriggers();
    }
}
