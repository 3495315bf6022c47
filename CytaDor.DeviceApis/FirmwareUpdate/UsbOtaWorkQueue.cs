/*
 * Runs queued actions one at a time, in the order they were added, on a background task. AddWork
 * puts actions into a blocking collection, and the loop started by Start waits on it until an
 * action arrives or the token is cancelled. Stop sets the exit flag, cancels the token to wake the
 * waiting loop, and discards any actions still queued.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IUsbOtaWorkQueue
    {
        void Start();
        void Stop();
        void AddWork(Action action);
    }

    public class UsbOtaWorkQueue : IUsbOtaWorkQueue
    {
        private readonly BlockingCollection<Action> actionQueue;

        private readonly CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Written by Stop and read by the worker loop, both as its loop condition and in the catch
        /// to tell a shutdown from a failed action.
        /// </summary>
        private bool exit;

        public UsbOtaWorkQueue()
        {
            this.actionQueue = new BlockingCollection<Action>();
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        public void AddWork(Action action)
        {
            Trace.WriteLine("UsbOtaWorkQueue: GnpEventQueue - Adding work to WorkQueue");
            this.actionQueue.Add(action);
        }

        public void Start()
        {
            Trace.WriteLine("UsbOtaWorkQueue: GnpEventQueue - Starting WorkQueue");
            // LongRunning suits a loop that spends its whole life blocked in Take.
            Task.Factory.StartNew(() =>
            {
                while (!this.exit)
                {
                    try
                    {
                        // Waits until an action is queued. Once Stop cancels the token, this
                        // throws, which ends the loop through the catch below.
                        var action = this.actionQueue.Take(this.cancellationTokenSource.Token);
                        if (action != null)
                        {
                            Trace.WriteLine("UsbOtaWorkQueue: GnpEventQueue - got work");
                            action();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception seen after Stop, including the cancellation, is logged and
                        // ends the loop. Before Stop, a failed action is logged and the next one
                        // runs.
                        if (this.exit)
                        {
                            Trace.WriteLine("UsbOtaWorkQueue: GnpEventQueue - action cancelled - plugin disposed");
                        }
                        else
                        {
                            Trace.WriteLine("UsbOtaWorkQueue: GnpEventQueue - action failed: " + ex);
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning).ContinueWith(t =>
            {
                Trace.WriteLine("UsbOtaWorkQueue: GnpEventQueue - Got an exception");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public void Stop()
        {
            Trace.WriteLine("UsbOtaWorkQueue: GnpEventQueue - Stopping WorkQueue");
            this.exit = true;
            this.cancellationTokenSource.Cancel();

            // Drains pending actions so they are dropped, not run. The collection is never marked
            // complete, so AddWork still accepts items after Stop.
            while (this.actionQueue.TryTake(out _))
            {
            }
        }
    }
}
