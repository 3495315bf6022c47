/*
 * Updates a camera's firmware through an API object that the factory creates for each call and
 * that is disposed afterwards. UpdateFirmware refuses to start while the camera streams. It then
 * forwards progress callbacks to the console and the debug log, runs the update and detaches the
 * callback. Finally it blocks on the injected reboot checker until the device answers again. This
 * class owns the reboot checker and releases it in Dispose.
 */
using CytaDor.DeviceApis.PanaCast;
using Microsoft.Extensions.Logging;
using PanaCastAPI.PanaCast;
using System;

namespace CydaZo.PanaCast
{
    /// <summary>
    /// Firmware updater for USB3 PanaCast 1.
    /// </summary>
    class PanaCastFwUpdater : IPanaCastFwUpdater
    {
        bool disposedValue;

        private readonly ILogger logger;
        private readonly IPanaCastApiFactory panaCastApiFactory;
        private readonly IPanaCastRebootChecker panaCastRebootChecker;

        public PanaCastFwUpdater(ILogger logger, IPanaCastApiFactory panaCastApiFactory, IPanaCastRebootChecker panaCastRebootChecker)
        {
            this.logger = logger;
            this.panaCastApiFactory = panaCastApiFactory;
            this.panaCastRebootChecker = panaCastRebootChecker;
        }

        public Version GetFirmwareVersion(string serialNumber)
        {
            using (var panaCast = panaCastApiFactory.CreateApi())
            {
                return panaCast.GetFirmwareVersion(serialNumber).FirmwareVersion;
            }
        }

        /// <summary>
        /// Progress 0 is reported only after the streaming check passes, so a busy camera throws
        /// DeviceBusyException with no progress shown. Progress 100 is reported only after the
        /// reboot wait returns.
        /// </summary>
        public void UpdateFirmware(string serialNumber, string firmwareFilePath)
        {
            using (var panaCast = panaCastApiFactory.CreateApi())
            {
                // Check if the camera is streaming before attempting to perform the update.
                if (panaCast.IsCameraStreaming(serialNumber))
                {
                    throw new FirmwareUpdate.DeviceBusyException();
                }

                // Trigger the update on the camera side.
                panaCast.SetProgressHandler(FwuMgr_Progress);
                ConsoleProgressHandler.ReportProgress(0, ProgressState.Starting);
                panaCast.UpdateFirmware(serialNumber, firmwareFilePath);
                panaCast.SetProgressHandler(null); // Unset the progress handler in the API to avoid a dangling pointer being used
                logger.LogDebug("Rebooting device.");
                // Blocks until the reboot checker sees the device respond, or until its timeout
                // passes, in which case it throws and Complete is never reported.
                panaCastRebootChecker.WaitForRebootComplete(serialNumber);
                logger.LogDebug("Reboot complete.");
                ConsoleProgressHandler.ReportProgress(100, ProgressState.Complete);
            }
        }

        /// <summary>
        /// Example: component "X" at 40 logs "Updating X component. 40% complete.", while a null or
        /// empty component logs "Updating. 40% complete.".
        /// </summary>
        private void FwuMgr_Progress(string updateComponent, int percent)
        {
            ConsoleProgressHandler.ReportProgress(percent, ProgressState.Updating);
            var component = string.IsNullOrEmpty(updateComponent) ? "." : " " + updateComponent + " component.";
            logger.LogDebug($"Updating{component} {percent}% complete.");
        }

        /// <summary>
        /// Only the reboot checker is disposed here; the factory and the logger are not.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    panaCastRebootChecker.Dispose();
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
}
