using CytaDor.DeviceApis.PanaCast;
using System;
using System.Threading;

namespace CydaZo.PanaCast
{
    /// <summary>
    /// Reboot checker for PanaCast. Capable of detecting reboots perform by an updater or another thread to avoid issues with concurrent updaters running.
    /// </summary>
    public class PanaCastRebootChecker : IPanaCastRebootChecker
    {
        /// <summary>
        /// Polls the camera on a timer until it answers a firmware version query, which signals
        /// that the reboot has finished.
        /// </summary>
        readonly IPanaCastApiFactory panaCastApiFactory;
        readonly TimeSpan pollInterval;
        readonly TimeSpan timeout;
        readonly Timer rebootPollTimer;
        readonly AutoResetEvent autoEvent;
        bool disposedValue;
        string serialNumber;

        public PanaCastRebootChecker(IPanaCastApiFactory panaCastApiFactory, TimeSpan pollInterval, TimeSpan timeout)
        {
            this.panaCastApiFactory = panaCastApiFactory;
            this.pollInterval = pollInterval;
            this.timeout = timeout;
            autoEvent = new AutoResetEvent(false);
            // Created stopped; polling starts only in WaitForRebootComplete.
            rebootPollTimer = new Timer(RebootPollTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Blocks until a poll succeeds or the timeout expires. Polling stops when the wait ends,
        /// so a later wait starts from a fresh poll.
        /// </summary>
        public void WaitForRebootComplete(string serialNumber)
        {
            this.serialNumber = serialNumber;
            autoEvent.Reset();
            rebootPollTimer.Change(pollInterval, pollInterval);
            // AutoResetEvent: one successful poll releases one wait and then resets.
            var rebooted = autoEvent.WaitOne(timeout);
            rebootPollTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (!rebooted)
            {
                throw new RebootTimeoutException();
            }
        }

        void RebootPollTimer_Elapsed(object state)
        {
            try
            {
                // A fresh API instance is created for every poll and disposed after it.
                using (var panaCastApi = panaCastApiFactory.CreateApi())
                {
                    // Race condition here: this might be called in the very slim window between the updater dropping getting back to "normal" mode (where it a Firmware build version) and 
                    // uninitialising before it notifies us. To be really sure, there'd need to be some sort of extra state flag we could check, eg. a Reboot field from PanaCastAPI firmware build version.
                    // Not entirely straightforward though, because this extra state needs to get flushed to the device before the updater asks the device to reboot.
                    _ = panaCastApi.GetFirmwareVersion(serialNumber).FirmwareVersion;
                    // Reached only if the version query did not throw.
                    autoEvent.Set();
                }
            }
            catch (Exception) // Device is down or updating
            {
                // Yup; that's the polling, absorb the exception
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    rebootPollTimer.Dispose();
                    autoEvent.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }

    public class RebootTimeoutException : Exception
    {
        public RebootTimeoutException() : base("Device was not detected after reboot")
        {
        }
    }
}
