/*
 * Exposes the USB vendor and product IDs that identify a device.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices.Matching;

public interface IDeviceInfo
{
    VendorId VendorId { get; }
    ProductId ProductId { get; }
}
