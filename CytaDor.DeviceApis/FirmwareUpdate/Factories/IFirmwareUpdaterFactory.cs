/*
 * Declares how a caller gets an updater. Four overloads cover a device opened in normal mode
 * (IDevice) or one found in firmware update mode (IRecoverableDevice). Each comes either with the
 * device's own protocol or with a protocol the caller names. The over-the-air forms update a unit
 * reached through an attached adapter device.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Factories
{
    /// <summary>
    /// Picks the firmware updater for a device, by its own protocol or by a given one.
    /// </summary>
    public interface IFirmwareUpdaterFactory
    {
        IFirmwareUpdater GetFirmwareUpdater(IDevice targetDevice, string firmwareFilename);

        IFirmwareUpdater GetFirmwareUpdater(IRecoverableDevice targetDevice, string firmwareFilename);

        IFirmwareUpdater GetFirmwareUpdater(IDevice targetDevice, string firmwareFilename, FirmwareUpdateProtocolId protocolId);

        IFirmwareUpdater GetFirmwareUpdater(IRecoverableDevice targetDevice, string firmwareFilename, FirmwareUpdateProtocolId protocolId);

        /// <summary>
        /// The target is named by a product id alone, and the outcome comes back through rc.
        /// </summary>
        IFirmwareUpdater GetUsbOverTheAirFirmwareUpdater(IDevice device, string firmwareFilename, int targetProductId, out FirmwareUpdaterFactory.ReturnCode rc);

        /// <summary>
        /// Without an explicit protocol, a ReturnCode reports the outcome; the overload below that
        /// takes a protocol has no such out value.
        /// </summary>
        IFirmwareUpdater GetOverTheAirFirmwareUpdater(IDevice usbToWirelessAdapterDevice, string firmwareFilename, IOtaDevice targetDevice, out FirmwareUpdaterFactory.ReturnCode rc);

        IFirmwareUpdater GetOverTheAirFirmwareUpdater(IDevice usbToWirelessAdapterDevice, string firmwareFilename, IOtaDevice targetDevice, FirmwareUpdateProtocolId protocolId);
    }
}
