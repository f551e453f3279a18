/*
 * Declares a start and stop pair for sending live status to the server.
 */
namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    public interface ILiveStatusSendingService
    {
        void StartSendingLiveStatusToServer();
        void StopSendingLiveStatusToServer();
    }
}
