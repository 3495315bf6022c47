/*
 * Runs one PanaCast camera update by passing the device's serial number string and the configured
 * firmware file to the injected camera updater. A thrown exception is logged and turned into an
 * exit code.
 */
using System;
using System.IO;
using CydaZo.Devices;
using CydaZo.PanaCast;
using Microsoft.Extensions.Logging;

namespace CydaZo.FirmwareUpdate
{
    /// <summary>
    /// Updates a PanaCast camera with the -f file through the camera's own updater and turns the
    /// outcome into an exit code; any failure the camera reports is FirmwareUpdateFailed.
    /// </summary>
    public class PanaCastFirmwareUpdater : IPanaCastFirmwareUpdater
    {
        private readonly IPanaCastFwUpdater panaCastFwUpdater;
        private readonly FwuConfiguration fwuConfiguration;
        private readonly ILogger logger;

        public PanaCastFirmwareUpdater(IPanaCastFwUpdater panaCastFwUpdater, FwuConfiguration fwuConfiguration, ILogger logger)
        {
            this.panaCastFwUpdater = panaCastFwUpdater;
            this.fwuConfiguration = fwuConfiguration;
            this.logger = logger;
        }

        public ExitCode PerformUpgrade(PanaCastDevice device)
        {
            try
            {
                // Success is returned only when UpdateFirmware returns without throwing.
                panaCastFwUpdater.UpdateFirmware(device.SerialNumber.Value, fwuConfiguration.FirmwareFile);
                return ExitCode.Success;
            }
            catch (Exception exception)
            {
                logger.LogError(exception, exception.Message);
                // Busy, reboot-timeout and missing-file errors get their own codes. For example, a
                // DirectoryNotFoundException for the firmware path yields CannotOpenFirmwareFile,
                // and any other exception yields FirmwareUpdateFailed.
                return exception switch
                {
                    DeviceBusyException => ExitCode.DeviceBusy,
                    RebootTimeoutException => ExitCode.ReturnToNormalModeTimeout,
                    FileNotFoundException or DirectoryNotFoundException => ExitCode.CannotOpenFirmwareFile,
                    _ => ExitCode.FirmwareUpdateFailed
                };
            }
        }
    }
}
