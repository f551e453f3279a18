using System;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using Unity;

namespace CydaRel.Tracker.Core.ApplicationCommands
{
    /// <summary>
    /// Base of the commands a command manager queues: it carries the command's identity, payload
    /// and result; each command does its work in Execute and sets IsSuccessful.
    /// </summary>
    public abstract class CydaRelCommandBase : ICydaRelCommand
    {
        protected readonly IUnityContainer UnityContainer;

        protected CydaRelCommandBase(IUnityContainer unityContainer)
        {
            UnityContainer = unityContainer;
        }

        public int CommandId { get; set; }
        public Guid? UserId { get; set; }
        public string ShortCode { get; set; }
        public string Description { get; set; }
        public bool SuppressLogging { get; set; }
        public string EventReason { get; set; }
        public object Payload { get; set; }
        public object Result { get; set; }
        public ApplicationDateTimeEntity TriggeredApplicationDateTimeEntity { get; set; }
        public CancellationToken? CancellationToken { get; set; }

        public bool IsSuccessful { get; set; }

        public abstract Task Execute();
    }
}
