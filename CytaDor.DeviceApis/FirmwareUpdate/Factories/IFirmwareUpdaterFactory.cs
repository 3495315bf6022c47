using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;

namespace CytaDor.DeviceApis.FirmwareUpdate.Factories
{
    /// <summary>
    /// Picks the firmware updater for a device, by its own protocol or by a given one.
    /// </summary>
    public interface IFirmwareUpdaterFactory
    {
        IFirmwareUpdater GetFirmwareUpdater(FwuDevice device, string firmwareFile);

        IFirmwareUpdater GetFirmwareUpdater(RecoverableDevice device, string firmwareFile);

        IFirmwareUpdater GetFirmwareUpdater(FwuDevice device, string firmwareFile, FirmwareUpdateProtocolId protocolId);

        IFirmwareUpdater GetFirmwareUpdater(RecoverableDevice device, string firmwareFile, FirmwareUpdateProtocolId protocolId);

        IFirmwareUpdater GetUsbOverTheAirFirmwareUpdater(FwuDevice device, string firmwareFile, int targetProductId, out FirmwareUpdaterFactory.ReturnCode returnCode);

        IFirmwareUpdater GetOverTheAirFirmwareUpdater(FwuDevice parentDevice, string firmwareFile, FwuOtaDevice childDevice, out FirmwareUpdaterFactory.ReturnCode returnCode);

        IFirmwareUpdater GetOverTheAirFirmwareUpdater(FwuDevice parentDevice, string firmwareFile, FwuOtaDevice childDevice, FirmwareUpdateProtocolId protocolId);
    }
}
