/*
 * Creates a firmware updater for a device and firmware file, either with an explicit update
 * protocol or without one.
 */
using CytaDor.DeviceApis.FirmwareUpdate;

namespace CydaZo.Devices
{
    public interface IFirmwareUpdaterFactoryWrapper
    {
        IFirmwareUpdater GetFirmwareUpdater(IUpdateableDevice device, string firmwareFile, FirmwareUpdateProtocolId protocolId);
        IFirmwareUpdater GetFirmwareUpdater(IUpdateableDevice device, string firmwareFile);
    }
}
