using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Updates a USB device that takes its firmware over the air protocol (0x07): the same transfer
    /// as through a dongle, aimed at the device's own GN protocol address.
    /// </summary>
    public class DranebexUsbOtaFirmwareUpdater : DranebexOtaFirmwareUpdater
    {
        internal DranebexUsbOtaFirmwareUpdater(IDevice device, string firmwareFile, int targetProductId, Address targetGnpAddress)
            : base(device, firmwareFile, new FwuOtaDevice
            {
                Name = device.Name,
                FirmwareUpdateModeProductId = new ProductId(targetProductId),
                TargetGnpAddress = (int)targetGnpAddress,
                IsSelfPowered = device.IsSelfPowered
            })
        {
        }
    }
}
