/*
 * Routes one firmware upgrade request from the device matcher to one of two updater kinds and
 * returns that updater's exit code. Updaters come from injected factory delegates that are invoked
 * only after the matched device is known and not busy, so each PerformUpgrade call creates a fresh
 * updater.
 */
using System;
using CydaZo.Devices;
using CydaZo.Devices.Matching;
using CydaZo.Matching;

namespace CydaZo.FirmwareUpdate
{
    public class FirmwareUpdateService
    {
        /// <summary>
        /// Delegates rather than instances: no updater is built for a busy device or for the branch
        /// not taken.
        /// </summary>
        private readonly Func<IPanaCastFirmwareUpdater> panaCastUpdaterFactory;
        private readonly Func<IFirmwareUpdaterProcess> fenlarioUpdaterFactory;
        private readonly ICommandLineQueryDeviceMatcher deviceMatcher;

        public FirmwareUpdateService(
            Func<IPanaCastFirmwareUpdater> panaCastUpdaterFactory, 
            Func<IFirmwareUpdaterProcess> fenlarioUpdaterFactory,
            ICommandLineQueryDeviceMatcher deviceMatcher)
        {
            this.panaCastUpdaterFactory = panaCastUpdaterFactory;
            this.fenlarioUpdaterFactory = fenlarioUpdaterFactory;
            this.deviceMatcher = deviceMatcher;
        }

        /// <summary>
        /// A busy device is rejected before any updater is created; PanaCast devices go to the
        /// PanaCast updater by serial number, and every other device goes to the Fenlario updater
        /// process.
        /// </summary>
        public ExitCode PerformUpgrade()
        {
            MatchingDevice matchingDevice = this.deviceMatcher.GetMatchingDevice();

            if (matchingDevice.IsBusy)
            {
                return ExitCode.DeviceBusy;
            }
            else if (matchingDevice is PanaCastMatchingDevice panaCast)
            {
                // Only the serial number is carried over from the matched device into the PanaCast
                // device.
                PanaCastDevice device = new PanaCastDevice(panaCast.SerialNumber);

                IPanaCastFirmwareUpdater updaterForPanaCast = this.panaCastUpdaterFactory();
                return updaterForPanaCast.PerformUpgrade(device);
            }
            else
            {
                IFirmwareUpdaterProcess fenlarioUpdater = this.fenlarioUpdaterFactory();
                // The matched device converts itself into the updatable device that the Fenlario
                // updater process takes.
                return fenlarioUpdater.PerformUpgrade(matchingDevice.GetUpdatableDevice());
            }
        }
    }
}
