using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// A device found in firmware update mode, known only from its ids and the catalogue.
    /// </summary>
    public interface IRecoverableDevice
    {
        string Name { get; }

        FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; }

        VendorId FirmwareUpdateModeVendorId { get; }

        ProductId FirmwareUpdateModeProductId { get; }
    }
}
