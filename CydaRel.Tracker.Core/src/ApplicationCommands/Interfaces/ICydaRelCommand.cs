/*
 * Contract for a queued application command that carries an id, an optional user, codes, untyped
 * payload and result slots, a trigger time and an optional cancellation token, and runs through
 * Execute.
 */
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ApplicationCommands.Interfaces;

public interface ICydaRelCommand
{
    int CommandId { get; set; }

    public System.Guid? UserId { get; set; }
    string ShortCode { get; set; }
    string Description { get; set; }
    bool SuppressLogging { get; set; }
    string EventReason { get; set; }
    object Payload { get; set; }
    object Result { get; set; }
    ApplicationDateTimeEntity TriggeredApplicationDateTimeEntity { get; set; }
    CancellationToken? CancellationToken { get; set; }
    Task Execute();
}
