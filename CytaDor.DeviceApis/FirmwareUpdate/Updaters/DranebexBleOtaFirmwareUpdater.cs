using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Updates a Bluetooth LE device through the dongle it is connected to: the over the air
    /// transfer aimed at the dongle's first headset address, where the dongle puts the device it
    /// connects to (btAddress, with connectionFlags).
    /// </summary>
    public class DranebexBleOtaFirmwareUpdater : DranebexOtaFirmwareUpdater
    {
        internal DranebexBleOtaFirmwareUpdater(IDevice usbToWirelessAdapterDevice, string firmwareFile, byte[] btAddress, int targetProductId, int connectionFlags)
            : base(usbToWirelessAdapterDevice, firmwareFile, new FwuOtaDevice
            {
                Name = System.BitConverter.ToString(btAddress),
                FirmwareUpdateModeProductId = new ProductId(targetProductId),
                TargetGnpAddress = (int)Address.HS1
            })
        {
        }
    }
}
