/*
 * Contract that is initialized with a type short code and an optional same-requests flag, and
 * queues commands for execution.
 */
namespace CydaRel.Tracker.Core.ApplicationCommands.Interfaces;

public interface ICydaRelCommandManager
{
    void Initialize(string commandManagerTypeShortCode, bool areAllSameRequests = false);
    void QueueCommandForExecution(ICydaRelCommand cydaRelCommand);
}
