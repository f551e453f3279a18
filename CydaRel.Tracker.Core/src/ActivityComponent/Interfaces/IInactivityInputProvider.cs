using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    /// <summary>
    /// Abstraction that reports the timestamp of the last keyboard
    /// or mouse input event seen by the system, in the tick domain
    /// of <c>Environment.TickCount</c>. Implementations wrap the
    /// platform API (WinAPI <c>GetLastInputInfo</c> or the X11/XSS
    /// equivalent) so tests can inject a fake.
    /// </summary>
    public interface IInactivityInputProvider
    {
        /// <summary>
        /// Tick count of the most recent keyboard/mouse event, or null
        /// when the platform query failed (permission denied, API
        /// unavailable, etc.). Callers MUST treat null as "unknown"
        /// rather than "no inactivity" to avoid spurious looking-away
        /// detection on platforms we haven't wired yet.
        /// </summary>
        uint? GetLastInputTick();
    }
}
