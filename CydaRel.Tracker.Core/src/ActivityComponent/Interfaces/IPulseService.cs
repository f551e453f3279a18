/*
 * Declares asynchronous operations that start pulsing and set up pulse tear-down.
 */
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    public interface IPulseService
    {
        Task StartPulsing();
        Task SetPulseTearDown();
    }
}
