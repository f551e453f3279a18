using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;

namespace CydaRel.Tracker.Core.Common
{
    public sealed partial class TaskTrackerDecisionLog : IDisposable
    {
        public const string LoggerName = "TaskTrackerDecisionLog";
        public const string AppenderName = "TaskTrackerDecisionAppender";
        public const string FileName = "CydaRelTaskTrackerDecisions.log";
        public const string MaximumFileSize = "2MB";
        public const int MaxSizeRollBackups = 15;
        public const int DefaultCapacity = 5000;

        /// <summary>
        /// The pid and NDC properties come from the repository or thread context; this class never
        /// sets them.
        /// </summary>
        private const string ConversionPattern = "%date [%thread] %-5level %logger [PID:%property{pid}] [%property{NDC}] - %message%newline";
        private static readonly Type DeclaringType = typeof(TaskTrackerDecisionLog);

        private readonly ConcurrentQueue<LoggingEvent> _queue = new ConcurrentQueue<LoggingEvent>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        private readonly ILoggerRepository _repository;
        private readonly ILogger _logger;
        private readonly Thread _writer;
        private readonly int _capacity;
        /// <summary>
        /// Counts lines queued but not yet taken by the writer; it bounds the queue at the
        /// capacity.
        /// </summary>
        private int _pending;
        private long _enqueued;
        // written counts only lines already appended; the drop count is reported by the
        // writer, as its own Warn after any earlier lines, so the surviving tail keeps order.
        private long _written;
        private long _dropped;
        private long _droppedReported;
        private volatile bool _disposed;

        private TaskTrackerDecisionLog(ILoggerRepository repository, ILogger logger, int capacity)
        {
            _repository = repository;
            _logger = logger;
            // A capacity of zero or less falls back to the default of 5000.
            _capacity = capacity > 0 ? capacity : DefaultCapacity;
            // As a background thread, the writer does not keep the process alive at exit.
            _writer = new Thread(Run) { IsBackground = true, Name = "CydaRel.DecisionLogWriter", Priority = ThreadPriority.BelowNormal };
            _writer.Start();
        }

        /// <summary>True when a shared-log line belongs to the decision stream: its category prefixes only.</summary>
        public static bool IsDecisionLine(string message)
            => message != null && (message.StartsWith("[TaskTracker", StringComparison.Ordinal) || message.StartsWith("[Ett", StringComparison.Ordinal));

        /// <summary>
        /// The agent's file appender: its own size-rolling file, appended to with a minimal lock
        /// and immediate flush.
        /// </summary>
        public static TaskTrackerDecisionLog Create(ILoggerRepository repository, string folder)
        {
            if (repository is null) throw new ArgumentNullException(nameof(repository));
            if (string.IsNullOrWhiteSpace(folder)) throw new ArgumentException("A log folder is required.", nameof(folder));

            var layout = new PatternLayout(ConversionPattern);
            layout.ActivateOptions();
            var appender = new RollingFileAppender
            {
                Name = AppenderName,
                File = Path.Combine(folder, FileName),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = MaximumFileSize,
                MaxSizeRollBackups = MaxSizeRollBackups,
                StaticLogFileName = true,
                ImmediateFlush = true,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout,
            };
            appender.ActivateOptions();
            // Nothing here takes ownership of the appender; it passes to the overload with the
            // default capacity.
            return Create(repository, appender, DefaultCapacity);
        }

        /// <summary>
        /// Attaches the appender to the repository's decision logger, which keeps its lines out of the
        /// shared log the decision lines are copied from.
        /// </summary>
        public static TaskTrackerDecisionLog Create(ILoggerRepository repository, IAppender appender, int capacity)
        {
            if (repository is null) throw new ArgumentNullException(nameof(repository));

            var logger = repository.GetLogger(LoggerName);
            if (logger is log4net.Repository.Hierarchy.Logger hierarchyLogger)
            {
                hierarchyLogger.Additivity = false;
                hierarchyLogger.AddAppender(appender);
            }
            return new TaskTrackerDecisionLog(repository, logger, capacity);
        }

