/*
 * Feeds each of three work queues a throwing action and then an action that sets an event, and
 * expects the event to be set, so a failing item must not stop the items after it.
 */
using System;
using System.Threading;
using CytaDor.DeviceApis.FirmwareUpdate;
using Xunit;

namespace CytaDor.DeviceApis.Tests
{
    /// <summary>
    /// The work queues of the over-the-air and MxUvc updaters.
    /// </summary>
    public class WorkQueueTests
    {
        [Fact]
        public void WorkAfterAFailedActionStillRuns()
        {
            var ota = new OtaWorkQueue();
            var usbOta = new UsbOtaWorkQueue();
            var progress = new ProgressWorkQueue("test");
            // Delegate tuples let one loop body drive all three queue types without a shared
            // interface.
            foreach ((Action start, Action<Action> add, Action stop) in new (Action, Action<Action>, Action)[]
                { (ota.Start, ota.AddWork, ota.Stop), (usbOta.Start, usbOta.AddWork, usbOta.Stop), (progress.Start, progress.AddWork, progress.Stop) })
            {
                // A fresh event each pass, disposed at the end of it, keeps one queue's signal
                // from satisfying the next queue's wait.
                using var ran = new ManualResetEventSlim();
                start();
                add(() => throw new InvalidOperationException());
                add(ran.Set);

                // The five-second bound turns a stalled queue into a failure instead of a hang.
                Assert.True(ran.Wait(TimeSpan.FromSeconds(5)));
                stop();
            }
        }
    }
}
