/*
 * Runs queued actions one at a time, in queue order, on a single long-running background task.
 * AddWork can be called before Start, and the actions wait in the blocking collection until the
 * loop takes them. Stop sets the exit flag, cancels the pending Take and removes any actions still
 * queued without running them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CydaZo.Helpers
{
    public class WorkQueue : IWorkQueue
    {
        private readonly BlockingCollection<Action> actionQueue;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly ILogger logger;
        private readonly string name;
        private readonly bool extendedLogging;

        /// <summary>
        /// Set only by Stop; checked before each Take and in the catch to tell a requested stop
        /// from a real failure.
        /// </summary>
        private bool exit;

        public WorkQueue(ILogger logger, string name, bool extendedLogging = true)
        {
            this.logger = logger;
            this.name = name;
            this.extendedLogging = extendedLogging;
            this.actionQueue = new BlockingCollection<Action>();
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        public void AddWork(Action action)
        {
            if (this.extendedLogging)
            {
                this.logger.LogDebug($"{name}: Adding work to {nameof(WorkQueue)}");
            }
            this.actionQueue.Add(action);
        }

        public void Start()
        {
            this.logger.LogDebug($"{this.name}: Starting {nameof(WorkQueue)}");
            Task.Factory.StartNew(() =>
            {
                while (!this.exit)
                {
                    try
                    {
                        // Blocks until an action is queued; cancelling the token makes Take throw
                        // OperationCanceledException.
                        Action action = this.actionQueue.Take(this.cancellationTokenSource.Token);
                        if (action != null)
                        {
                            if (this.extendedLogging)
                            {
                                this.logger.LogDebug($"{this.name}: got work");
                            }
                            action();
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception, including one thrown by an action, counts as shutdown if
                        // exit is set; otherwise it is rethrown, which ends the loop so that no
                        // later work runs, and it is logged by the OnlyOnFaulted continuation.
                        if (this.exit)
                        {
                            this.logger.LogDebug($"{name}: action cancelled - plugin disposed");
                            break;
                        }
                        throw;
                    }
                }
            }, TaskCreationOptions.LongRunning).ContinueWith((t) =>
            {
                this.logger.LogError(t.Exception, $"{this.name}: Got an exception");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public void Stop()
        {
            this.logger.LogDebug($"{name}: Stopping {nameof(WorkQueue)}");
            exit = true;
            this.cancellationTokenSource.Cancel();
            // Removes leftover actions so they are discarded rather than run.
            while (this.actionQueue.Count != 0)
            {
                this.actionQueue.Take();
            }
        }
    }

}
