/*
 * Reports the lock screen title, whether it is open for an application name, and its image path.
 */
namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    public interface ILockScreenProvider
    {
        string LockScreenTitle { get; }
        bool IsLockScreenOpened(string applicationName);
        string GetLockScreenImagePath();
    }
}
