using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.Common;

namespace CydaRel.Tracker.Core.ApplicationCommands
{
    /// <summary>
    /// One command queue (ServerQueue, MainQueue...): commands run one after another, in the order
    /// queued, on a background task. With areAllSameRequests a command is dropped while another
    /// with the same ShortCode is still waiting, since running it twice gives nothing more.
    /// </summary>
    public class CydaRelCommandManager : ICydaRelCommandManager
    {
        public const string ServerQueue = "ServerQueue";
        public const string MainQueue = "MainQueue";

        private readonly ILoggingManager _loggingManager;
        private readonly Channel<ICydaRelCommand> _commands = Channel.CreateUnbounded<ICydaRelCommand>();
        private readonly HashSet<string> _waitingShortCodes = new HashSet<string>();
        private string _commandManagerTypeShortCode;
        private bool _areAllSameRequests;
        private int _commandId;
        private int _started;

        public CydaRelCommandManager(ILoggingManager loggingManager)
        {
            _loggingManager = loggingManager;
        }

        public void Initialize(string commandManagerTypeShortCode, bool areAllSameRequests = false)
        {
            _commandManagerTypeShortCode = commandManagerTypeShortCode;
            _areAllSameRequests = areAllSameRequests;
            if (Interlocked.Exchange(ref _started, 1) == 0)
            {
                Task.Run(RunCommandsAsync);
            }
        }

        public void QueueCommandForExecution(ICydaRelCommand cydaRelCommand)
        {
            lock (_waitingShortCodes)
            {
                if (_areAllSameRequests && !_waitingShortCodes.Add(cydaRelCommand.ShortCode))
                {
                    _loggingManager.Info($"{_commandManagerTypeShortCode}: {cydaRelCommand.ShortCode} already waiting, not queued again.");
                    return;
                }
            }
            cydaRelCommand.CommandId = Interlocked.Increment(ref _commandId);
            _commands.Writer.TryWrite(cydaRelCommand);
        }

        private async Task RunCommandsAsync()
        {
            await foreach (var command in _commands.Reader.ReadAllAsync().ConfigureAwait(false))
            {
                lock (_waitingShortCodes)
                {
                    _waitingShortCodes.Remove(command.ShortCode);
                }
                try
                {
                    if (!command.SuppressLogging)
                    {
                        _loggingManager.Info($"{_commandManagerTypeShortCode}: executing command {command.CommandId} {command.ShortCode} {command.Description}");
                    }
                    await command.Execute().ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    _loggingManager.Error($"{_commandManagerTypeShortCode}: command {command.ShortCode} failed", exception);
                }
            }
        }
    }
}
