/*
 * Exposes the serial number of a device that implements this interface.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices.Matching;

public interface IGnpDevice
{
    SerialNumber SerialNumber { get; }
}
