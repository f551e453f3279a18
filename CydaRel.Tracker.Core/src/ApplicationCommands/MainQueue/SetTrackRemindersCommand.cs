using System.Threading;

namespace CydaRel.Tracker.Core.ApplicationCommands.MainQueue
{
    /// <summary>
    /// Start-work and break reminders. The reminders running now share one cancellation source;
    /// cancelling it stops them all (the notification does so once the user has acted).
    /// </summary>
    public class SetTrackRemindersCommand
    {
        public static CancellationTokenSource RemindersCancellationTokenSource { get; set; }
    }
}
