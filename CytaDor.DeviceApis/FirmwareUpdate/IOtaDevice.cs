using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// A headset updated over the air through the device it is paired to.
    /// </summary>
    public interface IOtaDevice
    {
        string Name { get; }

        ProductId FirmwareUpdateModeProductId { get; }

        FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; }

        int TargetGnpAddress { get; }

        bool IsSelfPowered { get; }
    }
}
