/*
 * Disposable scheduler contract that runs an action at an application date and time or after a
 * time span; the overloads that take a cancellation token also take actions that receive one.
 */
using System;
using System.Threading;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.Common.Interfaces;

public interface ITaskManagementService : IDisposable
{
    void TriggerActionAt(ApplicationDateTimeEntity futureApplicationDateTimeEntity,
        Action<CancellationToken> futureAction, CancellationToken cancellationToken);
    
    void TriggerActionInTimeSpan(TimeSpan triggeredTime, Action<CancellationToken> futureAction,
        CancellationToken cancellationToken); 
    void TriggerActionInTimeSpan(TimeSpan triggeredTime, Action futureAction);


}
