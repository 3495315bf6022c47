/*
 * Runs queued actions in the order they were added, on a background worker launched by Start.
 * AddWork puts actions into a blocking collection, and the worker takes and runs them one by one.
 * Stop sets the exit flag, cancels the shared token and discards any actions still waiting. After
 * Stop, the flag stays set and the token stays cancelled, so a later Start makes a worker that
 * exits at once.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IOtaWorkQueue
    {
        void Start();

        void Stop();

        void AddWork(Action action);
    }

    public class OtaWorkQueue : IOtaWorkQueue
    {
        private readonly BlockingCollection<Action> actionQueue;
        private readonly CancellationTokenSource cancellationTokenSource;
        private bool exit;

        public OtaWorkQueue()
        {
            actionQueue = new BlockingCollection<Action>();
            cancellationTokenSource = new CancellationTokenSource();
        }

        public void AddWork(Action action)
        {
            Trace.WriteLine("OtaWorkQueue: GnpEventQueue - Adding work to WorkQueue");
            actionQueue.Add(action);
        }

        public void Start()
        {
            Trace.WriteLine("OtaWorkQueue: GnpEventQueue - Starting WorkQueue");

            // LongRunning is used because the loop blocks on Take for as long as the queue runs.
            // The continuation only traces, and only when the task faults.
            Task.Factory.StartNew(() =>
            {
                while (!exit)
                {
                    try
                    {
                        // Blocks until an action arrives. Once the token is cancelled, Take throws
                        // OperationCanceledException, which the catch below handles.
                        var work = actionQueue.Take(cancellationTokenSource.Token);

                        if (work != null)
                        {
                            Trace.WriteLine("OtaWorkQueue: GnpEventQueue - got work");

                            work();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exit flag is how the catch tells a stop apart from a failing action.
                        if (exit)
                        {
                            Trace.WriteLine("OtaWorkQueue: GnpEventQueue - action cancelled - plugin disposed");
                        }
                        else
                        {
                            // A failed action is traced and the worker goes on with the next one.
                            Trace.WriteLine("OtaWorkQueue: GnpEventQueue - action failed: " + ex);
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning).ContinueWith(t => { Trace.WriteLine("OtaWorkQueue: GnpEventQueue - Got an exception"); }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public void Stop()
        {
            Trace.WriteLine("OtaWorkQueue: GnpEventQueue - Stopping WorkQueue");

            // Set before Cancel so the catch above treats the cancellation as a normal stop.
            exit = true;

            cancellationTokenSource.Cancel();

            // Waiting actions are removed without being run. The collection is not completed, so
            // AddWork still accepts actions after Stop.
            while (actionQueue.TryTake(out _))
            {
            }
        }
    }
}