        public long DroppedCount => Interlocked.Read(ref _dropped);

        public int WriterManagedThreadId => _writer.ManagedThreadId;

        /// <summary>Hand a line to the writer. Never blocks; returns false when the line is not queued.</summary>
        public bool Enqueue(Level level, string message)
        {
            if (_disposed || message is null || level is null) return false;
            // Reserve the slot first and give it back on overflow, so concurrent callers cannot
            // push the count past capacity.
            if (Interlocked.Increment(ref _pending) > _capacity)
            {
                Interlocked.Decrement(ref _pending);
                Interlocked.Increment(ref _dropped);
                return false;
            }

            try
            {
                var loggingEvent = new LoggingEvent(DeclaringType, _repository, LoggerName, level, message, null);
                // Partial fix: no location info (no call-stack walk) and no user or identity lookup.
                loggingEvent.Fix = FixFlags.Partial;
                _queue.Enqueue(loggingEvent);
                Interlocked.Increment(ref _enqueued);
            }
            catch
            {
                Interlocked.Decrement(ref _pending);
                return false;
            }

            // Set can race a Dispose that has already closed the event; the line stays queued
            // either way.
            try { _signal.Set(); } catch (ObjectDisposedException) { }
            return true;
        }

        /// <summary>Block until every line enqueued so far is written; false on timeout or after shutdown.</summary>
        public bool Flush(TimeSpan timeout)
        {
            // Only lines enqueued before this call are awaited; later ones do not extend the wait.
            var target = Interlocked.Read(ref _enqueued);
            var stopwatch = Stopwatch.StartNew();
            while (Interlocked.Read(ref _written) < target)
            {
                if (_disposed || stopwatch.Elapsed >= timeout) return false;
                // Signalling again covers a line that was enqueued after the writer's last wake.
                try { _signal.Set(); } catch (ObjectDisposedException) { return false; }
                Thread.Sleep(5);
            }
            return true;
        }

        private void Run()
        {
            while (!_disposed)
            {
                // An AutoResetEvent collapses several Sets into one wake, so each wake drains the
                // queue completely.
                try { _signal.WaitOne(); } catch (ObjectDisposedException) { break; }
                while (_queue.TryDequeue(out var loggingEvent))
                {
                    // The slot is freed before the write, so producers can queue again while a
                    // slow file write is in progress.
                    Interlocked.Decrement(ref _pending);
                    Append(loggingEvent);
                    Interlocked.Increment(ref _written);
                }
                ReportDrops();
            }
        }

        private void Append(LoggingEvent loggingEvent)
        {
            // This also swallows failures from log4net and the file system, so later lines still
            // get a chance.
            try { _logger.Log(loggingEvent); } catch { /* a bad line or file must never kill the writer */ }
        }

        private void ReportDrops()
        {
            var dropped = Interlocked.Read(ref _dropped);
            // Only the writer thread touches _droppedReported, so it needs no interlocking.
            if (dropped == _droppedReported) return;
            var lost = dropped - _droppedReported;
            _droppedReported = dropped;
            Append(new LoggingEvent(
                DeclaringType,
                _repository,
                LoggerName,
                Level.Warn,
                $"[TaskTracker] Decision log: dropped {lost} line(s) - more than {_capacity} were waiting for the writer.",
                null));
        }

        public void Dispose()
        {
            if (_disposed) return;
            // Best effort only: give the writer up to a second to drain what is queued.
            Flush(TimeSpan.FromSeconds(1));
            _disposed = true;
            try { _signal.Set(); } catch (ObjectDisposedException) { }
            // If the writer has not exited in time, the event is left undisposed so the writer
            // does not hit a disposed handle.
            if (_writer.Join(TimeSpan.FromSeconds(2))) _signal.Dispose();
        }
    }
}
